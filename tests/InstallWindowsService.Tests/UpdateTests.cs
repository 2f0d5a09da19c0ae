/*
 * Tests the updater on a service installed and running from a random temp folder, plus the
 * file-copy and uninstall helpers. InstallRunningService copies the service files found beside the
 * test program into that folder, adds a template, marks the config with a comment, and registers
 * and starts the service as alice. Update opens the updater window, clicks Update and pumps
 * messages until OK shows and the progress bar is hidden, returning any message box texts. The
 * tests check that a good update replaces the config, keeps templates, adds Logs, removes the
 * backup and restarts the service, and that a failed backup or a failed step leaves the old files
 * and restarts the old service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Linq;
using ElreVan.Utilities;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;
using Xunit;

namespace InstallWindowsService.Tests
{
    /// <summary>
    /// The updater's run on an installed, running service, and its revert.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// The updater takes its new files from the service files folder beside the running
        /// program; one test moves that folder away to make a step fail.
        /// </summary>
        private static readonly string newFiles = Path.Combine(Constants.GetExecutingPath, Constants.WindowsServiceFiles);

        /// <summary>
        /// Installs and starts the service in a new folder, with a template and a changed config
        /// file; returns the service folder.
        /// </summary>
        private static string InstallRunningService()
        {
            // The parent of the service folder is the install folder that the update records.
            string serviceFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "UserPasswordSelfService", Constants.WindowsServiceFiles);
            Assert.True(FileUtil.CopyDirectory(newFiles, serviceFolder, true));
            Directory.CreateDirectory(Path.Combine(serviceFolder, "Templates"));
            File.WriteAllText(Path.Combine(serviceFolder, "Templates", "mail.txt"), "template");
            // The appended comment marks the old config, so a test can tell whether it was
            // replaced.
            File.AppendAllText(Path.Combine(serviceFolder, Constants.ElreVanPasswordSelfServiceExe + ".config"), "<!-- old -->");
            Assert.True(new ServiceInstaller().InstallService(Path.Combine(serviceFolder, Constants.ElreVanPasswordSelfServiceExe),
                Constants.ElreVanPasswordResetSuite, Constants.ElreVanPasswordResetSuite, @"example.com\alice", "Passw0rd!1", "test"));
            return serviceFolder;
        }

        private static List<string> Update()
        {
            List<string> texts;
            using (WinServiceUpdation updater = new WinServiceUpdation())
            {
                updater.Show();
                // The click runs inside Ui.Run so message boxes raised during it are closed and
                // their texts kept.
                texts = Ui.Run(() => Ui.Get<Button>(updater, "btUpdate").PerformClick());
                // Waits up to 120 seconds until OK shows and the progress bar is hidden, adding
                // later texts to the same list.
                Ui.WaitFor(() => Ui.Get<Button>(updater, "btOK").Visible && !Ui.Get<ProgressWindow>(updater, "progressWindow1").ProgressInstallSteps.Visible, 120, texts);
            }
            return texts;
        }

        private static string Config(string serviceFolder)
        {
            return File.ReadAllText(Path.Combine(serviceFolder, Constants.ElreVanPasswordSelfServiceExe + ".config"));
        }

        [Fact]
        public void UpdateReplacesTheFilesKeepsTheSettingsAndRestarts()
        {
            string serviceFolder = InstallRunningService();
            try
            {
                // A successful update shows no message box at all.
                Assert.Empty(Update());
                Assert.DoesNotContain("<!-- old -->", Config(serviceFolder));
                Assert.True(File.Exists(Path.Combine(serviceFolder, "Templates", "mail.txt")));
                Assert.True(Directory.Exists(Path.Combine(serviceFolder, "Logs")));
                // The backup folder lies beside the service folder in the install folder and is
                // gone once the update ends.
                Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(serviceFolder), Constants.backup)));
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController(Constants.ElreVanPasswordResetSuite).Status);
                XElement record = XElement.Load(Path.Combine(Constants.GetExecutingPath, Constants.installationPathXml));
                // The record now names the install folder, the service folder's parent, with the
                // update flag set.
                Assert.Equal(Path.GetDirectoryName(serviceFolder), (string)record.Attribute(Constants.path));
                Assert.True((bool)record.Attribute(Constants.isUpdation));
            }
            finally
            {
                ServiceRecord.Remove();
            }
        }

        [Fact]
        public void AFailedBackupKeepsTheInstalledFilesAndStartsTheOldService()
        {
            string serviceFolder = InstallRunningService();
            string template = Path.Combine(serviceFolder, "Templates", "mail.txt");
            try
            {
                // A template held open by another program cannot be backed up.
                using (new FileStream(template, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.Contains("Updation has been failed at the current step. Reverting back to older version.", Update());
                }
                // The template keeps its content and the config its marker, so nothing was
                // replaced.
                Assert.Equal("template", File.ReadAllText(template));
                Assert.Contains("<!-- old -->", Config(serviceFolder));
                Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(serviceFolder), Constants.backup)));
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController(Constants.ElreVanPasswordResetSuite).Status);
            }
            finally
            {
                ServiceRecord.Remove();
            }
        }

        [Fact]
        public void AFailedStepPutsTheBackupBackAndStartsTheOldService()
        {
            string serviceFolder = InstallRunningService();
            // Moving the new files away makes a step fail after the backup has been taken; finally
            // moves them back for the other tests.
            string hidden = newFiles + ".hidden";
            Directory.Move(newFiles, hidden);
            try
            {
                Assert.Contains("Updation has been failed at the current step. Reverting back to older version.", Update());
                Assert.Contains("<!-- old -->", Config(serviceFolder));
                // The template is present again after the backup is put back.
                Assert.True(File.Exists(Path.Combine(serviceFolder, "Templates", "mail.txt")));
                Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(serviceFolder), Constants.backup)));
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController(Constants.ElreVanPasswordResetSuite).Status);
            }
            finally
            {
                Directory.Move(hidden, newFiles);
                ServiceRecord.Remove();
            }
        }
    }

    public class FileAndServiceRulesTests
    {
        [Fact]
        public void CopyDirectoryCopiesSubfoldersAndOverwritesOnlyWhenAsked()
        {
            // A random root keeps the source and target apart from other runs.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string source = Path.Combine(root, "source");
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(Path.Combine(source, "Logs", "Old"));
            File.WriteAllText(Path.Combine(source, "Logs", "Old", "a.log"), "new");
            Directory.CreateDirectory(Path.Combine(target, "Logs", "Old"));
            File.WriteAllText(Path.Combine(target, "Logs", "Old", "a.log"), "old");

            // Without overwrite, the existing file makes the copy return false and keeps the old
            // content.
            Assert.False(FileUtil.CopyDirectory(source, target, false));
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "Logs", "Old", "a.log")));
            Assert.True(FileUtil.CopyDirectory(source, target, true));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "Logs", "Old", "a.log")));
            // A missing source gives false instead of an exception.
            Assert.False(FileUtil.CopyDirectory(Path.Combine(root, "missing"), target, true));

            // FileOperation's copy goes into the target's service files folder, subfolders once.
            string serviceFiles = Path.Combine(target, Constants.WindowsServiceFiles);
            // FileOperation's copy lands under the target's service files folder, where the nested
            // file is looked for below.
            Assert.True(FileOperation.CopyDirectory(source, target, true));
            Assert.Equal("new", File.ReadAllText(Path.Combine(serviceFiles, "Logs", "Old", "a.log")));
            // A second copy without overwrite fails because the files now exist.
            Assert.False(FileOperation.CopyDirectory(source, target, false));
            Directory.Delete(root, true);
        }

        [Fact]
        public void UnInstallServiceOfAnUnregisteredNameFails()
        {
            // Uninstalling a name with no registered service returns false.
            Assert.False(new ServiceInstaller().UnInstallService("NoSuchService"));
        }
    }
}
