/*
 * Updates an installed Windows service in place from a WinForms dialog. On load the form reads the
 * service's ImagePath from the registry, which also fixes the installation folder that every later
 * step uses. It then compares the installed executable's assembly version with this program's, and
 * offers Update only when this program's version is higher. Update starts a BackgroundWorker that
 * runs the UpdationSteps in enum order and sends progress to the ProgressWindow through Invoke and
 * a shared stepIndex. The first failing step hands off to RevertUpdation, which unwinds the
 * completed steps. On success, and when no update is needed, an XML file next to this program
 * records the parent install folder and whether an update happened.
 */
using ElreVan.Utilities;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Linq;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;

namespace InstallWindowsService
{
    /// <summary>
    /// Dialog that checks the installed service's version and runs the update on a background
    /// thread. All file work is relative to installationPath, which only GetServiceExecutingPath
    /// sets.
    /// </summary>
    public class WinServiceUpdation : Form
    {
        private static readonly string xmlFile = "version.xml";
        private static readonly string alreadyUpdated = "WindowsServices already updated";
        private static readonly string notInstalled = "WindowsServices not installed";
        private static readonly string updationCompleted = "WindowsServices updation completed.";
        private static readonly String imagePath = @"ImagePath";
        /// <summary>
        /// Registry path under HKLM that holds one subkey per service. The service's own subkey
        /// name comes from Constants.
        /// </summary>
        private static readonly String serviceKey = @"SYSTEM\CurrentControlSet\services";
        private static readonly String stopService = @"InstallWindowsService.Steps.STOPSERVICE";
        /// <summary>
        /// Cache behind the GetBackupDirPath property. It is filled on first read from
        /// installationPath.
        /// </summary>
        private string getBackupDirPath = string.Empty;
        /// <summary>
        /// Folder of the service executable. It stays empty when the service key is absent, so the
        /// backup, copy and revert steps depend on GetServiceExecutingPath having found the service
        /// first.
        /// </summary>
        private string installationPath = string.Empty;
        private UpdateDelegate updateDelegate;
        /// <summary>
        /// Progress position shared by UpdateJPRS, which raises it, and RevertUpdation, which
        /// lowers it. It starts at 0 and reaches 6 after a full run, matching the progress bar
        /// Maximum.
        /// </summary>
        private int stepIndex;
        /// <summary>
        /// Bound to progressWindow1.SetProgress in btUpdate_Click before the worker starts. Every
        /// Invoke in UpdateJPRS and RevertUpdation needs it to be non-null.
        /// </summary>
        private ProgressDelegate progressDelegate;
        static readonly string stepPrefix = "InstallWindowsService.Steps.";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btUpdate;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private ProgressWindow progressWindow1;
        private System.ComponentModel.BackgroundWorker bgwUpdate;
        private System.Windows.Forms.Label lblTitleStep;

        /// <summary>
        /// Signature of ProgressWindow.SetProgress: a step resource key, the step position, and
        /// whether the step is reported as moving forward (true) or failed (false).
        /// </summary>
        private delegate void ProgressDelegate(string progress, int step, bool forward);
        private delegate void UpdateDelegate();

        public WinServiceUpdation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes designer components along with the form.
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
        /// Designer layout: a message label and a ProgressWindow share panel1, and the OK, Update
        /// and Cancel buttons flow right to left below them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinServiceUpdation));
            this.lbMessage = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.btUpdate = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.bgwUpdate = new System.ComponentModel.BackgroundWorker();
            this.lblTitleStep = new System.Windows.Forms.Label();
            this.progressWindow1 = new InstallWindowsService.ProgressWindow();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.AutoSize = true;
            this.lbMessage.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMessage.Location = new System.Drawing.Point(3, 0);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(0, 13);
            this.lbMessage.TabIndex = 0;
            // 
            // btCancel
            // 
            this.btCancel.Image = global::InstallWindowsService.Properties.Resources.Cancel;
            this.btCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btCancel.Location = new System.Drawing.Point(193, 3);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(65, 23);
            this.btCancel.TabIndex = 3;
            this.btCancel.Text = "Cancel";
            this.btCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btUpdate
            // 
            this.btUpdate.Image = global::InstallWindowsService.Properties.Resources.update;
            this.btUpdate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btUpdate.Location = new System.Drawing.Point(264, 3);
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(65, 23);
            this.btUpdate.TabIndex = 1;
            this.btUpdate.Text = "Update";
            this.btUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btUpdate.UseVisualStyleBackColor = true;
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // btOK
            // 
            this.btOK.Image = global::InstallWindowsService.Properties.Resources.ok;
            this.btOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btOK.Location = new System.Drawing.Point(335, 3);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(53, 23);
            this.btOK.TabIndex = 2;
            this.btOK.Text = "OK";
            this.btOK.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.lbMessage);
            this.panel1.Controls.Add(this.progressWindow1);
            this.panel1.Location = new System.Drawing.Point(12, 35);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(391, 243);
            this.panel1.TabIndex = 4;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btOK);
            this.flowLayoutPanel1.Controls.Add(this.btUpdate);
            this.flowLayoutPanel1.Controls.Add(this.btCancel);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(13, 284);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(391, 29);
            this.flowLayoutPanel1.TabIndex = 5;
            // 
            // bgwUpdate
            // 
            this.bgwUpdate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwUpdate_DoWork);
            // 
            // lblTitleStep
            // 
            this.lblTitleStep.AutoSize = true;
            this.lblTitleStep.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitleStep.Location = new System.Drawing.Point(9, 9);
            this.lblTitleStep.Name = "lblTitleStep";
            this.lblTitleStep.Size = new System.Drawing.Size(231, 17);
            this.lblTitleStep.TabIndex = 6;
            this.lblTitleStep.Text = "Updation of Windows Service";
            // 
            // progressWindow1
            // 
            this.progressWindow1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.progressWindow1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressWindow1.Location = new System.Drawing.Point(0, 0);
            this.progressWindow1.Name = "progressWindow1";
            this.progressWindow1.Size = new System.Drawing.Size(389, 241);
            this.progressWindow1.TabIndex = 1;
            // 
            // WinServiceUpdation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(415, 325);
            this.Controls.Add(this.lblTitleStep);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WinServiceUpdation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ElreVan | UserPassword Self Service | Windows Service Updater";
            this.Load += new System.EventHandler(this.WinServiceUpdation_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Will fetch the ImagePath from Registry
        /// </summary>
        /// <returns>Service Executing Path</returns>
        private string GetServiceExecutingPath()
        {
            // Entry and exit are traced for every method here, so the trace log shows which step
            // was reached.
            Tracer.LogEntrace();

            // An empty result tells WinServiceUpdation_Load that the service is not registered.
            string imagePathValue = string.Empty;
            // Both keys may be null. The null-conditional open and the check below turn a missing
            // service into an empty path instead of an exception.
            using (RegistryKey currentRKey = Registry.LocalMachine.OpenSubKey(serviceKey))
            using (RegistryKey serviceRKey = currentRKey?.OpenSubKey(Constants.ElreVanPasswordResetSuite))
            {
                if (serviceRKey != null)
                {
                    //fetch the ImagePath of JPRS Windows Service from registry, less its quotes and arguments
                    imagePathValue = serviceRKey.GetValue(imagePath).ToString();
                    // Strips an optional leading quote and any arguments, keeping the text up to
                    // the first ".exe" that is followed by a quote, whitespace or the end. For
                    // example, "C:\Svc\app.exe" -x yields C:\Svc\app.exe. If there is no match,
                    // the raw value is kept.
                    Match exePath = Regex.Match(imagePathValue, @"^""?(.+?\.exe)(""|\s|$)", RegexOptions.IgnoreCase);
                    if (exePath.Success)
                        imagePathValue = exePath.Groups[1].Value;
                    // Side effect that the rest of the form relies on: every later step works
                    // inside this folder.
                    installationPath = Path.GetDirectoryName(imagePathValue);
                }
            }

            Tracer.LogExit(imagePathValue);

            return imagePathValue;
        }

        /// <summary>
        /// Decides whether an update is needed by reading assembly versions from the two files
        /// without loading them into the process.
        /// </summary>
        private void Initialize(string assemblyPath)
        {
            Tracer.LogEntrace();

            //Get the AssemblyName from the Service Executing Path
            AssemblyName oldVersionAssemblyName = AssemblyName.GetAssemblyName(assemblyPath);
            //Get the AssemblyName from the Installer Executing Path
            AssemblyName newVersionAssemblyName = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location);

            //If the Installing Version is Lower or equal to the Version of already installed service.
            if (newVersionAssemblyName.Version.CompareTo(oldVersionAssemblyName.Version) <= 0)
            {
                Tracer.Log("If the Installing Version is Lower or equal to the Version of already installed service.");
                //Inform to the user that Already the WindowsService has already updated.
                lbMessage.Text = alreadyUpdated;
                btCancel.Visible = false;
                btUpdate.Visible = false;
                btOK.Visible = true;

                // Even without an update, the installation info file is written. It holds the
                // install folder's parent, isUpdation false and closeWebInstall true, and is saved
                // next to this program.
                XElement installationInformation = new XElement(Constants.installPath);
                installationInformation.Add(new XAttribute(Constants.path, Directory.GetParent(installationPath).FullName));
                installationInformation.Add(new XAttribute(Constants.isUpdation, false));
                installationInformation.Add(new XAttribute(Constants.closeWebInstall, true));
                installationInformation.Save(Path.Combine(Constants.GetExecutingPath, Constants.installationPathXml));

            }
            else
            {
                // A strictly newer version is running, so the user may start the update.
                Tracer.Log("Installing Version New");
                //Otherwise WindowsService can be updated.
                lbMessage.Text = string.Format("Click the 'Update' button to update windows service from the current version {0}.", newVersionAssemblyName.Version);

                btCancel.Visible = true;
                btUpdate.Visible = true;
                btOK.Visible = false;
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Backup folder that sits beside the installation folder under the same parent. For
        /// example, an install at C:\Suite\Service backs up to C:\Suite\ joined with
        /// Constants.backup. Because the value is cached after the first read, installationPath
        /// must be set before this property is used.
        /// </summary>
        private string GetBackupDirPath
        {
            get
            {
                if (string.IsNullOrEmpty(getBackupDirPath))
                    getBackupDirPath = Path.Combine(Directory.GetParent(installationPath).FullName, Constants.backup);
                return getBackupDirPath;
            }
        }
        /// <summary>
        /// Get the Version of Service installed in the Installation Path.
        /// </summary>
        /// <param name="servicePath">Installed WindowsService Executable Path.</param>
        /// <returns>Version of WindowsService installed.</returns>
        private static string GetServiceVersion(string servicePath)
        {
            // Reads the version string of an assembly file and returns empty when no AssemblyName
            // is obtained.
            Tracer.LogEntrace(servicePath);

            string serviceVersion = string.Empty;
            AssemblyName currentVersionAssemblyName = AssemblyName.GetAssemblyName(servicePath);
            if (currentVersionAssemblyName != null)
                serviceVersion = currentVersionAssemblyName.Version.ToString();
            else
                Tracer.Log("Version Information not Found for the Windows Service");

            Tracer.LogExit(serviceVersion);
            return serviceVersion;
        }

        /// <summary>
        /// Runs when the form first loads. The registry lookup runs before Initialize because
        /// Initialize and the backup path need installationPath.
        /// </summary>
        private void WinServiceUpdation_Load(object sender, EventArgs e)
        {
            Tracer.LogEntrace();

            //Get the Execution Path of the Service.
            string executingPath = GetServiceExecutingPath();
            //Verify the service version, unless the service is not registered.
            if (executingPath.Length == 0)
            {
                // Without a registered service, only the message and the OK button remain usable.
                lbMessage.Text = notInstalled;
                btCancel.Visible = false;
                btUpdate.Visible = false;
            }
            else
                Initialize(executingPath);

            //Hide the ProgressWindow
            progressWindow1.Visible = false;

            Tracer.LogExit();
        }

        /// <summary>
        /// Close the Form.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            // OK closes the dialog. It is shown when no update is needed, after success and after
            // a revert.
            Close();
        }
        /// <summary>
        /// Close the Form.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Will update the Windows Service.
        /// </summary>
        private void btUpdate_Click(object sender, EventArgs e)
        {
            // Switches the panel from the message to step progress, locks the form, and hands the
            // work to bgwUpdate so the UI thread stays free.
            Tracer.LogEntrace();

            //Show the ProgressWindow
            progressWindow1.Visible = true;
            lbMessage.Visible = false;

            progressWindow1.Dock = DockStyle.Fill;
            progressWindow1.lbCurrentProgressText = ErrorMessages.installationProgress;
            //Load Steps
            progressWindow1.ProgressInstallSteps.Maximum = 6;
            // Six steps match the six UpdationSteps members; the step texts come from a resource
            // list.
            progressWindow1.LoadSteps(ErrorMessages.WindowsServiceUpdateSteps);

            bgwUpdate.WorkerReportsProgress = true;
            bgwUpdate.WorkerSupportsCancellation = true;
            //Avoid Closing the window when the updation is going on.
            ControlBox = false;
            //Disable the Update and Cancel buttons.
            btUpdate.Enabled = false;
            // The close box and both buttons stay disabled until the worker finishes. Only the
            // success or revert paths re-enable a way out.
            btCancel.Enabled = false;

            //Get the Delegate for the Progress Window
            progressDelegate = new ProgressDelegate(progressWindow1.SetProgress);
            //Start the Background task
            bgwUpdate.RunWorkerAsync();

            Tracer.LogExit();
        }

        /// <summary>
        /// Will Stop the Windows Service.
        /// </summary>
        private bool StopService()
        {
            // Stops the service and reports whether it ended in Stopped. Any exception, including
            // a wait that passes three minutes, is logged and gives false.
            Tracer.LogEntrace();

            bool isStopped = false;
            try
            {
                // A service that is not Running is not asked to stop. The result then depends on
                // whether it is already Stopped, so a paused service yields false.
                using (ServiceController jprs = new ServiceController(Constants.ElreVanPasswordResetSuite))
                {
                    //If the Service is currently Running State.
                    if (jprs.Status == ServiceControllerStatus.Running)
                    {
                        //Stop the Service.
                        jprs.Stop();
                        //Let 3 Minutes wait for Stopping of the Service.
                        jprs.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 3, 0));
                    }
                    //isStopped returns whether the Service has been Stopped.
                    isStopped = jprs.Status == ServiceControllerStatus.Stopped;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }

            Tracer.LogExit(isStopped);
            return isStopped;
        }

        /// <summary>
        /// Replaces any earlier backup folder with a fresh copy of the whole installation folder.
        /// The result is false if the copy reports failure or anything throws.
        /// </summary>
        private bool CreateBackup()
        {
            Tracer.LogEntrace();

            bool isSuccess = false;
            try
            {
                // A leftover backup is deleted first so the new backup holds only the current
                // installation.
                if (Directory.Exists(GetBackupDirPath))
                    Directory.Delete(GetBackupDirPath, true);
                //Copy the Current installation to backup folder.
                isSuccess = FileUtil.CopyDirectory(installationPath, GetBackupDirPath, true);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// Overwrites the installation folder with the new service files, taken from a folder next
        /// to this program.
        /// </summary>
        private bool CopyNewFiles()
        {
            Tracer.LogEntrace();

            bool isSuccess = false;
            try
            {
                string newFiles = Path.Combine(Constants.GetExecutingPath, Constants.WindowsServiceFiles);
                isSuccess = FileUtil.CopyDirectory(newFiles, installationPath, true, true);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }


            Tracer.LogExit(isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// Brings the user's data back from the backup after the new files are copied. The
        /// Templates and Logs folders are copied back over the new ones. Top-level backup files are
        /// copied only when the new install lacks them, except for the two named files, which are
        /// always taken from the backup. It starts true and only turns false on a failed copy or an
        /// exception.
        /// </summary>
        private bool RestoreSettings()
        {
            Tracer.LogEntrace();

            bool isSuccess = true;
            try
            {
                string backupTemplatesDir = Path.Combine(GetBackupDirPath, "Templates");
                if (Directory.Exists(backupTemplatesDir))
                    isSuccess &= FileUtil.CopyDirectory(backupTemplatesDir, Path.Combine(installationPath, "Templates"), true, true);

                string backupLogDir = Path.Combine(GetBackupDirPath, "Logs");
                if (Directory.Exists(backupLogDir))
                    isSuccess &= FileUtil.CopyDirectory(backupLogDir, Path.Combine(installationPath, "Logs"), true, true);

                // The pattern "*" with the default option lists only files directly in the backup
                // folder; subfolders other than Templates and Logs are not restored.
                foreach (string file in Directory.GetFiles(GetBackupDirPath, "*"))
                {
                    try
                    {
                        if (!File.Exists(Path.Combine(installationPath, Path.GetFileName(file))) || 
                            string.Equals("ElreVanPasswordResetSuiteAdapter.dll", Path.GetFileName(file)) || 
                            string.Equals("ElreVanPasswordResetClient.exe", Path.GetFileName(file)))
                        File.Copy(file, Path.Combine(installationPath, Path.GetFileName(file)), true);
                    }
                    catch (Exception ex)
                    {
                        // The first failing file ends the loop and marks the step failed, so the
                        // update is reverted.
                        Tracer.LogException(ex);
                        isSuccess = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                isSuccess = false;
            }

            Tracer.LogExit(isSuccess);
            return isSuccess;
        }
        /// <summary>
        /// Will Start the Windows Service.
        /// </summary>
        private bool StartService(int progressStep)
        {
            // Starts the service unless it is already Running and waits up to three minutes. The
            // progressStep argument is not read.
            Tracer.LogEntrace();

            bool isStarted = false;
            try
            {
                using (ServiceController jprs = new ServiceController(Constants.ElreVanPasswordResetSuite))
                {
                    //If the Service is not Running State.
                    if (ServiceControllerStatus.Running != jprs.Status)
                    {
                        //Start the Service.
                        jprs.Start();
                        //Let 3 Minutes wait for Start of the Service.
                        jprs.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 3, 0));
                    }
                    //isStarted returns whether the Service has been started.
                    isStarted = ServiceControllerStatus.Running == jprs.Status;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }

            Tracer.LogExit(isStarted);
            return isStarted;
        }

        /// <summary>
        /// Deletes the backup folder. A failure is logged and the method still returns true.
        /// </summary>
        private bool RemoveBackup()
        {
            Tracer.LogEntrace();

            bool isSuccess = true;

            try
            {
                Directory.Delete(GetBackupDirPath, true);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }

            Tracer.LogExit(isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// Order of the update. bgwUpdate_DoWork iterates Enum.GetValues, which returns members
        /// sorted by value. Reordering these members reorders the steps, and the progress text
        /// chain in UpdateJPRS would no longer line up.
        /// </summary>
        private enum UpdationSteps
        {
            StopService,
            CreateBackup,
            CopyNewFiles,
            RestoreSettings,
            StartService,
            RemoveBackup
        }

        /// <summary>
        /// Runs one step. It then raises stepIndex and shows the next step's text as current, even
        /// when the step failed. Each step also sleeps 600 ms, so the six steps add at least 3.6 s.
        /// Invoke is needed because this runs on the worker thread.
        /// </summary>
        private bool UpdateJPRS(UpdationSteps updationStep)
        {
            Tracer.LogEntrace(updationStep);

            bool isSuccess = false;
            switch (updationStep)
            {
                case UpdationSteps.StopService:
                    // StopService is the only step that shows its own text before working, at
                    // stepIndex 0. Every other step's text was already shown by the step before
                    // it.
                    this.Invoke(progressDelegate, stopService, stepIndex, true);
                    System.Threading.Thread.Sleep(600);
                    isSuccess = StopService();
                    stepIndex++;
                    this.Invoke(progressDelegate, stepPrefix + "CREATEBACKUP", stepIndex, true);
                    break;
                case UpdationSteps.CreateBackup:

                    isSuccess = CreateBackup();
                    System.Threading.Thread.Sleep(600);
                    stepIndex++;
                    this.Invoke(progressDelegate, stepPrefix + "COPYNEWFILES", stepIndex, true);
                    break;
                case UpdationSteps.CopyNewFiles:

                    isSuccess = CopyNewFiles();
                    System.Threading.Thread.Sleep(600);
                    stepIndex++;
                    this.Invoke(progressDelegate, stepPrefix + "RESTORESETTINGS", stepIndex, true);
                    break;
                case UpdationSteps.RestoreSettings:

                    isSuccess = RestoreSettings();
                    System.Threading.Thread.Sleep(600);
                    stepIndex++;
                    this.Invoke(progressDelegate, stepPrefix + "STARTSERVICE", stepIndex, true);
                    break;
                case UpdationSteps.StartService:

                    isSuccess = StartService(1);
                    System.Threading.Thread.Sleep(600);
                    stepIndex++;
                    this.Invoke(progressDelegate, stepPrefix + "CLEARBACKUP", stepIndex, true);
                    break;
                case UpdationSteps.RemoveBackup:

                    isSuccess = RemoveBackup();
                    System.Threading.Thread.Sleep(600);
                    stepIndex++;
                    // After the last step, stepIndex is 6, equal to the progress Maximum.
                    this.Invoke(progressDelegate, stepPrefix + "COMPLETEUPDATION", stepIndex, true);
                    break;
            }
            Tracer.LogExit(isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// Puts the backup back as the installation by deleting the installation folder and moving
        /// the backup into its place. The backup folder no longer exists afterwards. If there is no
        /// backup, nothing changes.
        /// </summary>
        private void RevertBackup()
        {
            Tracer.LogEntrace();

            if (Directory.Exists(GetBackupDirPath))
            {
                if (Directory.Exists(installationPath))
                    Directory.Delete(installationPath, true);
                Directory.Move(GetBackupDirPath, installationPath);
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// Unwinds a failed update from the failing step back to restarting the service, marking
        /// each undone step as failed. Later steps hand off to earlier cases through recursion.
        /// Example: CopyNewFiles fails, leaving stepIndex 3. It marks COPYNEWFILES at 3, restores
        /// the backup, marks CREATEBACKUP at 2, lowers stepIndex to 1, then the StopService case
        /// restarts the service and marks STARTSERVICE at 1.
        /// </summary>
        private void RevertUpdation(UpdationSteps revertStep)
        {
            Tracer.LogEntrace(revertStep);

            switch (revertStep)
            {
                // Base case: the files are already the old ones, so the only undo left is
                // restarting the service.
                case UpdationSteps.StopService:
                    //Start the Service.
                    StartService(-1);
                    //Report the Error in Starting the Service.
                    this.Invoke(progressDelegate, stepPrefix + "STARTSERVICE", stepIndex, false);
                    break;

                case UpdationSteps.CreateBackup:
                    //Remove the incomplete Backup; the installation is untouched.
                    RemoveBackup();
                    System.Threading.Thread.Sleep(600);
                    //Report the Error in Backup Creation.
                    this.Invoke(progressDelegate, stepPrefix + "CREATEBACKUP", stepIndex, false);
                    // The backup that CreateBackup made is deleted here, since the installation
                    // folder was not touched.
                    stepIndex--;
                    RevertUpdation(UpdationSteps.StopService);
                    break;

                case UpdationSteps.CopyNewFiles:
                    //Report the Error in Copying Files.
                    this.Invoke(progressDelegate, stepPrefix + "COPYNEWFILES", stepIndex, false);
                    //Revert the Backup.
                    RevertBackup();
                    System.Threading.Thread.Sleep(600);
                    stepIndex--;
                    //Report the Error in Backup Creation.
                    this.Invoke(progressDelegate, stepPrefix + "CREATEBACKUP", stepIndex, false);
                    stepIndex--;
                    System.Threading.Thread.Sleep(600);
                    RevertUpdation(UpdationSteps.StopService);
                    break;
                case UpdationSteps.RestoreSettings:

                    this.Invoke(progressDelegate, stepPrefix + "RESTORESETTINGS", stepIndex, false);
                    stepIndex--;
                    System.Threading.Thread.Sleep(600);
                    //Revert the Backup.
                    RevertBackup();
                    //Report the Error in Backup Creation.
                    this.Invoke(progressDelegate, stepPrefix + "CREATEBACKUP", stepIndex, false);
                    stepIndex--;
                    System.Threading.Thread.Sleep(600);
                    //Report the Error in Copying Files.
                    this.Invoke(progressDelegate, stepPrefix + "COPYNEWFILES", stepIndex, false);
                    stepIndex--;
                    System.Threading.Thread.Sleep(600);
                    RevertUpdation(UpdationSteps.StopService);
                    break;
                // A service that fails to start is stopped first. The RestoreSettings case then
                // puts the backup back and restarts the old version.
                case UpdationSteps.StartService:
                    this.Invoke(progressDelegate, stepPrefix + "STARTSERVICE", stepIndex, false);
                    stepIndex--;
                    System.Threading.Thread.Sleep(600);
                    StopService();
                    RevertUpdation(UpdationSteps.RestoreSettings);
                    break;
                // A failed backup removal leaves nothing to undo. Only the final UI update runs.
                case UpdationSteps.RemoveBackup:
                    break;
            }
            // Runs at the end of every call, including the nested recursive ones, so this UI state
            // can be set several times in one revert. It re-enables closing and OK on the UI
            // thread.
            this.Invoke(new EventHandler(delegate(object o, EventArgs ev)
            {
                progressWindow1.lbCurrentProgressText = "If you want to retry, close the update window and open the no install window, and run the update.\nPlease restart the server if the problem persists.";
                progressWindow1.ProgressInstallSteps.Hide();
                ControlBox = true;
                btOK.Enabled = true;
                btOK.Visible = true;
            }));

            Tracer.LogExit();
        }

        /// <summary>
        /// Handle all the Updation process in background 
        /// so the User Interface will Not Freeze.
        /// </summary>
        private void bgwUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // Worker thread body. It runs steps until the first one returns false, then either
            // reverts from that step or records the successful update.
            Tracer.LogEntrace();

            bool isUpdateFailed = false;
            // Holds the failing step. It is read only when isUpdateFailed is set.
            UpdationSteps currentStep = UpdationSteps.StopService;
            foreach (UpdationSteps updationStep in Enum.GetValues(typeof(UpdationSteps)))
            {
                //Process Updation.
                if (!UpdateJPRS(updationStep))
                {
                    isUpdateFailed = true;
                    currentStep = updationStep;
                    break;
                }
            }
            if (isUpdateFailed)
            {
                MessageBox.Show("Updation has been failed at the current step. Reverting back to older version.", "Updation Failed");
                // The revert starts at the step that failed, so only the work done up to that
                // point is undone.
                RevertUpdation(currentStep);
            }
            else
            {
                // Same file that Initialize writes, here with isUpdation true and no
                // closeWebInstall attribute.
                XElement installationInformation = new XElement(Constants.installPath);
                installationInformation.Add(new XAttribute(Constants.path, Directory.GetParent(installationPath).FullName));
                installationInformation.Add(new XAttribute(Constants.isUpdation, true));
                installationInformation.Save(Path.Combine(Constants.GetExecutingPath, Constants.installationPathXml));

                Tracer.Log("Installation path written in xml {0}", installationInformation.ToString());

                // Controls belong to the UI thread, so the completion state is applied through
                // Invoke.
                this.Invoke(new EventHandler(delegate(object o, EventArgs ev)
                {
                    progressWindow1.lbCurrentProgressText = updationCompleted;
                    btCancel.Visible = false;
                    btOK.Visible = true;
                    btUpdate.Visible = false;
                    progressWindow1.ProgressInstallSteps.Hide();
                }));

            }
        }
    }
}
