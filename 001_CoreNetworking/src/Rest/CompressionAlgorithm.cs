/*
 * Lists the compression choices: none or gzip.
 */
namespace Core.Networking.Rest
{
  public enum CompressionAlgorithm
  {
    None,
    Gzip,
  }
}
