/*
 * Declares the entry points of the 64-bit OpenSslBindings64 native library and wraps each in a
 * public IDllImportCalls method, so callers reach them through DllImport.Instance without caring
 * about platform. Most wrappers pass arguments and results through unchanged. Only two convert
 * data: the private-key password becomes a pinned, zero-terminated UTF-8 buffer, and the
 * last-error pointer becomes a managed string. Contexts, streams and SSL objects travel as opaque
 * IntPtr values that only the native side interprets.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Core.Networking.OpenSsl
{
  /// <summary>
  /// Binds every call to the 64-bit native library; the public methods are thin wrappers that
  /// satisfy IDllImportCalls.
  /// </summary>
  internal class DllImportCallsX64 : IDllImportCalls
  {
    /// <summary>
    /// Returns an opaque native client context handle, held as IntPtr and passed back into the
    /// other context calls.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern System.IntPtr ossl_CreateSslClientContext();

    /// <summary>
    /// A bool parameter or return value is marshaled by default as a 4-byte Win32 BOOL, so the
    /// native side has to use a 32-bit integer for it.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern void ossl_SetVerifyServerCertificate(System.IntPtr sslClientContext, bool verifyCertificate);

    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern System.IntPtr ossl_FreeSslContext(System.IntPtr context);

    /// <summary>
    /// CharSet.Ansi marshals caFile as a zero-terminated single-byte string. On Windows, characters
    /// outside the ANSI code page can be replaced during that conversion.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool ossl_LoadVerifyLocation(System.IntPtr sslContext, string caFile);

    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool ossl_LoadCertificate(System.IntPtr stream, string cert, string key);

    /// <summary>
    /// pass is marshaled as ANSI here, while OpenSslContextSetPasswordForPrivateKey sends its
    /// password as UTF-8 bytes, so a non-ASCII password can reach native code as different bytes on
    /// the two paths.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool ossl_LoadCertificateWithPassword(System.IntPtr stream, string cert, string key, string pass);

    /// <summary>
    /// Each byte array is passed as a pointer to its first element with no length, so the native
    /// side must find the end of the data on its own.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool ossl_LoadCertificateFromMemory(System.IntPtr stream, byte[] cert, byte[] key);

    /// <summary>
    /// Takes a raw pointer rather than a string, so the managed wrapper controls both the encoding
    /// and how long the buffer lives.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern void ossl_SetPasswordForPrivateKey(System.IntPtr sslContext, System.IntPtr password);
  
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool ossl_AddTrustedCaCert(System.IntPtr sslContext, byte[] cert);

    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern bool ossl_AddExtraChainCert(System.IntPtr sslContext, byte[] cert);
  
    /// <summary>
    /// No CallingConvention is set, so the runtime default applies. On x64 there is only one native
    /// convention, so this matches the Cdecl used elsewhere.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi)]
    internal static extern void ossl_InitOpenSslLib();

    /// <summary>
    /// CharSet is not set here either. The DllImport default is Ansi, so caFilePath is marshaled
    /// the same way as the other string parameters.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ossl_SetClientCertificateRequired(System.IntPtr context, string caFilePath);

    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl)]
    internal static extern System.IntPtr ossl_CreateSslServerContext();

    /// <summary>
    /// The socket descriptor crosses as a 32-bit int, while the context stays pointer-sized.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl)]
    internal static extern System.IntPtr ossl_GetSslSocketStream(System.IntPtr context, int socket);

    /// <summary>
    /// The blittable byte array is pinned only for the duration of the call, so native code reads
    /// data from offset for length bytes during the call and must not keep the pointer.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ossl_Write(System.IntPtr stream, byte[] data, int offset, int length);

    /// <summary>
    /// The received bytes are written straight into the pinned array starting at offset. The int
    /// result is returned as the native side reports it.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ossl_Read(System.IntPtr stream, byte[] data, int offset, int length);

    /// <summary>
    /// Returns a pointer to native text, which the wrapper copies into a managed string.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern System.IntPtr ossl_GetLastOpenSslError();

    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ossl_FreeSslBio(System.IntPtr context);

    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool ossl_SetSslStreamBlockingEnabled(System.IntPtr stream, bool blockingMode);
  
    /// <summary>
    /// These entry point names must match the native exports exactly, since EntryPoint defaults to
    /// the method name. That is why the spelling here is kept as it stands.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool ossl_SetSslStremReceiveTimeout(System.IntPtr stream, int timeout);
  
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool ossl_SetSslStremSendTimeout(System.IntPtr stream, int timeout);

    /// <summary>
    /// Returns a pointer-sized value that the wrapper hands back unchanged.
    /// </summary>
    [DllImport("OpenSslBindings64", CallingConvention = CallingConvention.Cdecl)]
    internal static extern System.IntPtr ossl_Flush(System.IntPtr stream);
  
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern System.IntPtr ossl_CreateSslStream(System.IntPtr sslContext);

    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern System.IntPtr ossl_GetSslFromBio(System.IntPtr sslStream);

    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool ossl_SslStreamSetConnectData(System.IntPtr sslContext, string host, string port);
  
    /// <summary>
    /// verifyResult and alertNumber are passed as pointers to the caller's variables, so whatever
    /// native code writes there is visible after the call. The long matches a 64-bit native field.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool ossl_SslStreamConnect(System.IntPtr sslStream, System.IntPtr ssl, ref long verifyResult, ref int alertNumber);
  
    /// <summary>
    /// Same by-reference rule for verifyResult as in ossl_SslStreamConnect.
    /// </summary>
    [DllImport("OpenSslBindings64", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool ossl_SslStreamVerification(System.IntPtr sslStream, System.IntPtr ssl, ref long verifyResult);


    public System.IntPtr OpenSslClientContextCreateSslClientContext()
    {
      return ossl_CreateSslClientContext();
    }

    public void OpenSslClientContextSetVerifyServerCertificate(
      System.IntPtr sslClientContext, bool verifyCertificate)
    {
      ossl_SetVerifyServerCertificate(sslClientContext, verifyCertificate);
    }

    public System.IntPtr OpenSslContextFreeSslContext(System.IntPtr context)
    {
      return ossl_FreeSslContext(context);
    }

    public bool OpenSslContextLoadVerifyLocation(System.IntPtr sslContext, string caFile)
    {
      return ossl_LoadVerifyLocation(sslContext, caFile);
    }

    public bool OpenSslContextLoadCertificate(System.IntPtr stream, string cert, string key)
    {
      return ossl_LoadCertificate(stream, cert, key);
    }

    public bool OpenSslContextLoadCertificateWithPassword(System.IntPtr stream, string cert, string key, string pass)
    {
      return ossl_LoadCertificateWithPassword(stream, cert, key, pass);
    }

    public bool OpenSslContextLoadCertificateFromMemory(System.IntPtr stream, byte[] cert, byte[] key)
    {
      return ossl_LoadCertificateFromMemory(stream, cert, key);
    }

    public void OpenSslContextSetPasswordForPrivateKey(System.IntPtr sslContext, string password)
    {
      // A trailing zero byte ends the text, since the native side gets no length; a null password
      // throws before any pinning.
      GCHandle pinPass = GCHandle.Alloc(Encoding.UTF8.GetBytes(password + "\0"), GCHandleType.Pinned);
      // AddrOfPinnedObject is only valid while the handle is allocated. Pinning stops the garbage
      // collector from moving the bytes while native code reads them.
      System.IntPtr ptrPass = pinPass.AddrOfPinnedObject();
      ossl_SetPasswordForPrivateKey(sslContext, ptrPass);
      // After Free the buffer may move or be collected, so native code must have copied the
      // password before returning.
      pinPass.Free();
    }

    public bool OpenSslContextAddTrustedCaCert(System.IntPtr sslContext, byte[] cert)
    {
      return ossl_AddTrustedCaCert(sslContext, cert);
    }

    public bool OpenSslContextAddExtraChainCert(System.IntPtr sslContext, byte[] cert)
    {
      return ossl_AddExtraChainCert(sslContext, cert);
    }

    public void OpenSslInitializerInitOpenSslLib()
    {
      ossl_InitOpenSslLib();
    }

    public void OpenSslServerContextSetClientCertificateRequired(System.IntPtr context, string caFilePath)
    {
      ossl_SetClientCertificateRequired(context, caFilePath);
    }

    public System.IntPtr OpenSslServerContextCreateSslServerContext()
    {
      return ossl_CreateSslServerContext();
    }

    public System.IntPtr OpenSslServerContextGetSslSocketStream(System.IntPtr context, int socket)
    {
      // The int descriptor is forwarded as given. The zero-result case is handled by callers, not
      // here.
      return ossl_GetSslSocketStream(context, socket);
    }

    public void OpenSslStreamWrite(System.IntPtr stream, byte[] data, int offset, int length)
    {
      ossl_Write(stream, data, offset, length);
    }

    public int OpenSslStreamRead(System.IntPtr stream, byte[] data, int offset, int length)
    {
      return ossl_Read(stream, data, offset, length);
    }

    public string OpenSslStreamGetLastOpenSslError()
    {
      // Marshal.PtrToStringAnsi returns null for a zero pointer; otherwise it copies the bytes up
      // to the first zero byte into a new managed string.
      return Marshal.PtrToStringAnsi(ossl_GetLastOpenSslError());
    }

    public void OpenSslStreamFreeSslBio(System.IntPtr context)
    {
      ossl_FreeSslBio(context);
    }

    public bool OpenSslStreamSetSslStreamBlockingEnabled(System.IntPtr stream, bool blockingMode)
    {
      return ossl_SetSslStreamBlockingEnabled(stream, blockingMode);
    }

    public bool OpenSslStreamSetSslStremReceiveTimeout(System.IntPtr stream, int timeout)
    {
      return ossl_SetSslStremReceiveTimeout(stream, timeout);
    }

    public bool OpenSslStreamSetSslStremSendTimeout(System.IntPtr stream, int timeout)
    {
      return ossl_SetSslStremSendTimeout(stream, timeout);
    }

    public System.IntPtr OpenSslStreamFlush(System.IntPtr stream)
    {
      return ossl_Flush(stream);
    }

    public System.IntPtr OpenSslStreamCreateSslStream(System.IntPtr sslContext)
    {
      return ossl_CreateSslStream(sslContext);
    }

    public System.IntPtr OpenSslStreamGetSslFromBio(System.IntPtr sslStream)
    {
      return ossl_GetSslFromBio(sslStream);
    }

    public bool OpenSslStreamSslStreamSetConnectData(System.IntPtr sslContext, string host, string port)
    {
      return ossl_SslStreamSetConnectData(sslContext, host, port);
    }

    /// <summary>
    /// The ref arguments are forwarded as is, so the caller's variables receive the values native
    /// code writes.
    /// </summary>
    public bool OpenSslStreamSslStreamConnect(System.IntPtr sslStream, System.IntPtr ssl, ref long verifyResult, ref int alertNumber)
    {
      return ossl_SslStreamConnect(sslStream, ssl, ref verifyResult, ref alertNumber);
    }

    public bool OpenSslStreamSslStreamVerification(System.IntPtr sslStream, System.IntPtr ssl, ref long verifyResult)
    {
      return ossl_SslStreamVerification(sslStream, ssl, ref verifyResult);
    }
  }
}
