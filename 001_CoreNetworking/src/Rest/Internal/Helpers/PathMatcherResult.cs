using System;
using System.Text.RegularExpressions;

namespace Core.Networking.Rest.Internal.Helpers {

	/// <summary>
	/// The route values a call path gave for the {name} parts of a method's path.
	/// </summary>
	internal class PathMatcherResult {

		private readonly Match _match;

		public PathMatcherResult( Match match ) {
			_match = match;
		}

		/// <summary>
		/// The unescaped value, or null when the path has no such part.
		/// </summary>
		public string GetValue( string name ) {
			Group group = _match.Groups[name];
			return group.Success ? Uri.UnescapeDataString( group.Value ) : null;
		}
	}

}
