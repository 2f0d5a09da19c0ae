/*
 * A multi-step installer wizard that collects settings on stacked panels and then installs a
 * Windows service from a background worker. The functional mode, path, scope, data store, service
 * account and group panels share one container, and Next and Back work out the current step from
 * whichever panel is visible. On Install, the worker first copies the panel values into fields on
 * the UI thread through a synchronous Invoke. It then creates the service account or sets its
 * permissions, and copies the service files. Next it writes settings XML, installs and starts the
 * service, registers the group over remoting and adds Start menu shortcuts. If a step fails,
 * RevertBackInstallation undoes the earlier steps in reverse order and queues OnInstallFailed on
 * the UI thread.
 */
using ElreVan.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;
using UserPasswordSelfServiceInterface;

namespace InstallWindowsService
{
    /// <summary>
    /// Wizard control meant to sit inside a parent form: it closes that form and toggles its
    /// ControlBox. The constructor hides every step panel, so Initialize must run to show the first
    /// panel; until then no branch of btNext_Click matches and Next does nothing.
    /// </summary>
    public class WindowsServiceInstallControll : UserControl
    {
        #region Members

        /// <summary>
        /// Message text read once from ErrorMessages when the type is first used; these are the
        /// strings for a missing functional mode and for the reverting stages.
        /// </summary>
        private static readonly string selectFunctionalMode = ErrorMessages.noFunctionalModeSelected;
        private static readonly string revertingBack = ErrorMessages.revertingBack;
        private static readonly string changesReverted = ErrorMessages.changesReverted;

        /// <summary>
        /// Progress captions passed to the progress window while RevertBackInstallation undoes each
        /// stage.
        /// </summary>
        private static readonly string deletingUser = ErrorMessages.deletingUser;
        private static readonly string deletingCopiedFiles = ErrorMessages.deletingCopiedFiles;
        private static readonly string removingService = ErrorMessages.removingService;

        /// <summary>
        /// Service account credentials, set by Next on the account step and read by the worker,
        /// which installs the service as Domain\UserName with Password.
        /// </summary>
        private string userName = string.Empty;
        private string password = string.Empty;
        private string installationPath = string.Empty;
        /// <summary>
        /// These install parameters are filled by GetAllUCData inside the worker's first UI-thread
        /// Invoke, so the worker thread reads these fields rather than the controls.
        /// </summary>
        private string rootAdspath = string.Empty;
        private string scopeLdapPath = string.Empty;
        private string scope = string.Empty;
        private string selectedGroup = string.Empty;
        private string selectedGroupGuid = string.Empty;
        private string domain = string.Empty;

        /// <summary>
        /// The host can set these, but Next on the account step overwrites all three from the
        /// chosen or new account.
        /// </summary>
        public string UserName { get => userName; set => userName = value; }
        public string Password { get => password; set => password = value; }
        public string Domain { get => domain; set => domain = value; }

        #region Delegates

        /// <summary>
        /// Parameterless callback used with BeginInvoke to report the final outcome on the UI
        /// thread.
        /// </summary>
        private delegate void InstallDelegate();
        /// <summary>
        /// Installation steps to revert back on failure
        /// </summary>
        private enum InstallationSteps
        {
            /// <summary>
            /// Reverting a later step also reverts the earlier ones through recursion:
            /// InstallService falls through to CopyingFiles, which falls through to CreatingUser.
            /// </summary>
            CreatingUser,
            CopyingFiles,
            InstallService,
        };

        /// <summary>
        /// Matches progressWindow1.SetProgress; forward is false only for the calls made while
        /// reverting.
        /// </summary>
        private delegate void ProgressDelegate(string progress, int step, bool forward);

        #endregion Delegates

        /// <summary>
        /// Storage settings captured at install time; they choose the rights given to a created
        /// user and to the copied folder, and are saved as XML next to the service.
        /// </summary>
        private DataStoreSettings dataStoreSettings;

        private bool isValidGroup;

        /// <summary>
        /// True when the user chose to create a new account. It decides whether the worker creates
        /// an account and whether a revert deletes one, so an existing account that was selected is
        /// never deleted.
        /// </summary>
        private bool isServiceLoginUserCreation;

        /// <summary>
        /// Both callbacks are bound in the Load handler, so they exist once the control has loaded.
        /// </summary>
        private InstallDelegate installDelegate;

        private InstallDelegate installFailed;

        /// <summary>
        /// InstallByProgram makes completion close the form with no message box.
        /// </summary>
        private InstallMode currentInstallMode;

        /// <summary>
        /// Assigned on the UI thread at the start of DoWork, before the first progress update that
        /// uses it.
        /// </summary>
        private ProgressDelegate progressDelegate;

        /// <summary>
        /// Shared progress position: forward steps increment it and revert steps decrement it. It
        /// starts at zero and is not reset between runs.
        /// </summary>
        private int stepIndex;

        private IContainer components;
        private Panel panel1;
        private Button btInstall;
        private Button btBack;
        private Button btNext;
        private SelectPathWindowsCtrl selectPathWindowsCtrl1;
        private SelectScopeWindowsCtrl selectScopeWindowsCtrl1;
        private CreateOrSelectUser createOrSelectUser1;
        private SelectGroup selectGroup1;
        private FlowLayoutPanel flowLayoutPanel1;
        private SelectDataStore selectDataStore1;
        private SelectFunctionalMode selectFunctionalMode1;
        private ProgressWindow progressWindow1;
        private Button btnClose;
        private BackgroundWorker bgwInstall;
        private Label lblTitleStep;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowsServiceInstallControll()
        {
            // ResetAllControls hides every panel, including the first one, so nothing is shown
            // until Initialize.
            Tracer.LogEntrace();
            InitializeComponent();
            ResetAllControls();
            // Back starts disabled because the first step has no previous panel.
            ResetButtons();

            Tracer.LogExit();
        }

        #endregion Constructor

        #region Private Function

        /// <summary>
        /// Installation completed, close the form happily
        /// </summary>
        private void OnInstallComplete()
        {
            // Runs on the UI thread through BeginInvoke after the worker reports the last step.
            // The sleep therefore holds the UI for half a second before the final state is shown.
            Tracer.LogEntrace();

            Thread.Sleep(500);
            progressWindow1.lbCurrentProgressText = ErrorMessages.installedSuccessfully;
            lblTitleStep.Text = ErrorMessages.installedSuccessfully;
            progressWindow1.ProgressInstallSteps.Hide();

            Tracer.Log("In install complete - currentInstallMode : ", currentInstallMode);

            // A programmatic install closes the form silently; any other mode first shows a
            // success message box and then closes.
            if (InstallMode.InstallByProgram == currentInstallMode)
            {
                this.ParentForm.Close();
            }
            else
            {
                MessageBox.Show(ErrorMessages.installedSuccessfully, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.ParentForm.Close();
                btBack.Visible = false;
                btInstall.Visible = false;
                btNext.Visible = false;
                btnClose.Visible = true;
                ParentForm.ControlBox = true;
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// On install failed.
        /// </summary>
        private void OnInstallFailed()
        {
            // Queued once by every RevertBackInstallation call, so a nested revert can run it
            // several times. It only sets text and visibility, so repeats leave the same state.
            Tracer.LogEntrace();

            progressWindow1.lbCurrentProgressText = changesReverted;
            lblTitleStep.Text = ErrorMessages.bindFailed(string.Empty);
            btBack.Visible = false;
            btInstall.Visible = false;
            btNext.Visible = false;
            // The worker disabled the form's ControlBox, and this handler does not enable it
            // again, so Close is the way out after a failure.
            btnClose.Visible = true;

            Tracer.LogExit();
        }

        /// <summary>
        /// Reset the buttons
        /// </summary>
        private void ResetButtons()
        {
            // Initial state: Next is available, Back is off on the first page, and Install stays
            // off until the group step.
            Tracer.LogEntrace();

            btBack.Enabled = false;
            btNext.Enabled = true;
            btInstall.Enabled = false;
            Tracer.LogExit();
        }

        /// <summary>
        /// Get all information from UserControls
        /// </summary>
        private void GetAllUCData()
        {

            // Called on the UI thread inside DoWork's Invoke, so the controls are read on their
            // own thread. The results are held in fields for the later worker-thread steps.
            Tracer.LogEntrace();

            installationPath = selectPathWindowsCtrl1.GetPath();

            dataStoreSettings = selectDataStore1.GetDataStoreSettngs();

            isValidGroup = selectGroup1.ValidateGroup();

            rootAdspath = createOrSelectUser1.GetCreateRootADsPath();

            scopeLdapPath = selectScopeWindowsCtrl1.GetScopeLDAPPath();

            scope = selectScopeWindowsCtrl1.GetScope();

            selectedGroup = selectGroup1.GetGroupName();

            selectedGroupGuid = selectGroup1.GetGroupGUID();

            // Only CreateUser sets the flag; SelectUser and any other value count as using an
            // existing account.
            if (ServiceLoginUser.CreateUser == createOrSelectUser1.Serviceloginuser)
            {
                isServiceLoginUserCreation = true;
            }
            else
            {
                isServiceLoginUserCreation = false;
            }

            Tracer.LogExit();
        }

        #endregion Private Function

        #region Public Function

        /// <summary>
        /// Shows the first panel and preselects one feature. featuresCode is compared with single
        /// FunctionalMode values, so a code equal to none of them preselects nothing.
        /// </summary>
        public void Initialize(
            int featuresCode,
            InstallMode installMode)
        {
            Tracer.LogEntrace(featuresCode, installMode);

            currentInstallMode = installMode;
            lblTitleStep.Text = ErrorMessages.selectElreVanTools;

            selectFunctionalMode1.Visible = true;
            // 1 - Self-Service, 2 - Helpdesk, 4 - Self-Update
            selectFunctionalMode1.cbSelfserviceChecked = false;
            selectFunctionalMode1.cbSelfUpdateChecked = false;

            switch (featuresCode)
            {
                case ((int)FunctionalMode.SelfService):
                    selectFunctionalMode1.cbSelfserviceChecked = true;
                    break;
                case ((int)FunctionalMode.Helpdesk):
                    selectFunctionalMode1.cbHepdeskChecked = true;
                    break;
                case ((int)FunctionalMode.UpdateOwnProfile):
                    selectFunctionalMode1.cbSelfUpdateChecked = true;
                    break;
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// Reset all controls visible as fales
        /// </summary>
        public void ResetAllControls()
        {
            // Hides every step panel, including the progress panel. Each caller then shows exactly
            // one, and Next and Back depend on that to find the current step.
            Tracer.LogEntrace();

            selectPathWindowsCtrl1.Visible = false;
            selectScopeWindowsCtrl1.Visible = false;
            createOrSelectUser1.Visible = false;
            selectGroup1.Visible = false;
            selectDataStore1.Visible = false;
            selectFunctionalMode1.Visible = false;
            progressWindow1.Visible = false;

            Tracer.LogExit();
        }

        #endregion Public Function

        #region Events

        /// <summary>
        /// Next Button click
        /// </summary>
        /// <param name="sender">Sender of the object</param>
        /// <param name="e">Event argument</param>
        private void btNext_Click(object sender, EventArgs e)
        {
            // The first visible panel in this chain is the current step. Each branch validates it
            // and returns early, leaving that panel on screen, when validation fails.
            Tracer.LogEntrace();

            if (selectFunctionalMode1.Visible)
            {
                // At least one of the three feature boxes must be checked to leave the first step.
                if (selectFunctionalMode1.cbHepdeskChecked ||
                   selectFunctionalMode1.cbSelfserviceChecked ||
                   selectFunctionalMode1.cbSelfUpdateChecked)
                {
                    ResetAllControls();
                    lblTitleStep.Text = ErrorMessages.selectPermissionPath;
                    selectPathWindowsCtrl1.Visible = true;
                    // Back is enabled only from the second step on.
                    btBack.Enabled = true;
                }
                else
                {
                    MessageBox.Show(selectFunctionalMode, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Tracer.LogExit("Neither HelpDesk Nor SelfService option is selected");
                    return;
                }
            }
            else if (selectPathWindowsCtrl1.Visible)
            {
                // An empty or null path keeps the wizard on the path step.
                if (string.IsNullOrEmpty(selectPathWindowsCtrl1.GetPath()))
                {
                    MessageBox.Show(ErrorMessages.noPathSelected, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Tracer.LogExit("No Path Selected");
                    return;
                }

                ResetAllControls();
                lblTitleStep.Text = ErrorMessages.selectScope;
                selectScopeWindowsCtrl1.Visible = true;
            }
            else if (selectScopeWindowsCtrl1.Visible)
            {
                if (!selectScopeWindowsCtrl1.validateScope())
                {
                    MessageBox.Show(ErrorMessages.noScopeSelected, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Tracer.LogExit("No Scope Selected");
                    return;
                }

                ResetAllControls();
                lblTitleStep.Text = ErrorMessages.selectDataStore;
                selectDataStore1.Visible = true;
                // The data store panel receives the chosen scope, its LDAP path and the install
                // path. Back from the account step sends the same three values.
                selectDataStore1.SetScope = selectScopeWindowsCtrl1.GetScope();
                selectDataStore1.SetScopeGuid = selectScopeWindowsCtrl1.GetScopeLDAPPath();
                selectDataStore1.SetPath = selectPathWindowsCtrl1.GetPath();

            }
            else if (selectDataStore1.Visible)
            {
                string errorMessage = string.Empty;
                // Filled by IsUserHaveRequiredPermissionToInstall through ref; nothing below reads
                // it.
                List<string> users = new List<string>();

                if (!selectDataStore1.ValidateDataStore(out errorMessage))
                {
                    MessageBox.Show(errorMessage, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                ResetAllControls();
                lblTitleStep.Text = ErrorMessages.selectSLAccount;
                createOrSelectUser1.ScopeforInfo = selectScopeWindowsCtrl1.GetScope();
                createOrSelectUser1.ScopeToSetRights = selectScopeWindowsCtrl1.GetScopeLDAPPath();
                createOrSelectUser1.Visible = true;
                DataStoreSettings resultDataStoreSettings = selectDataStore1.GetDataStoreSettngs();

                // The rights caption on the account step depends on storage mode: file system
                // rights for an XML file store and AD rights otherwise.
                if (StorageMode.XMLFile == resultDataStoreSettings.storageMode)
                {
                    createOrSelectUser1.labelText = ErrorMessages.fileSystemRights;
                }
                else
                {
                    createOrSelectUser1.labelText = ErrorMessages.adRights;
                }

                // When an account was chosen earlier and lacks the rights needed on the scope, its
                // name and password are cleared so a new account must be picked. With no account
                // chosen, the permission check does not run.
                if (!string.IsNullOrEmpty(createOrSelectUser1.SelectedUserName) && !(SecurityOperation.IsUserHaveRequiredPermissionToInstall(selectScopeWindowsCtrl1.GetScopeLDAPPath(), createOrSelectUser1.GetSelectedUsersADsPath(), ref users)))
                {
                    createOrSelectUser1.SelectedUserName = string.Empty;
                    createOrSelectUser1.selectedUserPassword = string.Empty;
                }
            }
            else if (createOrSelectUser1.Visible)
            {
                string errorMessage = string.Empty;

                // The account panel validates its own input and supplies the message to show.
                if (!createOrSelectUser1.ValidateCreateSelectUser(out errorMessage))
                {
                    MessageBox.Show(errorMessage, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // An existing account is accepted only after its name, domain and password
                // authenticate against the domain; otherwise the stored credentials are left
                // unchanged.
                if (createOrSelectUser1.Serviceloginuser == ServiceLoginUser.SelectUser)
                {
                    string serviceUserName = createOrSelectUser1.SelectedUserName;
                    string serviceUserPassword = createOrSelectUser1.GetSelectedUsersPassword();
                    string serviceDomaname = createOrSelectUser1.DomainName;

                    if (DomainUtility.IsADAuthenticatedUser(serviceUserName, serviceDomaname, serviceUserPassword))
                    {
                        userName = serviceUserName;
                        password = serviceUserPassword;
                        domain = serviceDomaname;
                    }
                    else
                    {
                        MessageBox.Show(ErrorMessages.authenticationFails, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Tracer.LogExit(ErrorMessages.authenticationFails);
                        return;
                    }
                }

                else if (createOrSelectUser1.Serviceloginuser == ServiceLoginUser.CreateUser)
                {
                    // For a new account the credential fields are set before the duplicate check,
                    // so they keep these values even when the check stops the wizard.
                    userName = createOrSelectUser1.GetCreateUserName();
                    password = createOrSelectUser1.GetCreateUserPassword();
                    domain = createOrSelectUser1.DomainName;

                    // A name that already exists under the creation root ADs path blocks the step.
                    if (DataManagement.IsUserExist(this.userName, createOrSelectUser1.GetCreateRootADsPath()))
                    {
                        MessageBox.Show(ErrorMessages.AlreadyExistedUser(userName), Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Tracer.LogExit(ErrorMessages.userNameNotUnique);
                        return;
                    }
                }

                // The group step is the last one: Install is enabled there and Next is disabled.
                ResetAllControls();
                selectGroup1.Visible = true;
                lblTitleStep.Text = ErrorMessages.selectGroup;
                DataStoreSettings dataStoreSettings = selectDataStore1.GetDataStoreSettngs();
                selectGroup1.SetAlreadyManagedGroup(dataStoreSettings);
                btInstall.Enabled = true;
                btNext.Enabled = false;
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// Back button Clicked
        /// </summary>
        /// <param name="sender">Sender of the object</param>
        /// <param name="e">Event argument</param>
        private void btBack_Click(object sender, EventArgs e)
        {
            // Mirrors btNext_Click in reverse, using the same visible-panel test and skipping any
            // validation.
            Tracer.LogEntrace();

            if (selectGroup1.Visible)
            {
                ResetAllControls();
                createOrSelectUser1.Visible = true;
                lblTitleStep.Text = ErrorMessages.serviceUserLoginName;
                // Leaving the group step takes the Install button back out of play.
                btInstall.Enabled = false;
                btNext.Enabled = true;
            }
            else if (createOrSelectUser1.Visible)
            {
                ResetAllControls();
                lblTitleStep.Text = ErrorMessages.selectDataStore;
                // Resends the scope and path values because the data store panel is shown again.
                selectDataStore1.Visible = true;
                selectDataStore1.SetScope = selectScopeWindowsCtrl1.GetScope();
                selectDataStore1.SetScopeGuid = selectScopeWindowsCtrl1.GetScopeLDAPPath();
                selectDataStore1.SetPath = selectPathWindowsCtrl1.GetPath();
            }
            else if (selectDataStore1.Visible)
            {
                ResetAllControls();
                selectScopeWindowsCtrl1.Visible = true;
                lblTitleStep.Text = ErrorMessages.selectScope;
                btInstall.Enabled = false;
                btNext.Enabled = true;
            }
            else if (selectScopeWindowsCtrl1.Visible)
            {
                ResetAllControls();
                lblTitleStep.Text = ErrorMessages.selectPermissionPath;
                selectPathWindowsCtrl1.Visible = true;
            }
            else if (selectPathWindowsCtrl1.Visible)
            {
                ResetAllControls();
                lblTitleStep.Text = ErrorMessages.selectElreVanTools;
                selectFunctionalMode1.Visible = true;
                // Back on the first step, the buttons return to their constructor state.
                ResetButtons();
            }
            else if (progressWindow1.Visible)
            {
                ResetAllControls();
                selectDataStore1.Visible = true;
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// Install button Clicked, start a new thread
        /// </summary>
        /// <param name="sender">Sender of the object</param>
        /// <param name="e">Event argument</param>
        private void btInstall_Click(object sender, EventArgs e)
        {
            // Starts DoWork on a worker thread. Only DoWork is wired on bgwInstall, so every UI
            // update from the install goes through Invoke or BeginInvoke rather than the worker's
            // progress events.
            Tracer.LogEntrace();

            bgwInstall.WorkerReportsProgress = true;
            bgwInstall.WorkerSupportsCancellation = true;
            lblTitleStep.Text = ErrorMessages.installElreVan;
            bgwInstall.RunWorkerAsync();
            Tracer.LogExit();
        }

        /// <summary>
        /// Remove the copyied file on failure
        /// </summary>
        private void RemoveCopiedFiles()
        {
            // Recursively deletes the WindowsServiceFiles folder under the install path. A failure
            // is only logged, so the revert carries on.
            Tracer.LogEntrace();

            string filepath = Path.Combine(installationPath, Constants.WindowsServiceFiles);

            try
            {
                Directory.Delete(filepath, true);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }

            // Runs on the worker thread, so the one-second pause delays only the revert sequence
            // and not the UI.
            Thread.Sleep(1000);
            Tracer.LogExit();
        }

        /// <summary>
        /// Reveret back steps on failure
        /// </summary>
        /// <param name="installationStep">On which step, installation fails</param>
        private void RevertBackInstallation(InstallationSteps installationStep)
        {
            // Runs on the worker thread and uses Invoke for progress updates. Each case shows its
            // stages, undoes its own work and then reverts the earlier step.
            Tracer.LogEntrace(installationStep);
            string errorMessage = string.Empty;

            switch (installationStep)
            {
                case (InstallationSteps.CreatingUser):
                    // Each revert stage shows its caption at the current index and then decrements
                    // stepIndex.
                    this.Invoke(progressDelegate, deletingUser, stepIndex, false);
                    stepIndex--;
                    Thread.Sleep(600);

                    // Only an account created by this install is deleted; an existing account is
                    // left in place.
                    if (isServiceLoginUserCreation)
                    {
                        SecurityOperation.DeleteCreatedUser(userName, rootAdspath, ref errorMessage);
                    }

                    this.Invoke(progressDelegate, deletingUser, stepIndex, false);
                    stepIndex--;
                    Thread.Sleep(600);

                    // Hides the progress bar on the UI thread once the earliest step is undone.
                    this.Invoke(new EventHandler((o, e) => { progressWindow1.ProgressInstallSteps.Hide(); }));

                    break;
                case (InstallationSteps.CopyingFiles):
                    this.Invoke(progressDelegate, deletingCopiedFiles, stepIndex, false);
                    Thread.Sleep(600);
                    stepIndex--;
                    this.Invoke(progressDelegate, deletingCopiedFiles, stepIndex, false);
                    stepIndex--;
                    RemoveCopiedFiles();
                    this.Invoke(progressDelegate, deletingCopiedFiles, stepIndex, false);
                    //User
                    RevertBackInstallation(InstallationSteps.CreatingUser);
                    break;
                case (InstallationSteps.InstallService):
                    // Passing 0 as the step leaves stepIndex itself unchanged for this stage.
                    this.Invoke(progressDelegate, removingService, 0, false);

                    try
                    {
                        // An InvalidOperationException from the uninstall is ignored, and any
                        // other exception is shown in a message box; either way the revert
                        // continues to the copied files.
                        new ServiceInstaller().UnInstallService(Constants.ElreVanPasswordResetSuite);
                    }
                    catch (System.InvalidOperationException)
                    {
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, ex.GetType().Name);
                    }

                    RevertBackInstallation(InstallationSteps.CopyingFiles);
                    break;
            }

            // Queued without waiting, so the worker does not block on the UI thread; every level
            // of the recursion queues it once.
            this.BeginInvoke(installFailed);
            Tracer.LogExit();
        }

        /// <summary>
        /// Create Shortcuts
        /// </summary>
        private void CreateShortCut()
        {
            // Runs on the worker thread and adds two shortcuts under a subfolder of the current
            // user's Start menu Programs folder.
            Tracer.LogEntrace();

            var foldPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            var instPath = installationPath;

            if (Directory.Exists(foldPath))
            {
                var specPath = Path.Combine(foldPath, ErrorMessages.elrevanPath);

                // The subfolder is created on first use; if Programs itself is missing, no
                // shortcuts are made and the gap is only logged.
                if (!Directory.Exists(specPath))
                    Directory.CreateDirectory(specPath);

                var wsh = new IWshRuntimeLibrary.WshShell();

                // The first shortcut runs the uninstaller from the copied files with an argument,
                // and the second runs the edit tool; both take their icons from the copied folder.
                var unInstallWindowsSvcShortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(Path.Combine(specPath, (ErrorMessages.appNameElrevanPwd) + ".lnk"));
                unInstallWindowsSvcShortcut.TargetPath = Path.Combine(instPath, Path.Combine(Constants.WindowsServiceFiles, Constants.UnInstallWindowsServiceexe));
                unInstallWindowsSvcShortcut.Arguments = ErrorMessages.uninstallWindowsSvcTitle;
                unInstallWindowsSvcShortcut.IconLocation = Path.Combine(instPath, Path.Combine(Constants.WindowsServiceFiles, (ErrorMessages.icoUninstallWindowsSvc)));
                unInstallWindowsSvcShortcut.Save();

                var editWindowsSvcShortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(Path.Combine(specPath, ("Edit_" + ErrorMessages.appNameElrevanPwd) + ".lnk"));
                editWindowsSvcShortcut.TargetPath = Path.Combine(instPath, Path.Combine(Constants.WindowsServiceFiles, Constants.EditWindowsServiceexe));
                editWindowsSvcShortcut.IconLocation = Path.Combine(instPath, Path.Combine(Constants.WindowsServiceFiles, (ErrorMessages.icoEditWindowsSvc)));
                editWindowsSvcShortcut.Save();
            }
            else
                Tracer.Log(ErrorMessages.noProgramDirectory);

            Tracer.LogExit();
        }

        #endregion Events

        /// <summary>
        /// The only exit once an install has finished or failed and the other buttons are hidden.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.ParentForm.Close();
        }

        private void WindowsServiceInstallControll_Load(object sender, EventArgs e)
        {
            Tracer.LogEntrace();

            // Completion and failure callbacks are bound here; the worker queues them with
            // BeginInvoke.
            installDelegate = new InstallDelegate(this.OnInstallComplete);
            installFailed = new InstallDelegate(this.OnInstallFailed);

            Tracer.LogExit();
        }

        #region Background Worker Events

        /// <summary>
        /// INstall backaground worker started
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private void bgwInstall_DoWork(object sender, DoWorkEventArgs e)
        {
            // Worker-thread install sequence. When the service account was created, the steps run
            // in this order: snapshot, folder, user, copy, data store, service, start,
            // registration, shortcuts. Every failing step hands over to RevertBackInstallation and
            // returns.
            Tracer.LogEntrace();
            /// Get data from user controls, 
            /// Copy files
            /// Set permissions
            /// Set Registry Key
            /// Install Service

            bool noGroupSelected = false;

            // Invoke blocks until the lambda finishes on the UI thread, so the snapshot fields and
            // progressDelegate are set before any worker-thread step reads them.
            this.Invoke(new EventHandler((cm, ev) =>
            {
                // The title bar close box is disabled during the install to keep the form from
                // being closed.
                ParentForm.ControlBox = false;

                progressDelegate = new ProgressDelegate(this.progressWindow1.SetProgress);

            GetAllUCData();

                // Without a group the install stops before anything is written; ControlBox comes
                // back and Install stays enabled for another try.
                if (string.IsNullOrEmpty(selectedGroup))
                {
                    MessageBox.Show(ErrorMessages.noGroupSelected, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Tracer.LogExit(ErrorMessages.noGroupSelected);
                    ParentForm.ControlBox = true;
                    noGroupSelected = true;
                    // This return leaves only the lambda, so the flag carries the stop to the
                    // worker.
                    return;
                }

                ResetAllControls();

                progressWindow1.Visible = true;
                btBack.Visible = false;
                btInstall.Enabled = false;
                progressWindow1.LoadSteps(ErrorMessages.WindowsServiceInstallSteps);
                // Seven matches the forward increments on a full run with a created account. The
                // counter goes to 1 for the folder, 2 for the user, 3 after the copy, 4 for the
                // service, 5 for the start, 6 for the shortcuts and 7 at completion.
                progressWindow1.ProgressInstallSteps.Maximum = 7;
            }));

            if (noGroupSelected)
            {
                return;
            }

            // First forward step; with a fresh control stepIndex goes from 0 to 1.
            stepIndex++;

            this.Invoke(progressDelegate, ErrorMessages.creatingFolder, stepIndex, true);

            // The service files go into a WindowsServiceFiles subfolder of the chosen path.
            string copyWindowsServicePath = Path.Combine(installationPath, Constants.WindowsServiceFiles);

            //Writing local service exe path in install path xml
            XElement installPathElement = new XElement(Constants.installPath);
            // Saves the install path with isUpdation set to false in an XML file beside the
            // running installer. This happens before account creation, so a revert does not remove
            // it.
            installPathElement.Add(new XAttribute(Constants.path, installationPath));
            installPathElement.Add(new XAttribute(Constants.isUpdation, false));
            installPathElement.Save(Path.Combine(Constants.GetExecutingPath, Constants.installationPathXml));

            Tracer.Log(ErrorMessages.installPathElement, installPathElement.ToString());

            if (isServiceLoginUserCreation)
            {
                this.Invoke(progressDelegate, ErrorMessages.createUser, stepIndex, true);
                Thread.Sleep(100);
                string errorMessage = string.Empty;

                // Creates the account under the root ADs path with rights chosen from the storage
                // mode and scope. On failure the user sees the message and only the account step
                // is reverted.
                if (!SecurityOperation.CreateUserWithPermission(userName, password, rootAdspath, ref errorMessage, dataStoreSettings.storageMode, this.scopeLdapPath, domain))
                {
                    MessageBox.Show(errorMessage, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RevertBackInstallation(InstallationSteps.CreatingUser);
                    Tracer.LogExit(ErrorMessages.permissionIssueUser);
                    return;
                }

                stepIndex++;
                this.Invoke(progressDelegate, ErrorMessages.copyFiles, stepIndex, true);
                Thread.Sleep(500);
            }
            else
            {
                // An existing account gets its permissions set here. The progress index is 0, so
                // stepIndex only moves on if the permissions succeed.
                this.Invoke(progressDelegate, ErrorMessages.settingUserPermission, 0, true);

                // This block runs on the UI thread, so its sleeps pause the UI, and the nested
                // Invoke runs at once on that same thread.
                this.Invoke(new EventHandler((o, ev) =>
                {
                    Thread.Sleep(200);

                    if (createOrSelectUser1.SetServiceAccountPermissions())
                    {
                        stepIndex++;
                        this.Invoke(progressDelegate, ErrorMessages.copyFiles, stepIndex, true);
                        Thread.Sleep(600);
                        Tracer.Log(ErrorMessages.permissionInesserviceAccount);
                    }
                    else
                    {
                        // A failed permission change is only logged and the install continues; the
                        // run then ends one step short of the bar's maximum.
                        Tracer.Log(ErrorMessages.unableToChangePermissionServiceAccount);
                    }

                }));
            }

            // Copies the service files from the installer's own folder. A false result shows an
            // access message naming the current Windows identity and reverts from the copy step.
            if (FileUtil.CopyDirectory(Path.Combine(Constants.GetExecutingPath, Constants.WindowsServiceFiles), copyWindowsServicePath, true))
            {
                stepIndex++;
                this.Invoke(progressDelegate, ErrorMessages.createDataStore, stepIndex, true);
                Thread.Sleep(300);
                //Create Permission File
                Tracer.Log(ErrorMessages.tryingCreateXmlFile);

                // The install goes on without ServerSettings.xml, but says so.
                if (!FileOperation.CreateXML(copyWindowsServicePath, scopeLdapPath, scope))
                    MessageBox.Show(ErrorMessages.serverSettingsNotCreated, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The copied folder gets permissions for the service account based on the storage
                // settings.
                SecurityOperation.SetFolderPermission(copyWindowsServicePath, userName, this.dataStoreSettings);

                Tracer.Log(ErrorMessages.dataBaseXmlFileCreated);

                // Index 0 again updates the caption without advancing the count.
                this.Invoke(progressDelegate, ErrorMessages.copyTaskData, 0, true);
                Thread.Sleep(400);
                // Set DataStoreSetting File
                string dataStoreSettingPath = Path.Combine(copyWindowsServicePath, Constants.DataStoreSettingXml);
                // The data store settings are saved as XML inside the copied service folder.
                dataStoreSettings.SaveXml(dataStoreSettingPath);
                Tracer.Log(ErrorMessages.dataSettingsFileCreated, dataStoreSettings.storageMode);

                stepIndex++;

                this.Invoke(progressDelegate, ErrorMessages.installService, stepIndex, true);
                Thread.Sleep(600);

                // The service is registered with the copied executable, with the same constant as
                // both name and display name and Domain\UserName as its logon account. A false
                // result reverts all three steps.
                if (new ServiceInstaller().InstallService(Path.Combine(copyWindowsServicePath, Constants.ElreVanPasswordSelfServiceExe), Constants.ElreVanPasswordResetSuite,
                    Constants.ElreVanPasswordResetSuite, Domain + @"\" + UserName, Password, ErrorMessages.serviceDescription))
                {
                    Tracer.Log(ErrorMessages.windowsServiceInstalled);

                    stepIndex++;
                    this.Invoke(progressDelegate, ErrorMessages.startingService, stepIndex, true);
                    Thread.Sleep(500);

                    // The worker waits up to three minutes for the service to report Running. A
                    // timeout or any other exception is logged, shown to the user and counted as
                    // not started.
                    var scd = new ServiceController(Constants.ElreVanPasswordResetSuite);
                    bool isStarted = false;

                    try
                    {
                        scd.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                        isStarted = (ServiceControllerStatus.Running == scd.Status);
                        Tracer.Log(ErrorMessages.serviceStarted);
                    }
                    catch (Exception ex)
                    {
                        Tracer.LogException(ex);
                        isStarted = false;
                        MessageBox.Show(Constants.ServiceStartError, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // The controller is released whether or not the wait succeeded.
                    scd.Dispose();

                    if (isStarted)
                    {
                        Tracer.Log(ErrorMessages.serviceRunning);

                        Thread.Sleep(700);

                        // Register the PasswordSelfService in RegisterManagement
                        Tracer.Log(ErrorMessages.registeringManager);

                        try
                        {
                            RemotingScopeDetails remotingScopeDetails = new RemotingScopeDetails();
                            // The remoting URL joins the local-host prefix, this machine's name
                            // and the service's port suffix, so it targets the service just
                            // installed.
                            remotingScopeDetails.url = ErrorMessages.httpLocalHost + Constants.GetCurrentMachineName() + ErrorMessages.portNameForService;

                            var remoteUserMgmt = RemotingClient.GetUserManagementInterface(remotingScopeDetails);
                            // Stores the chosen group, its GUID and the selected features through
                            // the running service. A failure here is only logged, and the install
                            // still completes.
                            remoteUserMgmt.SaveGroupName(selectedGroup, selectedGroupGuid, selectFunctionalMode1.SelectedFeatures);
                            Tracer.Log(ErrorMessages.registeringManager);
                        }
                        catch (Exception ex)
                        {
                            Tracer.LogException(ex);
                        }

                        Thread.Sleep(400);

                        stepIndex++;
                        this.Invoke(progressDelegate, ErrorMessages.createShortcut, stepIndex, true);

                        CreateShortCut();
                        Tracer.Log(ErrorMessages.shortcutCreated);
                        Thread.Sleep(300);

                        //Updating counter on finishing installation task
                        //+1 for last counter updation
                        stepIndex++;
                        this.Invoke(progressDelegate, ErrorMessages.installComplete, stepIndex, true);

                        // Queued without waiting; OnInstallComplete then runs on the UI thread.
                        this.BeginInvoke(installDelegate);
                        Tracer.Log(ErrorMessages.installComplete);
                        return;
                    }
                    else
                    {
                        // The service is installed but not running, so the user sees the failure
                        // and one revert caption on the UI thread. The installer then uninstalls
                        // the service, removes the files and deletes a created account.
                        MessageBox.Show(Constants.ServiceInstallationFailed, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        this.Invoke(new EventHandler((o, ev) =>
                        {
                        this.Invoke(progressDelegate, revertingBack, stepIndex, false);
                        stepIndex--;
                        Thread.Sleep(400);

                        }));


                        // Revernt the Installation steps
                        RevertBackInstallation(InstallationSteps.InstallService);
                        Tracer.LogExit(ErrorMessages.serviceInstallationFailed);

                        return;
                    }
                }
                else
                {
                    // InstallService returned false; the same full revert runs, and the log
                    // records it as a credential problem.
                    MessageBox.Show(Constants.ServiceInstallationFailed, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RevertBackInstallation(InstallationSteps.InstallService);
                    Tracer.LogExit(ErrorMessages.inCorrectCredantials);

                    return;
                }
            }
            else
            {
                // The message names the Windows identity the installer runs under.
                MessageBox.Show(Constants.UnauthorizedPathAccess(WindowsIdentity.GetCurrent().Name), Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                RevertBackInstallation(InstallationSteps.CopyingFiles);
                Tracer.LogExit(ErrorMessages.unableToCopyFiles);

                return;
            }
        }

        #endregion Background Worker Events

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer container when there is one, then the base control and its child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All step panels sit in panel1 at overlapping positions and differ only in visibility,
        /// which the wizard logic depends on. The buttons flow right to left, so Close is at the
        /// far right, and only DoWork is attached to the background worker.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.selectPathWindowsCtrl1 = new SelectPathWindowsCtrl();
            this.selectDataStore1 = new SelectDataStore();
            this.progressWindow1 = new ProgressWindow();
            this.createOrSelectUser1 = new CreateOrSelectUser();
            this.selectGroup1 = new SelectGroup();
            this.selectScopeWindowsCtrl1 = new SelectScopeWindowsCtrl();
            this.selectFunctionalMode1 = new SelectFunctionalMode();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.btnClose = new Button();
            this.btInstall = new Button();
            this.btNext = new Button();
            this.btBack = new Button();
            this.bgwInstall = new BackgroundWorker();
            this.lblTitleStep = new Label();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.selectPathWindowsCtrl1);
            this.panel1.Controls.Add(this.selectDataStore1);
            this.panel1.Controls.Add(this.progressWindow1);
            this.panel1.Controls.Add(this.createOrSelectUser1);
            this.panel1.Controls.Add(this.selectGroup1);
            this.panel1.Controls.Add(this.selectScopeWindowsCtrl1);
            this.panel1.Controls.Add(this.selectFunctionalMode1);
            this.panel1.Location = new System.Drawing.Point(3, 29);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(386, 307);
            this.panel1.TabIndex = 0;
            // 
            // selectPathWindowsCtrl1
            // 
            this.selectPathWindowsCtrl1.Location = new System.Drawing.Point(0, 3);
            this.selectPathWindowsCtrl1.Name = "selectPathWindowsCtrl1";
            this.selectPathWindowsCtrl1.Size = new System.Drawing.Size(370, 60);
            this.selectPathWindowsCtrl1.TabIndex = 0;
            // 
            // selectDataStore1
            // 
            this.selectDataStore1.Location = new System.Drawing.Point(3, 3);
            this.selectDataStore1.Name = "selectDataStore1";
            this.selectDataStore1.Size = new System.Drawing.Size(360, 248);
            this.selectDataStore1.TabIndex = 4;
            // 
            // progressWindow1
            // 
            this.progressWindow1.Location = new System.Drawing.Point(0, 3);
            this.progressWindow1.Name = "progressWindow1";
            this.progressWindow1.Size = new System.Drawing.Size(385, 302);
            this.progressWindow1.TabIndex = 6;
            // 
            // createOrSelectUser1
            // 
            this.createOrSelectUser1.DomainName = string.Empty;
            this.createOrSelectUser1.Location = new System.Drawing.Point(0, 3);
            this.createOrSelectUser1.Name = "createOrSelectUser1";
            this.createOrSelectUser1.SelectedUserName = "";
            this.createOrSelectUser1.selectedUserPassword = "";
            this.createOrSelectUser1.Serviceloginuser = ServiceLoginUser.SelectUser;
            this.createOrSelectUser1.Size = new System.Drawing.Size(385, 302);
            this.createOrSelectUser1.TabIndex = 2;
            // 
            // selectGroup1
            // 
            this.selectGroup1.Location = new System.Drawing.Point(3, 3);
            this.selectGroup1.Name = "selectGroup1";
            this.selectGroup1.Size = new System.Drawing.Size(353, 60);
            this.selectGroup1.TabIndex = 3;
            // 
            // selectScopeWindowsCtrl1
            // 
            this.selectScopeWindowsCtrl1.Location = new System.Drawing.Point(3, 3);
            this.selectScopeWindowsCtrl1.Name = "selectScopeWindowsCtrl1";
            this.selectScopeWindowsCtrl1.Size = new System.Drawing.Size(371, 92);
            this.selectScopeWindowsCtrl1.TabIndex = 1;
            // 
            // selectFunctionalMode1
            // 
            this.selectFunctionalMode1.cbHepdeskChecked = false;
            this.selectFunctionalMode1.cbSelfserviceChecked = false;
            this.selectFunctionalMode1.cbSelfUpdateChecked = false;
            this.selectFunctionalMode1.Location = new System.Drawing.Point(3, 3);
            this.selectFunctionalMode1.Name = "selectFunctionalMode1";
            this.selectFunctionalMode1.Size = new System.Drawing.Size(265, 97);
            this.selectFunctionalMode1.TabIndex = 5;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnClose);
            this.flowLayoutPanel1.Controls.Add(this.btInstall);
            this.flowLayoutPanel1.Controls.Add(this.btNext);
            this.flowLayoutPanel1.Controls.Add(this.btBack);
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 342);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(386, 26);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(321, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(62, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Visible = false;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // btInstall
            // 
            this.btInstall.Image = Properties.Resources.Install;
            this.btInstall.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btInstall.Location = new System.Drawing.Point(254, 3);
            this.btInstall.Name = "btInstall";
            this.btInstall.Size = new System.Drawing.Size(61, 23);
            this.btInstall.TabIndex = 0;
            this.btInstall.Text = "Install";
            this.btInstall.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btInstall.UseVisualStyleBackColor = true;
            this.btInstall.Click += new EventHandler(this.btInstall_Click);
            // 
            // btNext
            // 
            this.btNext.Image = Properties.Resources.next;
            this.btNext.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btNext.Location = new System.Drawing.Point(194, 3);
            this.btNext.Name = "btNext";
            this.btNext.Size = new System.Drawing.Size(54, 23);
            this.btNext.TabIndex = 2;
            this.btNext.Text = "Next";
            this.btNext.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btNext.UseVisualStyleBackColor = true;
            this.btNext.Click += new EventHandler(this.btNext_Click);
            // 
            // btBack
            // 
            this.btBack.Image = Properties.Resources.back;
            this.btBack.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBack.Location = new System.Drawing.Point(133, 3);
            this.btBack.Name = "btBack";
            this.btBack.Size = new System.Drawing.Size(55, 23);
            this.btBack.TabIndex = 1;
            this.btBack.Text = "Back";
            this.btBack.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btBack.UseVisualStyleBackColor = true;
            this.btBack.Click += new EventHandler(this.btBack_Click);
            // 
            // bgwInstall
            // 
            this.bgwInstall.DoWork += new DoWorkEventHandler(this.bgwInstall_DoWork);
            // 
            // lblTitleStep
            // 
            this.lblTitleStep.AutoSize = true;
            this.lblTitleStep.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitleStep.Location = new System.Drawing.Point(3, 7);
            this.lblTitleStep.Name = "lblTitleStep";
            this.lblTitleStep.Size = new System.Drawing.Size(184, 17);
            this.lblTitleStep.TabIndex = 4;
            this.lblTitleStep.Text = ErrorMessages.selectElreVanTools;
            // 
            // WindowsServiceInstallControll
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.lblTitleStep);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "WindowsServiceInstallControll";
            this.Size = new System.Drawing.Size(394, 376);
            this.Load += new EventHandler(this.WindowsServiceInstallControll_Load);
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Component Designer generated code
    }
}
