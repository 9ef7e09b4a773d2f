using System.Collections.Generic;
using Core.Tools;
using Core.Types;

namespace Core.AccessRights.Tools
{
  [PublicAPI]
  public class VerifyByOtherUserEvent :
    PrioritizedSingleArgBaseEvent<VerifyByOtherUserEventArgs>
  {
  }
  /// <summary>
  /// Argument zdarzenia <see cref="VerifyByOtherUserEvent"/>
  /// </summary>
  [PublicAPI]
  public class VerifyByOtherUserEventArgs
  {
    /// <summary>
    /// The dictionary is passed on as given, without a copy, so changes made by handlers reach the
    /// verifier.
    /// </summary>
    public VerifyByOtherUserEventArgs(IDictionary<string, object> additionalParams)
    {
      IsHandled = false;
      AdditionalParams = additionalParams;
    }
    public void SetHandled()
    {
      IsHandled = true;
    }


    /// <summary>
    ///   Zwraca true jeśli event <see cref="VerifyByOtherUserEvent"/> został już obsłużony przez jakiś handler.
    /// </summary>
    public bool IsHandled { get; private set; }

    /// <summary>
    ///   Dodatkowe wartości biznesowe
    /// </summary>
    public IDictionary<string, object> AdditionalParams { get; private set; }
  }
}
