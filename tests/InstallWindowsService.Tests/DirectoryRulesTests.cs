/*
 * Exercises the directory and service helpers against the example.com domain and a registry-backed
 * service manager. It covers turning LDAP paths into DNs and domain names, finding a user from a
 * search root, binding with an account's password, and creating and deleting a service as recorded
 * in the registry.
 */
using System;
using System.IO;
using ElreVan.Utilities;
using Microsoft.Win32;
using UserPasswordSelfServiceCommon;
using Xunit;

namespace InstallWindowsService.Tests
{
    public class DirectoryRulesTests
    {
        [Fact]
        public void ActiveDirectoryUtilityConvertsPathsAndNames()
        {
            // The DN is the part of the LDAP path after the host; the two other arguments are
            // passed as null.
            string dn = ActiveDirectoryUtility.GetDNFromLDAPPath("LDAP://example.com/CN=alice,OU=Staff,DC=example,DC=com", null, null);
            Assert.Equal("CN=alice,OU=Staff,DC=example,DC=com", dn);
            // Only the DC components are kept, and below they are joined with dots, so
            // DC=example,DC=com gives example.com.
            Assert.Equal("DC=example,DC=com", ActiveDirectoryUtility.GetDomainDNFromThisDN(dn));
            Assert.Equal("example.com", ActiveDirectoryUtility.GetDomainNameFromDN(dn));
            // A path to an entry that does not exist gives an empty string instead of an
            // exception.
            Assert.Equal(string.Empty, ActiveDirectoryUtility.GetDNFromLDAPPath("LDAP://example.com/CN=nobody,DC=example,DC=com", null, null));
        }

        [Fact]
        public void IsUserExistLooksUnderTheRootOnly()
        {
            // alice is found from the domain root but not from CN=Users, so the search covers only
            // the given root's subtree, and alice sits under OU=Staff.
            Assert.True(DataManagement.IsUserExist("alice", "LDAP://example.com/DC=example,DC=com"));
            Assert.False(DataManagement.IsUserExist("alice", "LDAP://example.com/CN=Users,DC=example,DC=com"));
            Assert.False(DataManagement.IsUserExist("nobody", "LDAP://example.com/DC=example,DC=com"));
        }

        [Fact]
        public void IsADAuthenticatedUserBindsAsTheAccount()
        {
            // The bind succeeds only with bob's right password.
            Assert.True(DomainUtility.IsADAuthenticatedUser("bob", "example.com", "Passw0rd!1"));
            Assert.False(DomainUtility.IsADAuthenticatedUser("bob", "example.com", "wrong"));
        }

        [Fact]
        public void CreateServiceRecordsTheServiceAndDeleteServiceRemovesIt()
        {
            // Access 2 is the Win32 right to create services.
            IntPtr scm = ServiceInstaller.OpenSCManager(null, null, 2);
            // The arguments follow Win32 CreateService: 0xF01FF is full service access, 0x10 a
            // service in its own process, 2 automatic start and 1 normal error control.
            IntPtr service = ServiceInstaller.CreateService(scm, "RuleTestSvc", "Rule test", 0xF01FF, 0x10, 2, 1, "/opt/svc/Rule.exe", null, 0, null, @"EXAMPLE\bob", "x");
            Assert.NotEqual(IntPtr.Zero, service);
            // Registering the same name a second time gives a zero handle.
            Assert.Equal(IntPtr.Zero, ServiceInstaller.CreateService(scm, "RuleTestSvc", "Rule test", 0xF01FF, 0x10, 2, 1, "/opt/svc/Rule.exe", null, 0, null, @"EXAMPLE\bob", "x"));
            // The service manager keeps each service's record under ControlSet001\services.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\services\RuleTestSvc"))
            {
                Assert.Equal("/opt/svc/Rule.exe", key.GetValue("ImagePath"));
                Assert.Equal(@"EXAMPLE\bob", key.GetValue("ObjectName"));
                Assert.Equal(2, key.GetValue("Start"));
            }
            ServiceInstaller.CloseServiceHandle(service);
            // 0x10000 is the standard DELETE right, and DeleteService returns nonzero on success.
            Assert.NotEqual(0, ServiceInstaller.DeleteService(ServiceInstaller.OpenService(scm, "RuleTestSvc", 0x10000)));
            Assert.False(SecurityOperation.IsServiceInstalled("RuleTestSvc"));
            // After deletion the name can no longer be opened, so a zero handle comes back.
            Assert.Equal(IntPtr.Zero, ServiceInstaller.OpenService(scm, "RuleTestSvc", 0x10000));
            ServiceInstaller.CloseServiceHandle(scm);
            ServiceRecord.ForgetCachedKeys();
        }
    }
}
