using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Core.Networking.Rest.Internal.Entities {

	/// <summary>
	/// One method of a REST service interface: its verb, attribute and parameters. The client
	/// builds its call path and body from it: route values replace the {name} parts of the path,
	/// query values follow as "?name=value&amp;..." (null values left out), all as text in the
	/// invariant culture.
	/// </summary>
	internal class MethodCallInfo {

		public enum HttpMethodType {
			Get,
			Post,
			Put,
			Delete,
			Patch
		}

		public MethodCallInfo( HttpMethodType httpMethod, BaseRestMethodAttribute callAttribute, MethodInfo method ) {
			HttpMethod = httpMethod;
			CallAttribute = callAttribute;
			Method = method;
			Path = callAttribute.Path ?? method.Name;
			var parameters = new List<RestCallParameter>();
			foreach ( ParameterInfo parameter in method.GetParameters() ) {
				var callParameter = new RestCallParameter( parameter );
				if ( callParameter.Source == RestCallParameter.ParameterSource.Body ) {
					BodyParamType = parameter.ParameterType;
				}
				parameters.Add( callParameter );
			}
			Parameters = parameters.ToArray();
		}

		public HttpMethodType HttpMethod { get; private set; }

		public BaseRestMethodAttribute CallAttribute { get; private set; }

		public MethodInfo Method { get; private set; }

		/// <summary>
		/// The attribute's path, or the method name when it has none.
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// Null when the method has no body parameter.
		/// </summary>
		public Type BodyParamType { get; private set; }

		public RestCallParameter[] Parameters { get; private set; }

		public void FillRestCallPathAndBody( object[] arguments, out string path, out object body ) {
			var pathBuilder = new StringBuilder( Path );
			var query = new StringBuilder();
			body = null;
			foreach ( RestCallParameter parameter in Parameters ) {
				object value = arguments[parameter.MethodParameterCallIndex];
				switch ( parameter.Source ) {
					case RestCallParameter.ParameterSource.Body:
						body = value;
						break;
					case RestCallParameter.ParameterSource.Route:
						pathBuilder.Replace( "{" + parameter.MethodParameterName + "}", Uri.EscapeDataString( parameter.ToText( value ) ) );
						break;
					default:
						if ( value != null ) {
							query.Append( query.Length == 0 ? '?' : '&' ).Append( Uri.EscapeDataString( parameter.Name ) )
								.Append( '=' ).Append( Uri.EscapeDataString( parameter.ToText( value ) ) );
						}
						break;
				}
			}
			path = pathBuilder.Append( query ).ToString();
		}
	}

}
