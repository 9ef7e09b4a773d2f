/*
 * Two-valued outcome of a parsing step: success (0) or error (1).
 */
namespace Core.AccessRights
{
  public enum AccessRightsParsingResult
  {
    Ok = 0,
    Error = 1,
  }
}
