/*
 * Holds the fixed strings that the setup program and the service share: the service name, the
 * names of the files and folder it ships, element and attribute names of the install record, LDAP
 * path parts, dialog messages and trace formats. All values are static readonly fields, read
 * without creating an instance. Three small helpers add the running assembly's folder, the
 * computer name, and one message that has to include an account name.
 */
using System;
using System.IO;
using System.Reflection;

namespace UserPasswordSelfServiceCommon
{
    /// <summary>
    /// Names, file names and texts shared by the setup program and the service.
    /// </summary>
    public class Constants
    {
        // The service's name, also the caption of the setup's dialogs.
        public static readonly string ElreVanPasswordResetSuite = "ElreVanPasswordResetSuite";
        // The service program and its tools inside the WindowsServiceFiles folder.
        public static readonly string ElreVanPasswordSelfServiceExe = "ElreVanPasswordSelfService.exe";
        public static readonly string UnInstallWindowsServiceexe = "UnInstallWindowsService.exe";
        public static readonly string EditWindowsServiceexe = "EditWindowsService.exe";
        /// <summary>
        /// A single folder name with no separators, meant to be joined to a base path.
        /// </summary>
        public static readonly string WindowsServiceFiles = "WindowsServiceFiles";
        public static readonly string ServerSettingsXml = "ServerSettings.xml";
        public static readonly string DataStoreSettingXml = "DataStoreSetting.xml";
        public static readonly string installationPathXml = "InstallationPath.xml";
        public static readonly string backup = "Backup";

        // Element and attribute names of the install record.
        public static readonly string installPath = "InstallPath";
        public static readonly string path = "Path";
        public static readonly string isUpdation = "IsUpdation";
        public static readonly string closeWebInstall = "CloseWebInstall";
        public static readonly string Scope = "Scope";

        public static readonly string LDAP = "LDAP://";
        public static readonly string RootDSE = "RootDSE";

        public static readonly string dotNet3pt5NotFound = "Microsoft .NET Framework 3.5 is not installed on this computer. Please install it and run the setup again.";
        public static readonly string JprsPreRequisites = "Prerequisites";
        public static readonly string ServiceAlreadyInstalled = "The ElreVan Password Reset Suite service is already installed on this computer.";
        public static readonly string NoActiveDirectory = "This computer is not a member of an Active Directory domain.";
        public static readonly string FromADC = "Please select a container from the domain of this computer.";
        public static readonly string WindowsServiceBaseDNButtonClickException = "The selected container could not be read from the directory.";
        public static readonly string ErrMissingUserInfo = "Please enter the user name and the password.";
        public static readonly string UnAuthorizedAccess = "You are not authorized to set permissions in the directory.";
        public static readonly string SelectTheContainerForUser = "Select the container for the user";
        public static readonly string ServiceInstallationFailed = "The service could not be installed. The changes are reverted.";
        public static readonly string ServiceStartError = "The service could not be started.";

        /// <summary>
        /// Composite format strings for trace output: the {0} and {1} placeholders are filled by
        /// string.Format, and a call with fewer arguments than placeholders throws FormatException.
        /// </summary>
        public static readonly string TracerSetSvcAccntPermissions = "Setting the service account's permissions in domain {0}";
        public static readonly string TracerPermissionsSet = "Permissions set";
        public static readonly string TracerEnoughPermissionsExist = "The account already has the permissions";
        public static readonly string TracerSelectedUser = "Selected user {0}, path {1}";

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string GetExecutingPath
        {
            // Assembly.GetExecutingAssembly returns the assembly that contains this class, so this
            // is the folder of the library file holding Constants; it is the program's folder only
            // while both files sit together.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Environment.MachineName gives the NetBIOS name of the local computer, not a DNS host
        /// name.
        /// </summary>
        public static string GetCurrentMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Built by concatenation because the account name is part of the text; a null user leaves
        /// a blank where the name would go.
        /// </summary>
        public static string UnauthorizedPathAccess(string user)
        {
            return "The account " + user + " has no write access to the installation folder.";
        }
    }
}
