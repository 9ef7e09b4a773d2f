/*
 * Serves as the base for client and server contexts: each subclass constructor stores a native
 * context pointer in the protected field, and these methods pass it to the native certificate, CA
 * and password calls. They return the native success flag unchanged, and Dispose frees the
 * pointer.
 */
namespace Core.Networking.OpenSsl
{
  using System;

  public abstract class OpenSslContext : IDisposable
  {
    protected IntPtr context;

    public bool LoadVerifyLocationFile(string caFile)
    {
      return DllImport.Instance.OpenSslContextLoadVerifyLocation(context, caFile);
    }

    /// <summary>
    /// Byte arrays go to the in-memory loader, while the overload below treats its two strings as
    /// file paths.
    /// </summary>
    public bool LoadCertificate(byte[] certificate, byte[] key)
    {
      return DllImport.Instance.OpenSslContextLoadCertificateFromMemory(this.context, certificate, key);
    }

    public bool LoadCertificate(string certificateFile, string keyFile)
    {
      return DllImport.Instance.OpenSslContextLoadCertificate(this.context, certificateFile, keyFile);
    }

    public bool LoadCertificateWithPassword(string certificateFile, string keyFile, string pass)
    {
      return DllImport.Instance.OpenSslContextLoadCertificateWithPassword(this.context, certificateFile, keyFile, pass);
    }

    public void SetPrivateKeyPassword(string password)
    {
      DllImport.Instance.OpenSslContextSetPasswordForPrivateKey(this.context, password);
    }

    public bool AddTrustedCaCert(byte[] cert)
    {
      return DllImport.Instance.OpenSslContextAddTrustedCaCert(this.context, cert);
    }

    public bool AddExtraChainCert(byte[] cert)
    {
      return DllImport.Instance.OpenSslContextAddExtraChainCert(this.context, cert);
    }

    public IntPtr GetContext()
    {
      return this.context;
    }

    /// <summary>
    /// Neither shown subclass overrides this, so client and server contexts are both freed through
    /// this one native call.
    /// </summary>
    public virtual void Dispose()
    {
      DllImport.Instance.OpenSslContextFreeSslContext(this.context);
    }
  }
}
