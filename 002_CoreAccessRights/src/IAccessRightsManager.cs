using System;
using System.Collections.Generic;

namespace Core.AccessRights
{
  /// <summary>
  ///   Interface for the access rights manager.
  ///   Access rights manager provides methods to verify
  ///   if current user has a specific
  ///   right to the XTaltedex functionality.
  /// </summary>
  public interface IAccessRightsManager
  {
    /// <summary>
    ///   Verify if the user has the right.
    /// </summary>
    /// <param name="right">
    ///   Access right to verify.
    /// </param>
    /// <returns>
    ///   Access right granted details.
    ///   If user has no right then <see cref="IAccessRightGrantedDetails.IsGranted"/>
    ///   returns false.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   If right == null
    /// </exception>
    IAccessRightGrantedDetails HasRight(IAccessRight right);

    /// <summary>
    ///   Verify if the user has the right.
    /// </summary>
    /// <param name="right">
    ///   Access right to verify.
    /// </param>
    /// <param name="additionalVerificationParams">Dodatkowe wartości biznesowe używane do weryfikacji</param>
    /// <returns>
    ///   Access right granted details.
    ///   If user has no right then <see cref="IAccessRightGrantedDetails.IsGranted"/>
    ///   returns false.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///   If right == null
    /// </exception>
    IAccessRightGrantedDetails HasRight(IAccessRight right,
                                        IDictionary<string, object> additionalVerificationParams);
  }
}
