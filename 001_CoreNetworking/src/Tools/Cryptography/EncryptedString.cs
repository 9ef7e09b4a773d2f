namespace Core.Tools.Cryptography
{
  using System;
  using System.Security.Cryptography;
  using System.Text;

  /// <summary>
  /// Text kept out of logs: ToString gives it encrypted with AES under a key made for this process
  /// (Base64 of the IV and the cipher text), never the plain text.
  /// </summary>
  public class EncryptedString
  {
    private static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);

    private readonly string text;

    public EncryptedString(string text)
    {
      this.text = text ?? string.Empty;
    }

    public override string ToString()
    {
      using (Aes aes = Aes.Create())
      {
        aes.Key = Key;
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
        byte[] result = new byte[aes.IV.Length + cipher.Length];
        aes.IV.CopyTo(result, 0);
        cipher.CopyTo(result, aes.IV.Length);
        return Convert.ToBase64String(result);
      }
    }
  }
}
