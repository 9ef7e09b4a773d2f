using System.IO;
using System.Xml;

namespace Core.Networking.Rest.Internal.Helpers {

	/// <summary>
	/// Reads XML as if no element or attribute had a namespace.
	/// </summary>
	internal class NamespaceIgnorantXmlTextReader : XmlTextReader {

		public NamespaceIgnorantXmlTextReader( TextReader reader ) : base( reader ) {
		}

		public override string NamespaceURI {
			get { return string.Empty; }
		}
	}

}
