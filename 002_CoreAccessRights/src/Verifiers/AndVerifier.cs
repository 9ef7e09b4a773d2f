/*
 * Grants only if every child verifier grants. Children run in order, and the first
 * SecurityException stops the chain and reaches the caller. With no children nothing is checked,
 * so the right is granted.
 */
using System.Collections.Generic;

namespace Core.AccessRights.Verifiers
{
    internal class AndVerifier : IAccessVerifier
    {
        private readonly List<IAccessVerifier> verifiers;

        internal AndVerifier(IEnumerable<IAccessVerifier> verifiers)
        {
            this.verifiers = new List<IAccessVerifier>(verifiers);
        }

        public void Verify(IAccessRight right)
        {
            Verify(right, null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
            foreach (IAccessVerifier v in verifiers)
            {
                v.Verify(right, additionalParams);
            }
        }
    }
}
