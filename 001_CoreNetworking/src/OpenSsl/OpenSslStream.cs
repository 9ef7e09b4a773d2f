/*
 * Exposes a native SSL BIO through the stream members of NetStreamBase. The client constructor
 * builds a connection from an OpenSslClientContext and runs the handshake, while the IntPtr
 * constructor adopts an existing native stream. Reads, writes, flushes and timeout settings all
 * pass the stored pointer through DllImport.Instance. The open flag gates CanRead, CanWrite and
 * the setters, and Dispose frees the BIO only while open, then clears the flag.
 */
namespace Core.Networking.OpenSsl
{
  using System;
  using System.Diagnostics;
  using System.IO;

  using Core.Networking.OpenSsl.Exceptions;
  using Core.Types;

  public class OpenSslStream : NetStreamBase
  {
    private bool open;
    private readonly IntPtr sslStream;

    /// <summary>
    /// Runs a fixed sequence of steps: create the stream, set host and port, fetch the SSL handle,
    /// connect, verify. Any failed step throws through HandleOpenSslError.
    /// </summary>
    public OpenSslStream(string host, string port, OpenSslClientContext sslContext)
    {
      var openSslClientContext = sslContext.GetPointer();
      Debug.Assert(openSslClientContext != IntPtr.Zero);

      long verifyResult = 0;
      int alertNumber = 0;

      this.sslStream = DllImport.Instance.OpenSslStreamCreateSslStream(openSslClientContext);

      try
      {
        if (!DllImport.Instance.OpenSslStreamSslStreamSetConnectData(this.sslStream, host, port))
        {
          HandleOpenSslError(0, 0);
        }

        var ssl = DllImport.Instance.OpenSslStreamGetSslFromBio(this.sslStream);
        if (ssl == IntPtr.Zero)
        {
          HandleOpenSslError(0, 0);
        }

        if (!DllImport.Instance.OpenSslStreamSslStreamConnect(this.sslStream, ssl, ref verifyResult, ref alertNumber))
        {
          // The alert number wins over the verify result: a connect failing with alert 42 and
          // verify code 10 throws OpenSslAlertException with BadCertificate.
          HandleOpenSslError(alertNumber, verifyResult);
        }

        if (!DllImport.Instance.OpenSslStreamSslStreamVerification(this.sslStream, ssl, ref verifyResult))
        {
          // The alert is passed as 0, so this step can only raise InvalidPeerCertifcateException
          // or the generic exception.
          HandleOpenSslError(0, verifyResult);
        }
      }
      catch (Exception)
      {
        // Frees the native stream created above before rethrowing, so a failed constructor leaves
        // none behind; a bare throw keeps the original stack.
        DllImport.Instance.OpenSslStreamFreeSslBio(this.sslStream);
        throw;
      }

      this.open = true;
    }

    [ContractAnnotation("=>halt")]
    private static void HandleOpenSslError(int alertNumber, long peerVerifyResult)
    {
      string errorString = DllImport.Instance.OpenSslStreamGetLastOpenSslError();
      if (alertNumber != 0)
      {
        throw new OpenSslAlertException(errorString, alertNumber);
      }

      if (peerVerifyResult != 0)
      {
        throw new InvalidPeerCertifcateException(errorString, peerVerifyResult);
      }

      throw new Exception(string.Format("Cannot create SSL Stream: {0}", errorString));
    }

    /// <summary>
    /// Adopts an already connected native stream as open, so this object's Dispose frees it.
    /// </summary>
    public OpenSslStream(IntPtr sslConnection)
    {
      this.sslStream = sslConnection;
      this.open = true;
    }

    public override void Flush()
    {
      DllImport.Instance.OpenSslStreamFlush(this.sslStream);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }
    
    public override int Read(byte[] buffer, int offset, int count)
    {
      int result = DllImport.Instance.OpenSslStreamRead(this.sslStream, buffer, offset, count);
      // A negative native result becomes 0, which Stream readers treat as end of stream.
      if (result < 0)
      {
        return 0;
      }
      
      return result;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      DllImport.Instance.OpenSslStreamWrite(this.sslStream, buffer, offset, count);
    }

    public override bool CanRead
    {
      get
      {
        return this.open;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return this.open;
      }
    }

    public override long Length
    {
      get
      {
        throw new NotSupportedException();
      }
    }

    public override bool SetSendTimeout(int timeout)
    {
      // Returns false without a native call once the stream has been disposed.
      return this.open && DllImport.Instance.OpenSslStreamSetSslStremSendTimeout(this.sslStream, timeout);
    }

    public override bool SetReceiveTimeout(int timeout)
    {
      return this.open && DllImport.Instance.OpenSslStreamSetSslStremReceiveTimeout(this.sslStream, timeout);
    }

    public override bool SetBlockingMode(bool blocking)
    {
      return this.open && DllImport.Instance.OpenSslStreamSetSslStreamBlockingEnabled(this.sslStream, blocking);
    }

    /// <summary>
    /// A plain stored value that reads and writes never move.
    /// </summary>
    public override long Position { get; set; }

    protected override void Dispose(bool disposing)
    {
      if (!this.open)
      {
        base.Dispose(disposing);
        return;
      }

      try
      {
        base.Dispose(disposing);
      }
      finally
      {
        // Runs even if the base Dispose throws; clearing open makes a second Dispose skip the
        // native free.
        DllImport.Instance.OpenSslStreamFreeSslBio(this.sslStream);
        GC.SuppressFinalize(this);
        this.open = false;
      }
    }
  }
}
