using Core.Networking.Servers.Entities;

namespace Core.Networking.Rest.Internal.Entities {

	/// <summary>
	/// A REST call as the server received it. The method name is the address after the REST
	/// prefix: its first segment names the service, the rest (query string included) is the call
	/// path.
	/// </summary>
	internal class ServiceCallData {

		public ServiceCallData( string methodName, ReceivedHttpRequest request ) {
			MethodName = methodName;
			Request = request;
			int end = methodName.IndexOfAny( new[] { '/', '?' } );
			ServiceName = end < 0 ? methodName : methodName.Substring( 0, end );
			CallPath = end < 0 ? string.Empty : methodName.Substring( methodName[end] == '/' ? end + 1 : end );
		}

		public string MethodName { get; private set; }

		public ReceivedHttpRequest Request { get; private set; }

		public string ServiceName { get; private set; }

		public string CallPath { get; private set; }
	}

}
