/*
 * Chains several managers as a primary and fallbacks. A right is asked of each manager in order,
 * and a SecurityException from any manager but the last passes the question to the next one.
 */
using System;
using System.Collections.Generic;

namespace Core.AccessRights
{
    public class CompositeAccessRightsManager : IAccessRightsManager
    {

        private readonly IAccessRightsManager[] managers;

        public CompositeAccessRightsManager(params IAccessRightsManager[] managers)
        {
            this.managers = managers;
            // At least one manager is needed, since HasRight indexes the last element.
            if (managers.Length == 0)
            {
                throw new System.InvalidOperationException("managers.Length - no managers (0)!");
            }
        }

        public IAccessRightGrantedDetails HasRight(IAccessRight right)
        {
            return HasRight(right, null);
        }

        public IAccessRightGrantedDetails HasRight(IAccessRight right, IDictionary<string, object> additionalVerificationParams)
        {
            // The first manager that answers without throwing wins. The last manager's
            // SecurityException is not caught and reaches the caller: with three managers where
            // the first two deny, the third decides.
            for (int i = 0; i < managers.Length - 1; i++)
            {
                try
                {
                    return managers[i].HasRight(right, additionalVerificationParams);
                }
                catch (SecurityException)
                {
                    //mamy backupowego managera uprawnien - przejdzmy do niego
                    continue;
                }
            }
            return managers[managers.Length - 1].HasRight(right, additionalVerificationParams);
        }
    }
}
