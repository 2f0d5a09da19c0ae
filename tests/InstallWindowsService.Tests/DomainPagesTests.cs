/*
 * Drives the installer wizard's domain pages. Static helpers walk from the features page through
 * the install folder, the Staff scope and the default data store to the account page, answer
 * directory dialogs by DN and pick a user with a password; the install tests reuse them. The tests
 * check that a scope is required, that a picked user gets the service log-on right in its own
 * domain and must give a correct password, that a new account needs a free name, that the group
 * page preselects the recorded group, and that Back retraces every page.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElreVan.DirectoryService;
using UserPasswordSelfServiceCommon;
using Xunit;

namespace InstallWindowsService.Tests
{
    /// <summary>
    /// The scope, account and group pages on the domain stand-in (EXAMPLE.COM).
    /// </summary>
    public class DomainPagesTests
    {
        /// <summary>
        /// User DNs are built by putting "CN=name," in front of this container.
        /// </summary>
        public const string StaffDN = "OU=Staff,DC=example,DC=com";

        /// <summary>
        /// Answers a directory dialog by picking the entry of that DN.
        /// </summary>
        public static Action<Form> Pick(string dn)
        {
            // Ui.Run hands this handler every modal form open while its action runs, so the cast
            // assumes the only such form is the directory dialog.
            return form =>
            {
                DirectoryListDialog dialog = (DirectoryListDialog)form;
                // IndexOf gives -1 when the DN is not listed, which leaves nothing selected before
                // OK.
                dialog.lbEntries.SelectedIndex = dialog.lbEntries.Items.IndexOf(dn);
                dialog.btOK.PerformClick();
            };
        }

        /// <summary>
        /// From the features page through the install folder, the Staff scope and the default
        /// data store to the account page.
        /// </summary>
        public static Wizard WalkToAccountPage(string installFolder, InstallMode mode = InstallMode.AdvanceSetup)
        {
            // Feature code 1 ticks only the self-service box.
            Wizard wizard = new Wizard(mode, 1);
            // The first Next leaves the features page for the folder page.
            wizard.Next();
            Ui.Get<TextBox>(wizard.Page<SelectPathWindowsCtrl>("selectPathWindowsCtrl1"), "tbPath").Text = installFolder;
            wizard.Next();
            // Browse opens the directory dialog modally; Pick answers it while the click is still
            // running.
            Ui.Run(() => Ui.Get<Button>(wizard.Page<SelectScopeWindowsCtrl>("selectScopeWindowsCtrl1"), "btBrowse").PerformClick(), Pick(StaffDN));
            wizard.Next();
            // The default data store is accepted with no message, which lands the wizard on the
            // account page.
            Assert.Empty(wizard.Next());
            return wizard;
        }

        public static void PickUser(Wizard wizard, string dn, string password)
        {
            CreateOrSelectUser page = wizard.Page<CreateOrSelectUser>("createOrSelectUser1");
            Ui.Run(() => Ui.Get<Button>(page, "btBrowse").PerformClick(), Pick(dn));
            // The password is set on the page field directly; an empty string lets a test reach
            // the missing-information error.
            page.selectedUserPassword = password;
        }

        public static string NewFolder()
        {
            // The folder is not created here, and its product suffix matches what the folder page
            // appends, so the page keeps it unchanged.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), @"ElreVan\UserPasswordSelfService");
        }

        [Fact]
        public void TheScopeIsRequiredAndAPickedContainerSetsIt()
        {
            using (Wizard wizard = new Wizard(InstallMode.AdvanceSetup, 1))
            {
                wizard.Next();
                // Two Next calls reach the scope page with no container chosen yet.
                wizard.Next();
                SelectScopeWindowsCtrl scope = wizard.Page<SelectScopeWindowsCtrl>("selectScopeWindowsCtrl1");
                Assert.Equal(new[] { ErrorMessages.noScopeSelected }, wizard.Next());

                Ui.Run(() => Ui.Get<Button>(scope, "btBrowse").PerformClick(), Pick(StaffDN));
                Assert.Equal(StaffDN, scope.GetScope());
                // The LDAP path is the domain host followed by the chosen DN.
                Assert.Equal("LDAP://example.com/" + StaffDN, scope.GetScopeLDAPPath());
                Assert.Empty(wizard.Next());
                Assert.True(wizard.Page<SelectDataStore>("selectDataStore1").Visible);
            }
        }

        [Fact]
        public void APickedUserGetsTheLogOnRightAndMustGiveItsPassword()
        {
            using (Wizard wizard = WalkToAccountPage(NewFolder()))
            {
                // The right goes to the picked user's domain, not to that of the container last chosen.
                string rightsFile = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "lsa-rights");
                // Deleting the rights file first means its content afterwards comes only from this
                // pick.
                File.Delete(rightsFile);
                // The page is given a different domain, so the check below shows the right follows
                // the picked user's DN.
                wizard.Page<CreateOrSelectUser>("createOrSelectUser1").DomainName = "sales.example.org";
                PickUser(wizard, "CN=alice," + StaffDN, "");
                Assert.Equal("alice", wizard.Page<CreateOrSelectUser>("createOrSelectUser1").SelectedUserName);
                Assert.Equal("example.com\\alice\tSeServiceLogonRight\n", File.ReadAllText(rightsFile));

                // The empty password from PickUser gives the missing-information error and keeps
                // the page.
                Assert.Equal(new[] { Constants.ErrMissingUserInfo }, wizard.Next());
                wizard.Page<CreateOrSelectUser>("createOrSelectUser1").selectedUserPassword = "wrong";
                Assert.Equal(new[] { ErrorMessages.authenticationFails }, wizard.Next());
                wizard.Page<CreateOrSelectUser>("createOrSelectUser1").selectedUserPassword = "Passw0rd!1";
                // With the right password Next passes, and the wizard's control then carries the
                // picked user name.
                Assert.Empty(wizard.Next());
                Assert.True(wizard.Page<SelectGroup>("selectGroup1").Visible);
                Assert.Equal("alice", wizard.Control.UserName);
            }
        }

        [Fact]
        public void ANewAccountMustHaveAFreeName()
        {
            using (Wizard wizard = WalkToAccountPage(NewFolder()))
            {
                CreateOrSelectUser page = wizard.Page<CreateOrSelectUser>("createOrSelectUser1");
                // Choosing create mode makes the page check the typed name and password instead of
                // a picked user.
                Ui.Get<RadioButton>(page, "rbCreateUser").Checked = true;
                Ui.Get<TextBox>(page, "tbCreateUser").Text = "Administrator";
                Ui.Get<TextBox>(page, "tbCreatePassword").Text = "Passw0rd!2";
                // Administrator already exists in the domain, so the name is refused with that
                // name in the message.
                Assert.Equal(new[] { ErrorMessages.AlreadyExistedUser("Administrator") }, wizard.Next());
                Ui.Get<TextBox>(page, "tbCreateUser").Text = "svcnew";
                Assert.Empty(wizard.Next());
                Assert.True(wizard.Page<SelectGroup>("selectGroup1").Visible);
            }
        }

        [Fact]
        public void TheGroupPageListsTheGroupsWithTheRecordedOneChosen()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, Constants.WindowsServiceFiles));
            // Saving settings with Helpdesk before the walk gives the group page a recorded group
            // to start from.
            new DataStoreSettings { groupName = "Helpdesk", xmlFilePath = Path.Combine(folder, "store.xml") }.SaveXml(Path.Combine(folder, Constants.WindowsServiceFiles, Constants.DataStoreSettingXml));
            using (Wizard wizard = WalkToAccountPage(folder))
            {
                PickUser(wizard, "CN=bob," + StaffDN, "Passw0rd!1");
                wizard.Next();
                SelectGroup page = wizard.Page<SelectGroup>("selectGroup1");
                ComboBox groups = Ui.Get<ComboBox>(page, "cbGroups");
                string[] names = groups.Items.Cast<object>().Select(item => item.ToString()).ToArray();
                Assert.Contains("Employees", names);
                Assert.Contains("Domain Users", names);
                // Before any choice in the list the page reports the recorded group.
                Assert.Equal("Helpdesk", page.GetGroupName());
                // Choosing from the list replaces the recorded name.
                groups.SelectedIndex = Array.IndexOf(names, "Employees");
                Assert.Equal("Employees", page.GetGroupName());
                Assert.True(page.ValidateGroup());
            }
        }

        [Fact]
        public void BackReturnsPageByPageToTheFeatures()
        {
            using (Wizard wizard = WalkToAccountPage(NewFolder()))
            {
                PickUser(wizard, "CN=alice," + StaffDN, "Passw0rd!1");
                wizard.Next();
                // The pages in reverse order of the walk, one per Back click.
                string[] pages = { "createOrSelectUser1", "selectDataStore1", "selectScopeWindowsCtrl1", "selectPathWindowsCtrl1", "selectFunctionalMode1" };
                foreach (string page in pages)
                {
                    wizard.Click("btBack");
                    Assert.True(wizard.Page<Control>(page).Visible, page);
                }
                // On the features page, the first one, Back is disabled.
                Assert.False(wizard.Page<Button>("btBack").Enabled);
            }
        }
    }
}
