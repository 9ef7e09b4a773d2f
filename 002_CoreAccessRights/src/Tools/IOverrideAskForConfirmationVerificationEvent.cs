using System.Collections.Generic;
using Core.Tools;
using Core.Types;

namespace Core.AccessRights.Tools
{
  /// <summary>
  /// Event for replacing the confirmation check; handlers mark an argument handled to stop the
  /// default handling.
  /// </summary>
  [PublicAPI]
  public class OverrideAskForConfirmationVerificationEvent :
    PrioritizedSingleArgBaseEvent<OverrideAskForConfirmationVerificationEventArgs>
  {
  }
  /// <summary>
  /// Argument zdarzenia <see cref="OverrideAskForConfirmationVerificationEvent"/>
  /// </summary>
  [PublicAPI]
  public class OverrideAskForConfirmationVerificationEventArgs
  {
    /// <summary>
    /// The dictionary can be null and is passed on as given, without a copy.
    /// </summary>
    public OverrideAskForConfirmationVerificationEventArgs([CanBeNull] IDictionary<string, object> additionalParams)
    {
      IsHandled = false;
      AdditionalParams = additionalParams;
    }
    public void SetHandled()
    {
      IsHandled = true;
    }


    /// <summary>
    ///   Zwraca true jeśli event <see cref="OverrideAskForConfirmationVerificationEvent"/> został już obsłużony przez jakiś handler.
    /// </summary>
    public bool IsHandled { get; private set; }

    /// <summary>
    ///   Dodatkowe wartości biznesowe
    /// </summary>
    [CanBeNull]
    public IDictionary<string, object> AdditionalParams { get; private set; }
  }
}
