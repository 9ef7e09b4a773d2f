/*
 * Lists the native OpenSSL operations the wrapper classes need, grouped by the class that calls
 * them: client context, shared context, initializer, server context and stream. DllImportCallsX86
 * implements it by forwarding each member to the matching ossl_ entry point. Pointers are opaque
 * native handles that the caller must keep and later free through the context or stream free
 * calls.
 */
namespace Core.Networking.OpenSsl
{
  using System;

  internal interface IDllImportCalls
  {
    #region Client Context

    IntPtr OpenSslClientContextCreateSslClientContext();

    void OpenSslClientContextSetVerifyServerCertificate(IntPtr sslClientContext, bool verifyCertificate);

    #endregion Client Context

    #region Context

    IntPtr OpenSslContextFreeSslContext(IntPtr context);
    bool OpenSslContextLoadVerifyLocation(IntPtr sslContext, string caFile);
    bool OpenSslContextLoadCertificate(IntPtr stream, string cert, string key);
    bool OpenSslContextLoadCertificateWithPassword(IntPtr stream, string cert, string key, string pass);
    bool OpenSslContextLoadCertificateFromMemory(IntPtr stream, byte[] cert, byte[] key);
    /// <summary>
    /// Takes a managed string although the native call wants a pointer; the implementation converts
    /// it to zero-terminated UTF-8 bytes.
    /// </summary>
    void OpenSslContextSetPasswordForPrivateKey(IntPtr sslContext, string password);
    bool OpenSslContextAddTrustedCaCert(IntPtr sslContext, byte[] cert);
    bool OpenSslContextAddExtraChainCert(IntPtr sslContext, byte[] cert);

    #endregion Context

    #region Initializer

    void OpenSslInitializerInitOpenSslLib();

    #endregion Initializer

    #region Server Context

    void OpenSslServerContextSetClientCertificateRequired(IntPtr context, string caFilePath);
    IntPtr OpenSslServerContextCreateSslServerContext();
    IntPtr OpenSslServerContextGetSslSocketStream(IntPtr context, int socket);

    #endregion Server Context

    #region Stream

    void OpenSslStreamWrite(IntPtr stream, byte[] data, int offset, int length);
    /// <summary>
    /// Negative results pass through; OpenSslStream.Read maps them to 0.
    /// </summary>
    int OpenSslStreamRead(IntPtr stream, byte[] data, int offset, int length);
    /// <summary>
    /// Gives the native error text as a managed string, used as the exception message when a stream
    /// fails to connect.
    /// </summary>
    string OpenSslStreamGetLastOpenSslError();
    void OpenSslStreamFreeSslBio(IntPtr context);
    bool OpenSslStreamSetSslStreamBlockingEnabled(IntPtr stream, bool blockingMode);
    bool OpenSslStreamSetSslStremReceiveTimeout(IntPtr stream, int timeout);
    bool OpenSslStreamSetSslStremSendTimeout(IntPtr stream, int timeout);
    IntPtr OpenSslStreamFlush(IntPtr stream);
    IntPtr OpenSslStreamCreateSslStream(IntPtr sslContext);
    IntPtr OpenSslStreamGetSslFromBio(IntPtr sslStream);
    bool OpenSslStreamSslStreamSetConnectData(IntPtr sslContext, string host, string port);
    /// <summary>
    /// The native side fills verifyResult and alertNumber, and OpenSslStream uses them to pick
    /// OpenSslAlertException or InvalidPeerCertifcateException.
    /// </summary>
    bool OpenSslStreamSslStreamConnect(IntPtr sslStream, IntPtr ssl, ref long verifyResult, ref int alertNumber);
    bool OpenSslStreamSslStreamVerification(IntPtr sslStream, IntPtr ssl, ref long verifyResult);

    #endregion Stream
  }
}
