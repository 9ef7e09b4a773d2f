/*
 * Decides a right from a local verifier table and falls back to a numeric clearance level. A right
 * with a configured verifier is settled by that verifier. A right without one is granted only when
 * its class carries RequiredClearanceLevelAttribute at or below this manager's level. Success
 * returns the holder's grant details; denial is a SecurityException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core.Resources;

namespace Core.AccessRights
{
    public class SimpleAccessRightsManager : IAccessRightsManager
    {

        /// <summary>
        /// Loaded once, when the type is first used, and shared by all instances.
        /// </summary>
        private static string noRightsMessage = EnglishResources.GetString("Core.AccessRights.NoAppropriateRightsAvailable");
        private readonly AccessVerifiersHolder localVerifiers;

        private readonly int clearanceLevel;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="localVerifiers">weryfikatory uprawnien</param>
        public SimpleAccessRightsManager(AccessVerifiersHolder localVerifiers, int clearanceLevel)
        {
            this.localVerifiers = localVerifiers;
            this.clearanceLevel = clearanceLevel;
        }

        public IAccessRightGrantedDetails HasRight(IAccessRight right)
        {
            return HasRight(right, null);
        }

        /// <summary>
        /// Ta metoda weryfikuje uprawnienia i rzuca wyjątkiem jeżeli ich nie ma.
        /// </summary>
        /// <param name="right">uprawnienie</param>
        /// <exception cref="SecurityException">wyjątek jest rzucany jeżeli uprawnień nie ma</exception>
        /// <returns>szczegóły przyznania uprawnienia - dane osoby dającej uprawnienia</returns>
        public IAccessRightGrantedDetails HasRight(IAccessRight right, IDictionary<string, object> additionalVerificationParams)
        {
            IAccessVerifier verifier = localVerifiers.GetAccessRightVerifier(right);
            if (verifier == null)
            {
                int? rigthClearanceLevel = null;
                // Reads the right's runtime type, inherited attributes included; the attribute
                // allows one per class, so index 0 is the only candidate.
                Attribute[] clearanceLevelCustomAttributes = (Attribute[])right.GetType().GetCustomAttributes(typeof (RequiredClearanceLevelAttribute), true);
                if (clearanceLevelCustomAttributes.Length != 0)
                {
                    rigthClearanceLevel = ((RequiredClearanceLevelAttribute)clearanceLevelCustomAttributes[0]).RequiredClearanceLevel;
                }

                // No attribute means denial. A manager at level 5 grants a right marked 3 or 5 but
                // refuses one marked 7.
                if (rigthClearanceLevel == null ||
                    rigthClearanceLevel.Value > clearanceLevel)
                {
                    throw new SecurityException(right, noRightsMessage);
                }

                return localVerifiers.AccessRightGrantedDetails;
            }
            // Verify signals denial by throwing, so reaching the next line means the right is
            // granted.
            verifier.Verify(right, additionalVerificationParams);
            return localVerifiers.AccessRightGrantedDetails;
        }
    }
}
