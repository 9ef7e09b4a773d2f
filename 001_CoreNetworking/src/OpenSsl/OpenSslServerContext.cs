/*
 * Creates a native server context at construction. EnableClientCertificateCheck passes a CA file
 * path to the native client-certificate call, and GetSslSocketStream turns a socket number into a
 * native stream for OpenSslStream(IntPtr).
 */
namespace Core.Networking.OpenSsl
{
  using System;

  public class OpenSslServerContext : OpenSslContext
  {
    public OpenSslServerContext()
    {
      this.context = DllImport.Instance.OpenSslServerContextCreateSslServerContext();
    }

    public void EnableClientCertificateCheck(string caFilePath)
    {
      DllImport.Instance.OpenSslServerContextSetClientCertificateRequired(this.context, caFilePath);
    }

    public IntPtr GetSslSocketStream(int socket)
    {
      return DllImport.Instance.OpenSslServerContextGetSslSocketStream(this.context, socket);
    }
  }
}
