/*
 * Process-wide singleton that passes manager construction to whichever IAccessRightsManagerCreator
 * was registered last. RegisterCreator must run before Create, because Create calls the stored
 * creator directly.
 */
namespace Core.AccessRights
{
    public class AccessRightsManagerFactory
    {
        private IAccessRightsManagerCreator creator;
        private static readonly AccessRightsManagerFactory instance = new AccessRightsManagerFactory();

        public static AccessRightsManagerFactory Instance
        {
            get { return instance; }
        }

        private AccessRightsManagerFactory()
        {
        }

        public IAccessRightsManager Create(AccessVerifiersHolder verifiersHolder, int clearanceLevel)
        {
            return creator.Create(verifiersHolder, clearanceLevel);
        }

        public void RegisterCreator(IAccessRightsManagerCreator creator)
        {
            // There is one slot, so a later registration replaces the earlier one.
            this.creator = creator;
        }
    }
}
