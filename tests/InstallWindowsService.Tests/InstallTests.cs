/*
 * Runs the full install from the group page and checks what it leaves behind and how it rolls
 * back. Install clicks the install button, then pumps messages until the form is disposed or its
 * Close button shows, collecting every message box text. WalkToGroupPage reuses the domain-page
 * helpers with alice and the Employees group. The tests check the copied files, the installation
 * record, the service's registry entry and running state, and the saved group and features, and
 * that a service that will not start or an account that cannot be finished is undone;
 * ServiceRecord.Remove in the finally blocks removes the service again.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using UserPasswordSelfServiceCommon;
using Xunit;

namespace InstallWindowsService.Tests
{
    /// <summary>
    /// The install from the group page, and its rollback.
    /// </summary>
    public class InstallTests
    {
        public static List<string> Install(Wizard wizard)
        {
            // Click returns the texts shown during the click itself, and WaitFor appends later
            // ones to the same list.
            List<string> texts = wizard.Click("btInstall");
            // Success disposes the form, while a failure leaves it open with Close shown; either
            // ends the wait, which gives up after 120 seconds.
            Ui.WaitFor(() => wizard.Form.IsDisposed || wizard.Page<Button>("btnClose").Visible, 120, texts);
            return texts;
        }

        private static Wizard WalkToGroupPage(string folder, InstallMode mode)
        {
            Wizard wizard = DomainPagesTests.WalkToAccountPage(folder, mode);
            DomainPagesTests.PickUser(wizard, "CN=alice," + DomainPagesTests.StaffDN, "Passw0rd!1");
            wizard.Next();
            ComboBox groups = Ui.Get<ComboBox>(wizard.Page<SelectGroup>("selectGroup1"), "cbGroups");
            // FindStringExact gives -1 when Employees is not listed.
            groups.SelectedIndex = groups.FindStringExact("Employees");
            return wizard;
        }

        [Theory]
        [InlineData(InstallMode.AdvanceSetup, true)]
        [InlineData(InstallMode.InstallByProgram, false)]
        public void InstallCopiesRegistersStartsAndHandsTheGroupOn(InstallMode mode, bool successMessage)
        {
            string folder = DomainPagesTests.NewFolder();
            // On Mono a backslash is an ordinary file name character, so it is turned into a slash
            // to name the nested product folder.
            string serviceFolder = Path.Combine(folder, Constants.WindowsServiceFiles).Replace('\\', '/');
            try
            {
                using (Wizard wizard = WalkToGroupPage(folder, mode))
                {
                    List<string> texts = Install(wizard);
                    // Both modes close the form on success, but only AdvanceSetup shows the
                    // success message.
                    Assert.True(wizard.Form.IsDisposed);
                    Assert.Equal(successMessage, texts.Contains(ErrorMessages.installedSuccessfully));
                    // Mono reads no binary objectGUID: the install goes on without ServerSettings.xml and says so.
                    Assert.Equal(!File.Exists(Path.Combine(serviceFolder, Constants.ServerSettingsXml)), texts.Contains(ErrorMessages.serverSettingsNotCreated));
                }
                Assert.True(File.Exists(Path.Combine(serviceFolder, Constants.ElreVanPasswordSelfServiceExe)));
                // The installation record lies beside the running program, holding the chosen
                // folder and an update flag that is false for a fresh install.
                XElement record = XElement.Load(Path.Combine(Constants.GetExecutingPath, Constants.installationPathXml));
                Assert.Equal(folder, (string)record.Attribute(Constants.path));
                Assert.False((bool)record.Attribute(Constants.isUpdation));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceRecord.ServiceKey))
                {
                    Assert.Equal(Path.Combine(serviceFolder, Constants.ElreVanPasswordSelfServiceExe), key.GetValue("ImagePath"));
                }
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController(Constants.ElreVanPasswordResetSuite).Status);
                XElement settings = XElement.Load(Path.Combine(serviceFolder, Constants.DataStoreSettingXml));
                Assert.Equal("Employees", (string)settings.Attribute("GroupName"));
                // Features 1 comes from the walk's feature code 1.
                Assert.Equal("1", (string)settings.Attribute("Features"));
            }
            finally
            {
                ServiceRecord.Remove();
            }
        }

        [Fact]
        public void AServiceThatDoesNotStartIsRemovedWithItsFiles()
        {
            string folder = DomainPagesTests.NewFolder();
            // The service cannot open its port, so it ends before it reports that it runs.
            TcpListener port = new TcpListener(IPAddress.Any, 8765);
            // The port stays held for the whole install and is freed only in the finally block.
            port.Start();
            try
            {
                using (Wizard wizard = WalkToGroupPage(folder, InstallMode.AdvanceSetup))
                {
                    // The failure message comes back and the wizard stays open with its Close
                    // button.
                    Assert.Contains(Constants.ServiceInstallationFailed, Install(wizard));
                    Assert.True(wizard.Page<Button>("btnClose").Visible);
                }
                Assert.False(SecurityOperation.IsServiceInstalled(Constants.ElreVanPasswordResetSuite));
                // The service files folder is removed along with the service registration.
                Assert.False(Directory.Exists(Path.Combine(folder, Constants.WindowsServiceFiles).Replace('\\', '/')));
            }
            finally
            {
                port.Stop();
                ServiceRecord.Remove();
            }
        }

        [Fact]
        public void ACreatedAccountIsDeletedWhenTheInstallFails()
        {
            using (Wizard wizard = DomainPagesTests.WalkToAccountPage(DomainPagesTests.NewFolder()))
            {
                CreateOrSelectUser page = wizard.Page<CreateOrSelectUser>("createOrSelectUser1");
                Ui.Get<RadioButton>(page, "rbCreateUser").Checked = true;
                Ui.Get<TextBox>(page, "tbCreateUser").Text = "svcroll";
                Ui.Get<TextBox>(page, "tbCreatePassword").Text = "Passw0rd!3";
                wizard.Next();
                ComboBox groups = Ui.Get<ComboBox>(wizard.Page<SelectGroup>("selectGroup1"), "cbGroups");
                // Any group serves here, since the install fails before the group is used.
                groups.SelectedIndex = 0;
                // Mono cannot set the new account's password (DirectoryEntry.Invoke), so the
                // install fails right after the account is created.
                Install(wizard);
                // Close showing means the install ended in failure, and the created svcroll
                // account is gone from the domain.
                Assert.True(wizard.Page<Button>("btnClose").Visible);
                Assert.False(DataManagement.IsUserExist("svcroll", "LDAP://example.com/DC=example,DC=com"));
            }
        }
    }
}
