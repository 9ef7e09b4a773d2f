/*
 * Wraps a failed peer-certificate check, casting the native verify result to
 * VerifyPeerCertifacteFailReason; codes other than 9 and 10 keep their number without a name.
 */
namespace Core.Networking.OpenSsl.Exceptions
{
  using System;

  public class InvalidPeerCertifcateException : Exception
  {
    public InvalidPeerCertifcateException(string msg, long reason)
      : base(msg)
    {
      this.VerifyFailReason = (VerifyPeerCertifacteFailReason)reason;
    }

    public VerifyPeerCertifacteFailReason VerifyFailReason { get; private set; }
  }

  public enum VerifyPeerCertifacteFailReason
  {
    CertifacateNotYetValid = 9,
    CertificateHasExpired = 10
  }
}
