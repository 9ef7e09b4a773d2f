/*
 * Wraps a failed handshake, casting the native alert number to OpenSslAlert, so 42 reads as
 * BadCertificate and unnamed numbers keep their raw value.
 */
namespace Core.Networking.OpenSsl.Exceptions
{
  using System;

  public class OpenSslAlertException : Exception
  {
    public OpenSslAlertException(String msg, int alertNumber)
      : base(msg)
    {
      this.AlertDescription = (OpenSslAlert)alertNumber;
    }

    public OpenSslAlert AlertDescription { get; private set; }
  }

  public enum OpenSslAlert
  {
    HandshakeFailure = 40,
    BadCertificate = 42,
    CertificateRevoked = 44,
    CertificateExpired = 45,
    DecodeError = 50,
    DecryptError = 51,
  }
}
