using System;

namespace UserPasswordSelfServiceInterface
{
    /// <summary>
    /// Where the service listens.
    /// </summary>
    [Serializable]
    public class RemotingScopeDetails
    {
        public string url;
    }

    public static class RemotingClient
    {
        /// <summary>
        /// A transparent proxy to the service's IUserManagement; the first call connects.
        /// </summary>
        public static IUserManagement GetUserManagementInterface(RemotingScopeDetails details)
        {
            return (IUserManagement)Activator.GetObject(typeof(IUserManagement), details.url);
        }
    }
}
