/*
 * Turns a MultipartBody into the bytes of a multipart/form-data body. Each part gets a
 * "--boundary" line, a Content-Disposition header, a blank line, its raw bytes and a CRLF. After
 * the last part comes the closing "--boundary--" line.
 */
using System.IO;
using System.Text;

namespace Core.Networking.Rest.Internal.Helpers {

	internal static class MultipartBodySerializer {

		public static byte[] Serialize( MultipartBody body ) {
			using ( var stream = new MemoryStream() ) {
				foreach ( MultipartBody.Part part in body.Parts ) {
					var head = new StringBuilder();
					head.Append( "--" ).Append( body.Boundary ).Append( "\r\n" );
					head.AppendFormat( "Content-Disposition: form-data; name=\"{0}\"", part.Name );
					if ( part.FileName != null ) {
						// Only file parts carry filename and Content-Type; a file added without a
						// content type is labelled application/octet-stream.
						head.AppendFormat( "; filename=\"{0}\"\r\nContent-Type: {1}", part.FileName, part.ContentType ?? "application/octet-stream" );
					}
					head.Append( "\r\n\r\n" );
					Write( stream, head.ToString() );
					stream.Write( part.Data, 0, part.Data.Length );
					Write( stream, "\r\n" );
				}
				Write( stream, "--" + body.Boundary + "--\r\n" );
				return stream.ToArray();
			}
		}

		private static void Write( Stream stream, string text ) {
			byte[] bytes = Encoding.UTF8.GetBytes( text );
			stream.Write( bytes, 0, bytes.Length );
		}
	}

}
