namespace Core.AccessRights
{
    /// <summary>
    /// Details of a granted right, such as who granted it. Managers return the ones their holder
    /// carries.
    /// </summary>
    public interface IAccessRightGrantedDetails
    {
        bool IsGranted { get; }
    }
}
