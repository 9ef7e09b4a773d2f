using System;
using System.Collections.Generic;
using Core.Types;

namespace Core.AccessRights
{
  /// <summary>
  /// Implementations refuse access by throwing, for example SecurityException; returning normally
  /// means access is granted.
  /// </summary>
  public interface IAccessVerifier
  {
    /// <summary>
    /// Weryfikuje czy ma prawa dostępu do right
    /// </summary>
    /// <param name="right">Prawo do weryfikacji</param>
    /// <exception cref="ArgumentNullException">Jeżeli right == null</exception>
    void Verify([NotNull]IAccessRight right);
    /// <summary>
    /// Weryfikuje czy ma prawa dostępu do right
    /// </summary>
    /// <param name="right">Prawo do weryfikacji</param>
    /// <param name="additionalParams">Dodatkowe wartości biznesowe używane do weryfikacji</param>
    /// <exception cref="ArgumentNullException">Jeżeli right == null</exception>
    void Verify([NotNull]IAccessRight right, [CanBeNull] IDictionary<string, object> additionalParams);
  }
}
