/*
 * Verifier that refuses every right by throwing SecurityException. VerifierFactory also uses it as
 * the fallback for unknown verifier ids and for access rights with no verifier.
 */
using System.Collections.Generic;
using System.Text;
using Core.Resources;

namespace Core.AccessRights.Verifiers
{
    internal class DenyVerifier : IAccessVerifier
    {
        internal DenyVerifier()
        {
        }

        public void Verify(IAccessRight right)
        {
            Verify(right, null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
            throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.AccessDenied"));
        }
    }
}
