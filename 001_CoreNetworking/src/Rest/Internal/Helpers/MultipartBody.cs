/*
 * Gathers form fields and files for a multipart/form-data request. MultipartBodySerializer later
 * walks Parts in this order and frames each part with Boundary.
 */
using System;
using System.Collections.Generic;

namespace Core.Networking.Rest.Internal.Helpers {

	/// <summary>
	/// A multipart/form-data body: named text values and named files, sent in the order added.
	/// </summary>
	public class MultipartBody {

		internal readonly List<Part> Parts = new List<Part>();

		public MultipartBody() {
			// A new GUID in 32-digit "N" form makes it unlikely that the boundary text also
			// appears inside a part's data. The boundary stays fixed for the life of the body.
			Boundary = "----CoreMultipart" + Guid.NewGuid().ToString( "N" );
		}

		public string Boundary { get; private set; }

		public MultipartBody AddValue( string name, string value ) {
			// A text value is stored as UTF-8 bytes with no FileName, so the serializer writes it
			// without a filename or Content-Type header.
			Parts.Add( new Part { Name = name, Data = System.Text.Encoding.UTF8.GetBytes( value ) } );
			return this;
		}

		public MultipartBody AddFile( string name, string fileName, byte[] data, string contentType ) {
			Parts.Add( new Part { Name = name, FileName = fileName, Data = data, ContentType = contentType } );
			return this;
		}

		internal class Part {
			public string Name;
			public string FileName;
			public byte[] Data;
			public string ContentType;
		}
	}

}
