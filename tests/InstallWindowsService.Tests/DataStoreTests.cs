/*
 * Checks the data store page: a blank XML path is refused with the no-path message while the
 * Active Directory choice passes, and settings saved in the install folder's service files
 * subfolder are read back once the page is given that folder.
 */
using System.IO;
using System.Windows.Forms;
using UserPasswordSelfServiceCommon;
using Xunit;

namespace InstallWindowsService.Tests
{
    public class DataStoreTests
    {
        [Fact]
        public void AnXmlStoreWithoutPathIsRefused()
        {
            using (SelectDataStore page = new SelectDataStore())
            {
                // A path of a single space is still refused, so the check looks past whitespace.
                Ui.Get<TextBox>(page, "tbXmlPath").Text = " ";
                string message;
                Assert.False(page.ValidateDataStore(out message));
                Assert.Equal(ErrorMessages.noDataStorePath, message);
                // With Active Directory chosen, the same blank path no longer blocks validation.
                Ui.Get<RadioButton>(page, "rbActiveDirectory").Checked = true;
                Assert.True(page.ValidateDataStore(out message));
            }
        }

        [Fact]
        public void SavedSettingsLoadBackAndAnEarlierInstallIsPickedUp()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string serviceFolder = Path.Combine(folder, Constants.WindowsServiceFiles);
            Directory.CreateDirectory(serviceFolder);
            DataStoreSettings saved = new DataStoreSettings { storageMode = StorageMode.ActiveDirectory, xmlFilePath = "/x/store.xml", groupName = "Helpdesk", groupGuid = "g-1" };
            saved.SaveXml(Path.Combine(serviceFolder, Constants.DataStoreSettingXml));

            using (SelectDataStore page = new SelectDataStore())
            {
                // Setting the install folder is what lets the page find the settings file under
                // its service files subfolder.
                page.SetPath = folder;
                DataStoreSettings loaded = page.GetDataStoreSettngs();
                Assert.Equal(StorageMode.ActiveDirectory, loaded.storageMode);
                Assert.Equal("Helpdesk", loaded.groupName);
                Assert.Equal("g-1", loaded.groupGuid);
            }
            // The XML path is checked by loading the saved file directly instead of going through
            // the page.
            DataStoreSettings read = DataStoreSettings.Load(Path.Combine(serviceFolder, Constants.DataStoreSettingXml));
            Assert.Equal("/x/store.xml", read.xmlFilePath);
            Directory.Delete(folder, true);
        }
    }
}
