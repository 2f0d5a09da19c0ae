namespace UserPasswordSelfServiceInterface
{
    /// <summary>
    /// What the password self-service Windows service offers its setup program by remoting.
    /// </summary>
    public interface IUserManagement
    {
        /// <summary>
        /// Records the group the service manages, its GUID and the feature code (FunctionalMode sum).
        /// </summary>
        void SaveGroupName(string group, string groupGuid, int features);
    }
}
