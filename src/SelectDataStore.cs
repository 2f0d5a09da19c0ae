/*
 * Lets the user choose between XML-file storage and directory storage, then builds a
 * DataStoreSettings from that choice. SetPath looks for an earlier install's settings under the
 * WindowsServiceFiles folder of the given path. If it finds them, it restores the mode and path
 * and keeps the record, so GetDataStoreSettngs can pass the earlier group name and GUID on. If
 * not, it fills in a default file path. Callers should run ValidateDataStore before
 * GetDataStoreSettngs, because the latter trims the path but does not check it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ElreVan.Utilities;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;

namespace InstallWindowsService
{
    /// <summary>
    /// Wizard page for where the service keeps its data: an XML file (into the install folder by
    /// default) or the directory itself.
    /// </summary>
    public class SelectDataStore : UserControl
    {
        /// <summary>
        /// Joined to the service folder to form the default XML path when no earlier settings load.
        /// </summary>
        private static readonly string dataStoreFile = "DataStore.xml";
        private IContainer components = null;
        private Label lbInfo;
        private RadioButton rbXmlFile;
        private RadioButton rbActiveDirectory;
        private TextBox tbXmlPath;
        private Button btBrowse;
        private Label lbScope;
        private string scope = string.Empty;
        private string scopeGuid = string.Empty;
        // The group an earlier install's DataStoreSetting.xml records, handed on with the settings.
        private DataStoreSettings earlierSettings = new DataStoreSettings();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SelectDataStore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only: the value is kept in scope and shown in lbScope, under the info line.
        /// </summary>
        public string SetScope
        {
            set
            {
                scope = value;
                lbScope.Text = value;
            }
        }

        public string SetScopeGuid
        {
            set { scopeGuid = value; }
        }

        /// <summary>
        /// The install folder: the XML file defaults into it, and an earlier install's settings
        /// under it are loaded.
        /// </summary>
        public string SetPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                Tracer.LogEntrace(value);
                // For an install folder value, both the settings lookup and the default file sit
                // in value joined with WindowsServiceFiles.
                string servicePath = Path.Combine(value, Constants.WindowsServiceFiles);
                DataStoreSettings settings = null;
                try
                {
                    settings = DataStoreSettings.Load(Path.Combine(servicePath, Constants.DataStoreSettingXml));
                }
                catch (Exception ex)
                {
                    // A failed load is only logged and then handled as if no settings existed, so
                    // the page still opens.
                    Tracer.LogException(ex);
                }
                if (settings != null)
                {
                    // Kept so that GetDataStoreSettngs can carry the earlier group name and GUID
                    // into the new settings.
                    earlierSettings = settings;
                    rbActiveDirectory.Checked = StorageMode.ActiveDirectory == settings.storageMode;
                    // Exactly one option ends up checked, so any stored mode other than
                    // ActiveDirectory selects the XML file.
                    rbXmlFile.Checked = !rbActiveDirectory.Checked;
                    tbXmlPath.Text = settings.xmlFilePath;
                }
                else if (string.IsNullOrEmpty(tbXmlPath.Text))
                {
                    // Runs only while the box is empty, so a path already typed or loaded survives
                    // a later call with another folder.
                    tbXmlPath.Text = Path.Combine(servicePath, dataStoreFile);
                }
                Tracer.LogExit();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidateDataStore(out string message)
        {
            Tracer.LogEntrace();
            message = string.Empty;
            // Trimming makes a path of only spaces count as missing. The directory option needs no
            // path at all.
            if (rbXmlFile.Checked && string.IsNullOrEmpty(tbXmlPath.Text.Trim()))
            {
                message = ErrorMessages.noDataStorePath;
            }
            Tracer.LogExit(message);
            return message.Length == 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataStoreSettings GetDataStoreSettngs()
        {
            DataStoreSettings settings = new DataStoreSettings();
            settings.storageMode = rbXmlFile.Checked ? StorageMode.XMLFile : StorageMode.ActiveDirectory;
            // In directory mode the path is dropped even if the box still holds text.
            settings.xmlFilePath = rbXmlFile.Checked ? tbXmlPath.Text.Trim() : string.Empty;
            // Without loaded settings these come from the DataStoreSettings the field was built
            // with.
            settings.groupName = earlierSettings.groupName;
            settings.groupGuid = earlierSettings.groupGuid;
            return settings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void rbXmlFile_CheckedChanged(object sender, EventArgs e)
        {
            // Only rbXmlFile has this handler. The two buttons share one container, so checking
            // rbActiveDirectory unchecks rbXmlFile and still runs it.
            tbXmlPath.Enabled = rbXmlFile.Checked;
            btBrowse.Enabled = rbXmlFile.Checked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btBrowse_Click(object sender, EventArgs e)
        {
            // A save dialog lets the user name a file that does not exist yet. It opens on the
            // current text.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = tbXmlPath.Text;
            dialog.Filter = "XML (*.xml)|*.xml";
            if (DialogResult.OK == dialog.ShowDialog())
            {
                tbXmlPath.Text = dialog.FileName;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.lbInfo = new System.Windows.Forms.Label();
            this.rbXmlFile = new System.Windows.Forms.RadioButton();
            this.tbXmlPath = new System.Windows.Forms.TextBox();
            this.btBrowse = new System.Windows.Forms.Button();
            this.rbActiveDirectory = new System.Windows.Forms.RadioButton();
            this.lbScope = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbInfo
            // 
            this.lbInfo.AutoSize = true;
            this.lbInfo.Location = new System.Drawing.Point(3, 5);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(200, 13);
            this.lbInfo.TabIndex = 0;
            this.lbInfo.Text = "Select where the service keeps its data for the scope:";
            // 
            // lbScope
            // 
            this.lbScope.AutoSize = true;
            this.lbScope.Location = new System.Drawing.Point(3, 24);
            this.lbScope.Name = "lbScope";
            this.lbScope.Size = new System.Drawing.Size(0, 13);
            this.lbScope.TabIndex = 1;
            // 
            // rbXmlFile
            // 
            this.rbXmlFile.AutoSize = true;
            this.rbXmlFile.Checked = true;
            this.rbXmlFile.Location = new System.Drawing.Point(6, 48);
            this.rbXmlFile.Name = "rbXmlFile";
            this.rbXmlFile.Size = new System.Drawing.Size(68, 17);
            this.rbXmlFile.TabIndex = 2;
            this.rbXmlFile.TabStop = true;
            this.rbXmlFile.Text = "XML file";
            this.rbXmlFile.UseVisualStyleBackColor = true;
            this.rbXmlFile.CheckedChanged += new System.EventHandler(this.rbXmlFile_CheckedChanged);
            // 
            // tbXmlPath
            // 
            this.tbXmlPath.Location = new System.Drawing.Point(24, 71);
            this.tbXmlPath.Name = "tbXmlPath";
            this.tbXmlPath.Size = new System.Drawing.Size(250, 20);
            this.tbXmlPath.TabIndex = 3;
            // 
            // btBrowse
            // 
            this.btBrowse.Image = global::InstallWindowsService.Properties.Resources.browse;
            this.btBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBrowse.Location = new System.Drawing.Point(280, 69);
            this.btBrowse.Name = "btBrowse";
            this.btBrowse.Size = new System.Drawing.Size(75, 23);
            this.btBrowse.TabIndex = 4;
            this.btBrowse.Text = "Browse";
            this.btBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btBrowse.UseVisualStyleBackColor = true;
            this.btBrowse.Click += new System.EventHandler(this.btBrowse_Click);
            // 
            // rbActiveDirectory
            // 
            this.rbActiveDirectory.AutoSize = true;
            this.rbActiveDirectory.Location = new System.Drawing.Point(6, 102);
            this.rbActiveDirectory.Name = "rbActiveDirectory";
            this.rbActiveDirectory.Size = new System.Drawing.Size(98, 17);
            this.rbActiveDirectory.TabIndex = 5;
            this.rbActiveDirectory.Text = "Active Directory";
            this.rbActiveDirectory.UseVisualStyleBackColor = true;
            // 
            // SelectDataStore
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.lbScope);
            this.Controls.Add(this.rbXmlFile);
            this.Controls.Add(this.tbXmlPath);
            this.Controls.Add(this.btBrowse);
            this.Controls.Add(this.rbActiveDirectory);
            this.Name = "SelectDataStore";
            this.Size = new System.Drawing.Size(360, 248);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
