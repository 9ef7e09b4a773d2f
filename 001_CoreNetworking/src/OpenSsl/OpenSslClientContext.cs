/*
 * Creates a native client context at construction. SetVerifyServerCert switches server-certificate
 * checking, and OpenSslStream reads the pointer through GetPointer, which returns the same value
 * as GetContext.
 */
namespace Core.Networking.OpenSsl
{
  using System;

  public class OpenSslClientContext : OpenSslContext, IDisposable
  {
    public OpenSslClientContext()
    {
      this.context = DllImport.Instance.OpenSslClientContextCreateSslClientContext();
    }

    public void SetVerifyServerCert(bool verifyCertificate)
    {
      DllImport.Instance.OpenSslClientContextSetVerifyServerCertificate(this.context, verifyCertificate);
    }

    public IntPtr GetPointer()
    {
      return this.context;
    }
  }
}
