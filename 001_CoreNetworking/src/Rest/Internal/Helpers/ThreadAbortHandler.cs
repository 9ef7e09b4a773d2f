using System;
using System.Net;
using System.Threading;

namespace Core.Networking.Rest.Internal.Helpers {

	/// <summary>
	/// Wraps a call: when the calling thread is being aborted as the call ends, the request is
	/// aborted too, so it does not go on without its caller.
	/// </summary>
	internal sealed class ThreadAbortHandler : IDisposable {

		private readonly HttpWebRequest _request;

		public ThreadAbortHandler( HttpWebRequest request ) {
			_request = request;
		}

		public void Dispose() {
			if ( ( Thread.CurrentThread.ThreadState & ThreadState.AbortRequested ) != 0 ) {
				_request.Abort();
			}
		}
	}

}
