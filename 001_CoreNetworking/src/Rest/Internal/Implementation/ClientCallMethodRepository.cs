/*
 * Caches, for each service interface type, the service path and a table that maps each reflected
 * method to its prepared call description. TryGet builds a type's descriptor on first request
 * under a single lock. It passes the analyzer one callback per HTTP verb, and each callback
 * records its method through AddMethod with that verb.
 */
#region Using Directives

using System.Collections.Generic;
using System.Reflection;
using Core.Networking.Rest.Internal.Entities;
using Core.Networking.Rest.Internal.Helpers;

#endregion

namespace Core.Networking.Rest.Internal.Implementation {
	internal class ClientCallMethodRepository : IClientCallMethodRepository {
		public bool TryGet ( System.Type serviceType, MethodInfo mi, out string serviceName, out MethodCallInfo methodCallInfo ) {
			ServiceDesc serviceDesc;

			// Analysis runs inside the lock so two threads asking for the same new type cannot
			// both build it and both call Add, which would throw on the duplicate key.
			lock ( this._syncRoot ) {
				if ( !this._typeToServiceMap.TryGetValue( serviceType, out serviceDesc ) ) {
					this.AnalyzeInterface( serviceType, out serviceDesc );

					this._typeToServiceMap.Add( serviceType, serviceDesc );
				}
			}

			// Read outside the lock: the method table is filled completely before the descriptor
			// enters the map. An unknown method returns false with serviceName null.
			bool found = serviceDesc.Methods.TryGetValue( mi, out methodCallInfo );
			serviceName = found ? serviceDesc.ServicePath : null;
			return found;
		}

		private void AnalyzeInterface ( System.Type serviceType, out ServiceDesc serviceDesc ) {
			var service = new ServiceDesc();

			// The five lambdas differ only in the verb they pass, so the callback the analyzer
			// invokes decides each method's HTTP method type.
			RestServiceAttribute restServiceAttr = RestServiceInterfaceAnalyzer.AnalyzeService( serviceType,
																								( m, sa, a ) => this.AddMethod( serviceType, service, m, sa, a, MethodCallInfo.HttpMethodType.Get ),
																								( m, sa, a ) => this.AddMethod( serviceType, service, m, sa, a, MethodCallInfo.HttpMethodType.Post ),
																								( m, sa, a ) => this.AddMethod( serviceType, service, m, sa, a, MethodCallInfo.HttpMethodType.Put ),
																								( m, sa, a ) => this.AddMethod( serviceType, service, m, sa, a, MethodCallInfo.HttpMethodType.Delete ),
																								( m, sa, a ) => this.AddMethod( serviceType, service, m, sa, a, MethodCallInfo.HttpMethodType.Patch ) );

			serviceDesc = service;
			serviceDesc.ServicePath = restServiceAttr.Name;
		}

		private void AddMethod ( System.Type serviceType, ServiceDesc serviceDesc, MethodInfo mi, RestServiceAttribute restServiceAttribute, BaseRestMethodAttribute attr, MethodCallInfo.HttpMethodType methodType ) {
			MethodCallInfo methodCallInfo = RestServiceInterfaceAnalyzer.AnalyzeMethodAndBuildMethodCallInfo( methodType, restServiceAttribute, serviceType, mi, attr );

			// Add throws if the same MethodInfo is reported twice; the exception escapes TryGet,
			// and the type is not cached.
			serviceDesc.Methods.Add( mi, methodCallInfo );
		}

		private class ServiceDesc {
			#region Properties

			public string											ServicePath { get; set; }

			#endregion

			#region Fields

			/// <summary>
			/// Filled only while AnalyzeInterface runs, before the descriptor is published.
			/// </summary>
			public Dictionary<MethodInfo, MethodCallInfo>			Methods = new Dictionary<MethodInfo, MethodCallInfo>();

			#endregion
		}


		/// <summary>
		/// Guards only the type map, not each descriptor's method table.
		/// </summary>
		private readonly object										_syncRoot = new object();
		private readonly Dictionary<System.Type, ServiceDesc>		_typeToServiceMap = new Dictionary<System.Type, ServiceDesc>();
	}
}
