/*
 * Grants if any child verifier grants, trying the children in order and stopping at the first
 * success.
 */
using System.Collections.Generic;

namespace Core.AccessRights.Verifiers
{
    internal class OrVerifier : IAccessVerifier
    {
        private readonly List<IAccessVerifier> verifiers;

        internal OrVerifier(IEnumerable<IAccessVerifier> verifiers)
        {
            this.verifiers = new List<IAccessVerifier>(verifiers);
        }

        public void Verify(IAccessRight right)
        {
            Verify(right, null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
            SecurityException lastException = null;

            // With no children the right is granted, unlike a list in which every child denies.
            if (verifiers.Count == 0) return;

            bool verified = false;
            for (int i = 0; i < verifiers.Count && !verified; ++i)
            {
                try
                {
                    verifiers[i].Verify(right, additionalParams);
                    verified = true;
                }
                catch (SecurityException se)
                {
                    // Keeps the first failure, so when all children deny, the caller sees the
                    // first child's reason. Exceptions other than SecurityException are not caught
                    // and end the loop.
                    if (lastException == null) lastException = se;
                }
            }

            if (!verified && lastException != null) throw lastException;
        }
    }
}
