/*
 * Runs native OpenSSL initialization from the private constructor of a singleton; InitOpenSsl
 * itself is empty.
 */
namespace Core.Networking.OpenSsl
{
  using Core.Types;

  public class OpenSslInitializer : Singleton<OpenSslInitializer>
  {
    private OpenSslInitializer()
    {
      DllImport.Instance.OpenSslInitializerInitOpenSslLib();
    }

    public void InitOpenSsl()
    {
    }
  }
}
