/*
 * Tests the service updater form's first screen against the service's registry record, which each
 * test writes and then deletes in a finally block so later tests start without it. ServiceRecord
 * writes or deletes the ImagePath value under the service's key. The tests open the form, pump
 * pending messages, then check the message label and the Update button. One test also reads back
 * the install-path XML the form writes when the versions match.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using UserPasswordSelfServiceCommon;
using Xunit;

namespace InstallWindowsService.Tests
{
    public static class ServiceRecord
    {
        /// <summary>
        /// Path under HKEY_LOCAL_MACHINE; writing it needs rights to that hive.
        /// </summary>
        public static readonly string ServiceKey = @"SYSTEM\CurrentControlSet\services\" + Constants.ElreVanPasswordResetSuite;

        /// <summary>
        /// Registers the service with its ImagePath in a copy of the given folder (as an install
        /// leaves it); returns that install folder.
        /// </summary>
        public static string Register(string imagePath)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                key.SetValue("ImagePath", imagePath);
            }
            // The folder is two levels above the executable: for C:\app\bin\setup.exe the result
            // is C:\app.
            return Path.GetDirectoryName(Path.GetDirectoryName(imagePath));
        }

        public static void Unregister()
        {
            // Passing false makes deleting an absent key a no-op, so the finally blocks can call
            // this even when Register failed.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
        }

        /// <summary>
        /// Stops the service if it runs and removes its record.
        /// </summary>
        public static void Remove()
        {
            ServiceController service = new ServiceController(Constants.ElreVanPasswordResetSuite);
            service.Stop();
            // Waits at most 20 seconds; WaitForStatus throws a timeout exception if the service
            // has not stopped by then.
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, System.TimeSpan.FromSeconds(20));
            new ServiceInstaller().UnInstallService(Constants.ElreVanPasswordResetSuite);
            ForgetCachedKeys();
        }

        /// <summary>
        /// Mono keeps the registry keys it has read in memory; after the advapi32 stand-in, a
        /// second writer, has changed them, this process must read them afresh.
        /// </summary>
        public static void ForgetCachedKeys()
        {
            System.Type handler = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
            foreach (string field in new[] { "key_to_handler", "dir_to_handler" })
            {
                ((System.Collections.Hashtable)handler.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
        }
    }

    public class UpdaterStartTests
    {
        /// <summary>
        /// DoEvents lets the Load handling run before the labels are read.
        /// </summary>
        private static WinServiceUpdation Open()
        {
            WinServiceUpdation updater = new WinServiceUpdation();
            updater.Show();
            Application.DoEvents();
            return updater;
        }

        [Fact]
        public void TheSameVersionIsAlreadyUpdatedAndClosesTheWebInstall()
        {
            // Registering this assembly as the service executable makes the installed and offered
            // versions the same.
            string setup = Assembly.GetAssembly(typeof(WinServiceUpdation)).Location;
            string installFolder = ServiceRecord.Register(setup);
            try
            {
                using (WinServiceUpdation updater = Open())
                {
                    Assert.Equal("WindowsServices already updated", Ui.Get<Label>(updater, "lbMessage").Text);
                    Assert.False(Ui.Get<Button>(updater, "btUpdate").Visible);
                }
                XElement record = XElement.Load(Path.Combine(Constants.GetExecutingPath, Constants.installationPathXml));
                Assert.Equal(installFolder, (string)record.Attribute(Constants.path));
                // The record holds the folder derived from ImagePath, not the setup's own folder.
                Assert.True((bool)record.Attribute(Constants.closeWebInstall));
            }
            finally
            {
                ServiceRecord.Unregister();
            }
        }

        /// <summary>
        /// Covers a bare path and a quoted path followed by arguments, so both ImagePath forms must
        /// resolve to the same executable.
        /// </summary>
        [Theory]
        [InlineData("{0}")]
        [InlineData("\"{0}\" -service")]
        public void AnOlderServiceIsOfferedTheUpdate(string imagePath)
        {
            ServiceRecord.Register(string.Format(imagePath, Path.Combine(Constants.GetExecutingPath, Constants.WindowsServiceFiles, Constants.ElreVanPasswordSelfServiceExe)));
            try
            {
                using (WinServiceUpdation updater = Open())
                {
                    Assert.StartsWith("Click the 'Update' button", Ui.Get<Label>(updater, "lbMessage").Text);
                    Assert.True(Ui.Get<Button>(updater, "btUpdate").Visible);
                }
            }
            finally
            {
                ServiceRecord.Unregister();
            }
        }

        /// <summary>
        /// Depends on no service key existing when the test runs.
        /// </summary>
        [Fact]
        public void WithoutTheServiceRecordThereIsNothingToUpdate()
        {
            using (WinServiceUpdation updater = Open())
            {
                Assert.Equal("WindowsServices not installed", Ui.Get<Label>(updater, "lbMessage").Text);
                Assert.False(Ui.Get<Button>(updater, "btUpdate").Visible);
            }
        }
    }
}
