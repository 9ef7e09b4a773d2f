using Core.Resources;
using Core.Types;

namespace Core.AccessRights
{
  /// <summary>
  /// Id is the key under which a right is matched and looked up.
  /// </summary>
  public interface IAccessRight
  {
    /// <summary>
    ///   Identifier.
    /// </summary>
    [NotNull]
    string Id { get; }

    /// <summary>
    ///   Description.
    /// </summary>
    [NotNull]
    IMultiLangString Description { get; }
  }
}
