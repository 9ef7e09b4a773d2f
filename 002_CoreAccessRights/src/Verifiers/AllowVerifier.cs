/*
 * Verifier that grants every right: Verify returns without throwing, whatever the right or the
 * parameters.
 */
using System.Collections.Generic;

namespace Core.AccessRights.Verifiers
{
    internal class AllowVerifier : IAccessVerifier
    {
        internal AllowVerifier()
        {
        }

        public void Verify(IAccessRight right)
        {
            Verify(right,null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
        }
    }
}
