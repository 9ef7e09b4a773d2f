using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using Core.Networking.Rest.Internal.Helpers;

namespace Core.Networking.Rest.Internal.Entities {

	/// <summary>
	/// A method parameter and where its value travels, by the one rule both sides use: a
	/// RestBodyParam parameter is the body, a RestRouteFixedParam one a {name} part of the path,
	/// any other a query value (named by RestQueryParam, else by the parameter). Values are text in
	/// the invariant culture, converted by the type's TypeConverter.
	/// </summary>
	internal class RestCallParameter : IRestCallParameter {

		public enum ParameterSource {
			Query,
			Route,
			Body
		}

		private readonly RestQueryParamAttribute _queryAttribute;
		private readonly ParameterInfo _parameter;
		private readonly TypeConverter _converter;

		public RestCallParameter( ParameterInfo parameter ) {
			_parameter = parameter;
			_converter = TypeDescriptor.GetConverter( parameter.ParameterType );
			_queryAttribute = parameter.GetCustomAttribute<RestQueryParamAttribute>() ?? new RestQueryParamAttribute();
			Source = parameter.IsDefined( typeof( RestBodyParamAttribute ) ) ? ParameterSource.Body
				: parameter.IsDefined( typeof( RestRouteFixedParamAttribute ) ) ? ParameterSource.Route
				: ParameterSource.Query;
			Name = _queryAttribute.Name ?? parameter.Name;
		}

		public ParameterSource Source { get; private set; }

		/// <summary>
		/// The name of a query value.
		/// </summary>
		public string Name { get; private set; }

		public int MethodParameterCallIndex {
			get { return _parameter.Position; }
		}

		public string MethodParameterName {
			get { return _parameter.Name; }
		}

		public Type MethodParameterType {
			get { return _parameter.ParameterType; }
		}

		public string ToText( object value ) {
			return _converter.ConvertToInvariantString( value );
		}

		/// <summary>
		/// A missing query value takes RestQueryParam's DefaultValue, else the parameter's own
		/// default (UseDefaultParameterValueOnServerIfAvailable), else the type's default
		/// (UseTypeDefaultForValueTypeIfNotExists, or null for a type that can be null); otherwise
		/// the call is a bad request.
		/// </summary>
		public object CreateInvokeParameter( string callPath, PathMatcherResult pathMachResult, NameValueCollection queryParamsCollection, object body ) {
			switch ( Source ) {
				case ParameterSource.Body:
					return body;
				case ParameterSource.Route:
					return _converter.ConvertFromInvariantString( pathMachResult.GetValue( MethodParameterName ) );
			}

			string text = queryParamsCollection[Name] ?? _queryAttribute.DefaultValue;
			if ( text != null ) {
				return _converter.ConvertFromInvariantString( text );
			}
			if ( _queryAttribute.UseDefaultParameterValueOnServerIfAvailable && _parameter.HasDefaultValue ) {
				return _parameter.DefaultValue;
			}
			if ( !MethodParameterType.IsValueType || Nullable.GetUnderlyingType( MethodParameterType ) != null ) {
				return null;
			}
			if ( _queryAttribute.UseTypeDefaultForValueTypeIfNotExists ) {
				return Activator.CreateInstance( MethodParameterType );
			}
			throw new RestServiceException( "Missing query value: " + Name, HttpStatusCode.BadRequest );
		}
	}

}
