/*
 * Pairs an access-right id with the verifier that decides it; the parser builds these pairs and
 * AccessVerifiersHolder turns them into a lookup table keyed by id.
 */
namespace Core.AccessRights
{
    public class AccessRightIdWithVerifier
    {
        private string id;
        private IAccessVerifier verifier;

        public AccessRightIdWithVerifier(string id, IAccessVerifier verifier)
        {
            Id = id;
            Verifier = verifier;
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public IAccessVerifier Verifier
        {
            get { return verifier; }
            set { verifier = value; }
        }
    }
}
