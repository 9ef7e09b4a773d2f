using System;
using System.Text.RegularExpressions;

namespace Core.Networking.Rest.Internal.Helpers {

	internal static class BodyContentHelper {

		private static readonly Regex HtmlTag = new Regex( @"<\s*/?\s*[a-zA-Z!][^>]*>", RegexOptions.Compiled );

		/// <summary>
		/// True when the encoding or the content type names gzip.
		/// </summary>
		public static bool IsContentGzipped( string contentEncoding, string contentType ) {
			return ( contentEncoding ?? string.Empty ).IndexOf( "gzip", StringComparison.OrdinalIgnoreCase ) >= 0
				|| ( contentType ?? string.Empty ).IndexOf( "gzip", StringComparison.OrdinalIgnoreCase ) >= 0;
		}

		/// <summary>
		/// The advertised length, four times that for gzip data; without a length a default that
		/// is larger for binary bodies.
		/// </summary>
		public static int ComputeOptimialMemoryStreamSize( int contentLength, bool isBinary, bool isGzipped ) {
			if ( contentLength <= 0 ) {
				return isBinary ? 65536 : 4096;
			}
			return isGzipped ? contentLength * 4 : contentLength;
		}

		public static bool ContainsHtmlTags( string text ) {
			return HtmlTag.IsMatch( text );
		}
	}

}
