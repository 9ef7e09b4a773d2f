/*
 * Table that maps an access-right id to its verifier, plus the grant details that managers return
 * when a right is granted.
 */
using System.Collections;

namespace Core.AccessRights
{
    public class AccessVerifiersHolder
    {
        private IAccessRightGrantedDetails accessRightGrantedDetails;
        private readonly Hashtable rightVerifiers = new Hashtable();

        public AccessVerifiersHolder()
        {
        }

        public AccessVerifiersHolder(AccessRightIdWithVerifier[] entries)
        {
            foreach (AccessRightIdWithVerifier entry in entries)
            {
                // Hashtable.Add throws on a duplicate or null id, so a list that repeats an id
                // fails construction; inside the parser this becomes an Error result.
                rightVerifiers.Add(entry.Id, entry.Verifier);
            }
        }

        public IAccessVerifier GetAccessRightVerifier(IAccessRight right)
        {
            // An unknown id gives null, which SimpleAccessRightsManager treats as a signal to fall
            // back to the clearance level.
            return (IAccessVerifier) rightVerifiers[right.Id];
        }
        /// <summary>
        /// Zawiera szczegóły przyznawania uprawnień - dane osoby dającej uprawnienia
        /// </summary>
        public IAccessRightGrantedDetails AccessRightGrantedDetails
        {
            get { return accessRightGrantedDetails; }
            set { accessRightGrantedDetails = value; }
        }
    }
}
