/*
 * Reads a service interface type by reflection. AnalyzeService requires the [RestService]
 * attribute, then passes each qualifying method, with its verb attribute and the service
 * attribute, to the callback for that verb, and returns the service attribute.
 * AnalyzeMethodAndBuildMethodCallInfo turns one such method into the MethodCallInfo that holds its
 * path and parameter sources.
 */
using System;
using System.Reflection;
using Core.Networking.Rest.Internal.Entities;

namespace Core.Networking.Rest.Internal.Helpers {

	/// <summary>
	/// Reads a [RestService] interface: each method marked with a verb attribute goes to that
	/// verb's callback. Client and server describe methods alike through it.
	/// </summary>
	internal static class RestServiceInterfaceAnalyzer {

		public static RestServiceAttribute AnalyzeService( Type serviceType,
														   Action<MethodInfo, RestServiceAttribute, BaseRestMethodAttribute> onGet,
														   Action<MethodInfo, RestServiceAttribute, BaseRestMethodAttribute> onPost,
														   Action<MethodInfo, RestServiceAttribute, BaseRestMethodAttribute> onPut,
														   Action<MethodInfo, RestServiceAttribute, BaseRestMethodAttribute> onDelete,
														   Action<MethodInfo, RestServiceAttribute, BaseRestMethodAttribute> onPatch ) {
			RestServiceAttribute serviceAttribute = serviceType.GetCustomAttribute<RestServiceAttribute>();
			if ( serviceAttribute == null ) {
				// Throwing here stops RestServiceRepository before it would read a Name from a
				// missing attribute, so nothing gets registered for the type.
				throw new ArgumentException( serviceType + " is not marked with RestServiceAttribute", "serviceType" );
			}

			// GetMethods lists public methods only. A method without a verb attribute gets null,
			// fails every type test and is skipped. The tests run in a fixed order, so each method
			// reaches at most one callback.
			foreach ( MethodInfo method in serviceType.GetMethods() ) {
				BaseRestMethodAttribute attribute = method.GetCustomAttribute<BaseRestMethodAttribute>();
				if ( attribute is RestGetMethodAttribute ) {
					onGet( method, serviceAttribute, attribute );
				}
				else if ( attribute is RestPostMethodAttribute ) {
					onPost( method, serviceAttribute, attribute );
				}
				else if ( attribute is RestPutMethodAttribute ) {
					onPut( method, serviceAttribute, attribute );
				}
				else if ( attribute is RestDeleteMethodAttribute ) {
					onDelete( method, serviceAttribute, attribute );
				}
				else if ( attribute is RestPatchMethodAttribute ) {
					onPatch( method, serviceAttribute, attribute );
				}
			}
			return serviceAttribute;
		}

		public static MethodCallInfo AnalyzeMethodAndBuildMethodCallInfo( MethodCallInfo.HttpMethodType methodType, RestServiceAttribute restServiceAttribute,
																		  Type serviceType, MethodInfo mi, BaseRestMethodAttribute attr ) {
			// The path becomes the attribute's Path or the method name, and each parameter is
			// classified as body, route or query.
			return new MethodCallInfo( methodType, attr, mi );
		}
	}

}
