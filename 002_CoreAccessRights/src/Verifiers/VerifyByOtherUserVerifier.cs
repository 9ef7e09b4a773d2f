/*
 * Checks that an action is confirmed by a second user. It first publishes VerifyByOtherUserEvent
 * when an event aggregator is registered in RootContainer, and if a handler marks the arguments
 * handled, the check passes with no further test. Otherwise the additional parameters must hold
 * both user keys and name a temporary user that is non-empty and differs from the logged one. Each
 * failure throws a SecurityException that carries the right.
 */
using System;
using System.Collections.Generic;
using Core.AccessRights;
using Core.AccessRights.Tools;
using Core.Resources;
using Core.Tools;
using Core.Types;

namespace Core.AccessRights.Verifiers
{
  internal class VerifyByOtherUserVerifier : IAccessVerifier
  {
    /// <summary>
    ///   Weryfikuje czy jest podany inny użytkownik który zweryfikuje dostęp
    /// </summary>
    /// <param name="right">Prawo do weryfikacji</param>
    /// <exception cref="ArgumentNullException">Jeżeli right == null</exception>
    public void Verify(IAccessRight right)
    {
      // Passing null makes the fallback path throw unless an event handler marks the event
      // handled.
      Verify(right, null);
    }

    public void Verify(IAccessRight right,
                       IDictionary<string, object> additionalParams)
    {
      var eventArgs = new VerifyByOtherUserEventArgs(additionalParams);
      if (RootContainer.IsRegistered<IEventAggregator>())
      {
        RootContainer.Resolve<IEventAggregator>().GetEvent<VerifyByOtherUserEvent>().Publish(eventArgs);
      }
      if (!eventArgs.IsHandled)
      {
        ValidateAdditionalParams(right, additionalParams);
        // Validation has already thrown on null, so this test always holds here.
        if (additionalParams != null)
        {
          CheckDifferentUser(right, additionalParams);
        }
      }
    }

    private void ValidateAdditionalParams(IAccessRight right,
                                          [CanBeNull] IDictionary<string, object> additionalParams)
    {
      if (additionalParams == null)
      {
        throw new SecurityException(right,
                                    EnglishResources.GetString(
                                      "Core.AccessRights.Verifiers.NullParams"));
      }
      // Only the presence of each key is checked here; a null value passes this step.
      if (!additionalParams.ContainsKey(VerifiersAdditionalParamsNames.LoggedCashierGuidKey))
      {
        throw new SecurityException(right,
                                    EnglishResources.GetString(
                                      "Core.AccessRights.Verifiers.MissingKey",
                                      VerifiersAdditionalParamsNames.
                                        LoggedCashierGuidKey));
      }
      if (
        !additionalParams.ContainsKey(
          VerifiersAdditionalParamsNames.TemporaryAuthorizedCashierGuidKey))
      {
        throw new SecurityException(right,
                                    EnglishResources.GetString(
                                      "Core.AccessRights.Verifiers.MissingKey",
                                      VerifiersAdditionalParamsNames.
                                        TemporaryAuthorizedCashierGuidKey));
      }
    }

    private void CheckDifferentUser(IAccessRight right,
                                    [NotNull] IDictionary<string, object>
                                      additionalParams)
    {
      // The casts throw InvalidCastException when a value is not a string.
      string loggedCashierGuid = (string) additionalParams[
        VerifiersAdditionalParamsNames.LoggedCashierGuidKey];
      string temporaryCashierGuid = (string) additionalParams[
        VerifiersAdditionalParamsNames.TemporaryAuthorizedCashierGuidKey];
      // For example, "A1" against "A1" fails, and so does an empty temporary id, while a null
      // logged id with a non-empty temporary id passes.
      if (String.Equals(loggedCashierGuid, temporaryCashierGuid,
                        StringComparison.InvariantCulture)
          || String.IsNullOrEmpty(temporaryCashierGuid))
      {
        throw new SecurityException(right,
                                    EnglishResources.GetString(
                                      "Core.AccessRights.Verifiers.DifferentUserMustVerify"));
      }
    }
  }
}
