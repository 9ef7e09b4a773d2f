/*
 * Binds the entry points of the native OpenSslBindings library through P/Invoke and exposes them
 * as the IDllImportCalls members that the context, stream and initializer classes reach via
 * DllImport.Instance. The extern declarations set the marshaling rules: all but
 * ossl_InitOpenSslLib use the cdecl convention, byte arrays are pinned only for the length of a
 * call, and ref parameters let the native side write verify and alert codes back. Each interface
 * method forwards to its extern in one line, except two. The private-key password is first copied
 * into pinned UTF-8 bytes, and the last-error pointer is turned into a managed string.
 */
namespace Core.Networking.OpenSsl
{
  using System;
  using System.Runtime.InteropServices;
  using System.Text;

  /// <summary>
  /// Holds no fields, so its only job is to map each interface member onto one static extern.
  /// </summary>
  internal class DllImportCallsX86 : IDllImportCalls
  {
    #region LibWrapper Declaration

    /// <summary>
    /// Returns a pointer to a new native client context, which OpenSslClientContext keeps and later
    /// hands to ossl_FreeSslContext in Dispose.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_CreateSslClientContext")]
    internal static extern IntPtr ossl_CreateSslClientContext();

    /// <summary>
    /// The bool argument uses the default P/Invoke marshaling, a 4-byte integer where false is
    /// zero.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SetVerifyServerCertificate")]
    internal static extern void ossl_SetVerifyServerCertificate(IntPtr sslClientContext, bool verifyCertificate);

    /// <summary>
    /// Its pointer result is passed back by the wrapper, but OpenSslContext.Dispose ignores it.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_FreeSslContext")]
    internal static extern IntPtr ossl_FreeSslContext(IntPtr context);

    /// <summary>
    /// The LPStr attribute makes the runtime pass a zero-terminated ANSI copy of caFile for the
    /// duration of the call.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_LoadVerifyLocation")]
    internal static extern bool ossl_LoadVerifyLocation(IntPtr sslContext, [MarshalAs(UnmanagedType.LPStr)] string caFile);

    /// <summary>
    /// OpenSslContext passes its context pointer as the first argument; cert and key are file paths
    /// marshaled as ANSI strings.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_LoadCertificate")]
    internal static extern bool ossl_LoadCertificate(IntPtr stream, string cert, string key);

    /// <summary>
    /// Here the password travels as an ANSI string, unlike ossl_SetPasswordForPrivateKey, which
    /// receives UTF-8 bytes through a raw pointer.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_LoadCertificateWithPassword")]
    internal static extern bool ossl_LoadCertificateWithPassword(IntPtr stream, string cert, string key, string pass);

    /// <summary>
    /// No lengths travel with the two arrays, so the native side receives only a pointer to the
    /// start of each.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_LoadCertificateFromMemory")]
    internal static extern bool ossl_LoadCertificateFromMemory(IntPtr stream, byte[] cert, byte[] key);

    /// <summary>
    /// Declared with an IntPtr so the runtime does no string conversion; the wrapper below builds
    /// and pins the bytes itself.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SetPasswordForPrivateKey")]
    internal static extern void ossl_SetPasswordForPrivateKey(IntPtr sslContext, IntPtr password);

    /// <summary>
    /// The certificate is passed as a pinned array pointer with no length.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_AddTrustedCaCert")]
    internal static extern bool ossl_AddTrustedCaCert(IntPtr sslContext, byte[] cert);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_AddExtraChainCert")]
    internal static extern bool ossl_AddExtraChainCert(IntPtr sslContext, byte[] cert);

    /// <summary>
    /// Called only from the private OpenSslInitializer constructor among the shown code.
    /// </summary>
    [DllImport("OpenSslBindings", CharSet = CharSet.Ansi, EntryPoint = "ossl_InitOpenSslLib")]
    internal static extern void ossl_InitOpenSslLib();

    /// <summary>
    /// No CharSet is given, so caFilePath uses the C# default of ANSI marshaling.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ossl_SetClientCertificateRequired")]
    internal static extern void ossl_SetClientCertificateRequired(IntPtr context, string caFilePath);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ossl_CreateSslServerContext")]
    internal static extern IntPtr ossl_CreateSslServerContext();

    /// <summary>
    /// Takes the socket as a plain int handle and returns a native stream pointer that
    /// OpenSslStream(IntPtr) can adopt.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ossl_GetSslSocketStream")]
    internal static extern IntPtr ossl_GetSslSocketStream(IntPtr context, int socket);

    /// <summary>
    /// The whole array is pinned and offset and length are passed separately, so the native side
    /// indexes into it; writing 5 bytes from offset 10 passes 10 and 5.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_Write")]
    internal static extern void ossl_Write(IntPtr stream, byte[] data, int offset, int length);

    /// <summary>
    /// A negative result reaches OpenSslStream.Read unchanged, and that method turns it into 0.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_Read")]
    internal static extern int ossl_Read(IntPtr stream, byte[] data, int offset, int length);

    /// <summary>
    /// Returns a pointer to native ANSI text; the wrapper below copies it into a managed string.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_GetLastOpenSslError")]
    internal static extern IntPtr ossl_GetLastOpenSslError();

    /// <summary>
    /// Frees a native stream; OpenSslStream calls it both when its connecting constructor fails and
    /// in Dispose.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_FreeSslBio")]
    internal static extern void ossl_FreeSslBio(IntPtr context);

    /// <summary>
    /// The bool result reports whether the native call accepted the setting and is returned as-is
    /// by SetBlockingMode.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SetSslStreamBlockingEnabled")]
    internal static extern bool ossl_SetSslStreamBlockingEnabled(IntPtr stream, bool blockingMode);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SetSslStremReceiveTimeout")]
    internal static extern bool ossl_SetSslStremReceiveTimeout(IntPtr stream, int timeout);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SetSslStremSendTimeout")]
    internal static extern bool ossl_SetSslStremSendTimeout(IntPtr stream, int timeout);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ossl_Flush")]
    internal static extern IntPtr ossl_Flush(IntPtr stream);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_CreateSslStream")]
    internal static extern IntPtr ossl_CreateSslStream(IntPtr sslContext);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_GetSslFromBio")]
    internal static extern IntPtr ossl_GetSslFromBio(IntPtr sslStream);

    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SslStreamSetConnectData")]
    internal static extern bool ossl_SslStreamSetConnectData(IntPtr sslContext, string host, string port);

    /// <summary>
    /// Both codes are passed by reference so the native side can write them back; OpenSslStream
    /// starts them at 0 and treats nonzero as a reason to pick a specific exception.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SslStreamConnect")]
    internal static extern bool ossl_SslStreamConnect(IntPtr sslStream, IntPtr ssl, ref long verifyResult, ref int alertNumber);

    /// <summary>
    /// Only the verify result is written back here, since this step produces no alert number.
    /// </summary>
    [DllImport("OpenSslBindings", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ossl_SslStreamVerification")]
    internal static extern bool ossl_SslStreamVerification(IntPtr sslStream, IntPtr ssl, ref long verifyResult);

    #endregion

    #region OpenSslClientContext Calls

    public IntPtr OpenSslClientContextCreateSslClientContext()
    {
      return ossl_CreateSslClientContext();
    }

    public void OpenSslClientContextSetVerifyServerCertificate(IntPtr sslClientContext, bool verifyCertificate)
    {
      ossl_SetVerifyServerCertificate(sslClientContext, verifyCertificate);
    }

    #endregion OpenSslClientContext Calls

    #region OpenSslContext Calls

    /// <summary>
    /// Returns the native result unchanged; callers in OpenSslContext discard it.
    /// </summary>
    public IntPtr OpenSslContextFreeSslContext(IntPtr context)
    {
      return ossl_FreeSslContext(context);
    }

    public bool OpenSslContextLoadVerifyLocation(IntPtr sslContext, string caFile)
    {
      return ossl_LoadVerifyLocation(sslContext, caFile);
    }

    public bool OpenSslContextLoadCertificate(IntPtr stream, string cert, string key)
    {
      return ossl_LoadCertificate(stream, cert, key);
    }

    public bool OpenSslContextLoadCertificateWithPassword(IntPtr stream, string cert, string key, string pass)
    {
      return ossl_LoadCertificateWithPassword(stream, cert, key, pass);
    }

    public bool OpenSslContextLoadCertificateFromMemory(IntPtr stream, byte[] cert, byte[] key)
    {
      return ossl_LoadCertificateFromMemory(stream, cert, key);
    }

    /// <summary>
    /// The password is handed over as a raw pointer to UTF-8 bytes, ended by a zero byte since the
    /// native side receives no length.
    /// </summary>
    public void OpenSslContextSetPasswordForPrivateKey(IntPtr sslContext, string password)
    {
      // A null password still works, since C# concatenates null as empty; it becomes a single zero
      // byte, and "abc" becomes four bytes ending in 0.
      var dataBytes = Encoding.UTF8.GetBytes(password + "\0");
      // Pinning keeps the garbage collector from moving the array while the native call reads
      // through the raw pointer.
      var handle = GCHandle.Alloc(dataBytes, GCHandleType.Pinned);
      var ptr = handle.AddrOfPinnedObject();

      ossl_SetPasswordForPrivateKey(sslContext, ptr);

      // After Free the array may move or be collected, so the pointer is valid only during the
      // call above.
      handle.Free();
    }

    public bool OpenSslContextAddTrustedCaCert(IntPtr sslContext, byte[] cert)
    {
      return ossl_AddTrustedCaCert(sslContext, cert);
    }

    public bool OpenSslContextAddExtraChainCert(IntPtr sslContext, byte[] cert)
    {
      return ossl_AddExtraChainCert(sslContext, cert);
    }

    #endregion OpenSslContext Calls

    #region OpenSslInitializer Calls

    public void OpenSslInitializerInitOpenSslLib()
    {
      ossl_InitOpenSslLib();
    }

    #endregion OpenSslInitializer Calls

    #region OpenSslServerContext Calls

    public void OpenSslServerContextSetClientCertificateRequired(IntPtr context, string caFilePath)
    {
      ossl_SetClientCertificateRequired(context, caFilePath);
    }

    public IntPtr OpenSslServerContextCreateSslServerContext()
    {
      return ossl_CreateSslServerContext();
    }

    public IntPtr OpenSslServerContextGetSslSocketStream(IntPtr context, int socket)
    {
      return ossl_GetSslSocketStream(context, socket);
    }

    #endregion OpenSslServerContext Calls

    #region OpenSslStream Calls

    public void OpenSslStreamWrite(IntPtr stream, byte[] data, int offset, int length)
    {
      ossl_Write(stream, data, offset, length);
    }

    public int OpenSslStreamRead(IntPtr stream, byte[] data, int offset, int length)
    {
      return ossl_Read(stream, data, offset, length);
    }

    public string OpenSslStreamGetLastOpenSslError()
    {
      // PtrToStringAnsi copies bytes up to the first zero byte; a zero pointer yields null rather
      // than an empty string.
      return Marshal.PtrToStringAnsi(ossl_GetLastOpenSslError());
    }

    public void OpenSslStreamFreeSslBio(IntPtr context)
    {
      ossl_FreeSslBio(context);
    }

    public bool OpenSslStreamSetSslStreamBlockingEnabled(IntPtr stream, bool blockingMode)
    {
      return ossl_SetSslStreamBlockingEnabled(stream, blockingMode);
    }

    public bool OpenSslStreamSetSslStremReceiveTimeout(IntPtr stream, int timeout)
    {
      return ossl_SetSslStremReceiveTimeout(stream, timeout);
    }

    public bool OpenSslStreamSetSslStremSendTimeout(IntPtr stream, int timeout)
    {
      return ossl_SetSslStremSendTimeout(stream, timeout);
    }

    public IntPtr OpenSslStreamFlush(IntPtr stream)
    {
      return ossl_Flush(stream);
    }

    public IntPtr OpenSslStreamCreateSslStream(IntPtr sslContext)
    {
      return ossl_CreateSslStream(sslContext);
    }

    public IntPtr OpenSslStreamGetSslFromBio(IntPtr sslStream)
    {
      return ossl_GetSslFromBio(sslStream);
    }

    public bool OpenSslStreamSslStreamSetConnectData(IntPtr sslContext, string host, string port)
    {
      return ossl_SslStreamSetConnectData(sslContext, host, port);
    }

    public bool OpenSslStreamSslStreamConnect(IntPtr sslStream, IntPtr ssl, ref long verifyResult, ref int alertNumber)
    {
      // The ref arguments pass straight through, so the caller's own variables receive the codes
      // written by the native side.
      return ossl_SslStreamConnect(sslStream, ssl, ref verifyResult, ref alertNumber);
    }

    public bool OpenSslStreamSslStreamVerification(IntPtr sslStream, IntPtr ssl, ref long verifyResult)
    {
      return ossl_SslStreamVerification(sslStream, ssl, ref verifyResult);
    }

    #endregion OpenSslStream Calls
  }
}
