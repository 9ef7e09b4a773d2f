/*
 * Contract for a factory that builds an access rights manager from a verifiers holder and a
 * clearance level.
 */
namespace Core.AccessRights
{
  public interface IAccessRightsManagerCreator
  {
    IAccessRightsManager Create(AccessVerifiersHolder verifiersHolder, int clearanceLevel);
  }
}
