using System;
using System.Collections.Generic;
using Core.Networking.Rest.Internal.Implementation;

namespace Core.Networking.Rest.Internal.Entities {

	/// <summary>
	/// A registered service: its name, how to make it, its observer and the executors of its
	/// methods by verb.
	/// </summary>
	internal class ServiceMethodsServiceDesc {

		private readonly Dictionary<MethodCallInfo.HttpMethodType, List<IServiceExecutor>> _executors =
			new Dictionary<MethodCallInfo.HttpMethodType, List<IServiceExecutor>>();

		public ServiceMethodsServiceDesc( Func<object> serviceCreator, IServerCallObserver observer ) {
			ServiceCreator = serviceCreator;
			Observer = observer;
		}

		public string Name { get; set; }

		public Func<object> ServiceCreator { get; private set; }

		public IServerCallObserver Observer { get; private set; }

		public void Add( MethodCallInfo methodCallInfo, IBodySerializer bodySerializer ) {
			List<IServiceExecutor> executors;
			if ( !_executors.TryGetValue( methodCallInfo.HttpMethod, out executors ) ) {
				_executors[methodCallInfo.HttpMethod] = executors = new List<IServiceExecutor>();
			}
			executors.Add( new ServiceExecutor( methodCallInfo, bodySerializer ) );
		}

		/// <summary>
		/// The first executor of the verb whose path matches, or null.
		/// </summary>
		public IServiceExecutor Find( MethodCallInfo.HttpMethodType httpMethod, string callPath ) {
			List<IServiceExecutor> executors;
			if ( _executors.TryGetValue( httpMethod, out executors ) ) {
				foreach ( IServiceExecutor executor in executors ) {
					if ( executor.IsMatch( callPath ) ) {
						return executor;
					}
				}
			}
			return null;
		}
	}

}
