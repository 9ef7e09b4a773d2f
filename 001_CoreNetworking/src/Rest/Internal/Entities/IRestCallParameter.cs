/*
 * Describes one parameter of a method invoked by a REST call: its position in the call, its name
 * and its declared type.
 */
using Core.Networking.Rest.Internal.Helpers;
using Core.Types;
using System.Collections.Specialized;

namespace Core.Networking.Rest.Internal.Entities {

	internal interface IRestCallParameter {

		int MethodParameterCallIndex { get; }

		[NotNull]
		string MethodParameterName { get; }

		[NotNull]
		System.Type MethodParameterType { get; }

		/// <summary>
		/// Builds the argument value from the call path, path match, query parameters or body; the
		/// result may be null.
		/// </summary>
		[CanBeNull]
		object CreateInvokeParameter
			([NotNull] string callPath, [NotNull] PathMatcherResult pathMachResult, [NotNull] NameValueCollection queryParamsCollection, [CanBeNull] object body);
	}

}
