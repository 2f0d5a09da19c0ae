/*
 * Covers the wizard's first two pages and the step to the scope page: the .NET 3.5 check that ends
 * an advanced setup, how the feature boxes map to a feature code, the refusal to move on with no
 * box ticked, the product folder the folder page appends, and moving forward and back between the
 * folder and scope pages.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using UserPasswordSelfServiceCommon;
using Xunit;

namespace InstallWindowsService.Tests
{
    public class FeaturesAndFolderTests
    {
        [Fact]
        public void AdvanceSetupWithoutDotNet35ShowsTheMessageAndCloses()
        {
            // Setting Install to 0 under this key makes .NET 3.5 look absent to the wizard.
            const string ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ndp))
                key.SetValue("Install", 0);
            Wizard wizard = null;
            try
            {
                // The wizard is built inside Ui.Run so the message box its constructor shows is
                // closed and its text caught.
                string shown = Ui.Run(() => wizard = new Wizard(InstallMode.AdvanceSetup, 1)).FirstOrDefault();
                Assert.Equal(Constants.dotNet3pt5NotFound, shown);
                // After the message the wizard's form is hidden instead of going on to the
                // features page.
                Assert.False(wizard.Form.Visible);
            }
            finally
            {
                wizard?.Dispose();
                // Install goes back to 1 so later wizards pass the check.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ndp))
                    key.SetValue("Install", 1);
            }
        }

        /// <summary>
        /// The codes are the bit values 1, 2 and 4; each ticks exactly one box and comes back
        /// unchanged from SelectedFeatures.
        /// </summary>
        [Theory]
        [InlineData(1, "cbSelfService")]
        [InlineData(2, "cbHelpDesk")]
        [InlineData(4, "cbSelfUpdate")]
        public void InitializeTicksTheBoxOfTheFeatureCode(int code, string box)
        {
            using (Wizard wizard = new Wizard(InstallMode.InstallByProgram, code))
            {
                SelectFunctionalMode page = wizard.Page<SelectFunctionalMode>("selectFunctionalMode1");
                Assert.True(Ui.Get<CheckBox>(page, box).Checked);
                Assert.Equal(code, page.SelectedFeatures);
            }
        }

        [Fact]
        public void SelectedFeaturesSumsTheTickedBoxes()
        {
            // Code 0 ticks no box, so the test sets the boxes itself.
            using (Wizard wizard = new Wizard(InstallMode.InstallByProgram, 0))
            {
                SelectFunctionalMode page = wizard.Page<SelectFunctionalMode>("selectFunctionalMode1");
                page.cbHepdeskChecked = true;
                page.cbSelfUpdateChecked = true;
                // The ticked helpdesk (2) and self-update (4) boxes add up to 6.
                Assert.Equal(6, page.SelectedFeatures);
            }
        }

        [Fact]
        public void NextWithNothingTickedShowsTheMessageAndStays()
        {
            using (Wizard wizard = new Wizard(InstallMode.InstallByProgram, 0))
            {
                // Next gives only the no-feature message, and the folder page stays hidden.
                Assert.Equal(new[] { ErrorMessages.noFunctionalModeSelected }, wizard.Next());
                Assert.True(wizard.Page<SelectFunctionalMode>("selectFunctionalMode1").Visible);
                Assert.False(wizard.Page<SelectPathWindowsCtrl>("selectPathWindowsCtrl1").Visible);
            }
        }

        [Fact]
        public void GetPathAppendsTheProductFolderOnce()
        {
            using (Wizard wizard = new Wizard(InstallMode.InstallByProgram, 1))
            {
                SelectPathWindowsCtrl page = wizard.Page<SelectPathWindowsCtrl>("selectPathWindowsCtrl1");
                TextBox path = Ui.Get<TextBox>(page, "tbPath");
                path.Text = "/opt";
                // The product folder is combined onto the typed folder.
                Assert.Equal(System.IO.Path.Combine("/opt", @"ElreVan\UserPasswordSelfService"), page.GetPath());
                // Feeding the result back in does not add the product folder a second time.
                path.Text = page.GetPath();
                Assert.Equal(path.Text, page.GetPath());
            }
        }

        [Fact]
        public void NextMovesToTheScopePageAndBackReturns()
        {
            using (Wizard wizard = new Wizard(InstallMode.InstallByProgram, 1))
            {
                Assert.Empty(wizard.Next());
                Assert.True(wizard.Page<SelectPathWindowsCtrl>("selectPathWindowsCtrl1").Visible);
                Assert.Empty(wizard.Next());
                Assert.True(wizard.Page<SelectScopeWindowsCtrl>("selectScopeWindowsCtrl1").Visible);
                wizard.Click("btBack");
                Assert.True(wizard.Page<SelectPathWindowsCtrl>("selectPathWindowsCtrl1").Visible);
                // After Back the step title goes back to the folder page's text.
                Assert.Equal(ErrorMessages.selectPermissionPath, wizard.Page<Label>("lblTitleStep").Text);
            }
        }
    }
}
