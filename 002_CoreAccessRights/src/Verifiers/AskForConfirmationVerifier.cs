/*
 * Grants a right that needs confirmation in one of two ways: an event subscriber marks the check
 * as handled, or the caller's parameters carry both a logged-user guid and a temporary authorized
 * user guid. Only the presence of those keys is tested, not their values. A missing key or null
 * parameters throw SecurityException.
 */
using System.Collections.Generic;
using Core.AccessRights.Tools;
using Core.Resources;
using Core.Tools;
using Core.Types;

namespace Core.AccessRights.Verifiers
{
    class AskForConfirmationVerifier : IAccessVerifier
    {
        #region IAccessVerifier implementation

        public void Verify(IAccessRight right)
        {
            Verify(right, null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
            OverrideAskForConfirmationVerificationEventArgs eventArgs = new OverrideAskForConfirmationVerificationEventArgs(additionalParams);

            // Without a registered event aggregator the override step is skipped, and the key
            // checks alone decide.
            if (RootContainer.IsRegistered<IEventAggregator>())
            {
                RootContainer.Resolve<IEventAggregator>().GetEvent<OverrideAskForConfirmationVerificationEvent>().Publish(eventArgs);
            }

            // A handled event grants the right at once and bypasses both key checks.
            if (eventArgs.IsHandled) return;

            CheckAdditionalParams(right, additionalParams);

            if (additionalParams != null)
            {
                CheckTemporaryAuthorizedCashierGuid(right, additionalParams);
            }
        }

        #endregion

        #region checking the additional params

        private void CheckAdditionalParams([NotNull] IAccessRight right, [CanBeNull] IDictionary<string, object> additionalParams)
        {
            if (additionalParams == null)
            {
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.NullParams"));
            }
            if (!additionalParams.ContainsKey("loggedUserGuid"))
            {
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.MissingKey", "loggedUserGuid"));
            }
        }

        /// <summary>
        /// Runs only after CheckAdditionalParams, which has already rejected null parameters.
        /// </summary>
        private void CheckTemporaryAuthorizedCashierGuid([NotNull] IAccessRight right, [NotNull] IDictionary<string, object> additionalParams)
        {
            if (!additionalParams.ContainsKey("temporaryAuthorizedUserGuid"))
            {
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.MissingKey", "temporaryAuthorizedUserGuid"));
            }
        }

        #endregion
    }
}
