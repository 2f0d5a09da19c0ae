/*
 * Hosts the service-install control in a fixed dialog and, before showing it, runs prerequisite
 * checks when the caller chose advanced setup. The caller sets mode and featuresCode after
 * construction and before the form loads, because the Load handler passes both to the embedded
 * control's Initialize. A failed .NET 3.5 or domain check closes the form before Initialize runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ElreVan.Utilities;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;
using WebSiteConfig;
using System.Runtime.CompilerServices;


namespace InstallWindowsService
{
    public partial class InstallWindowsServiceForm : Form
    {
        /// <summary>
        /// Decides whether Load runs the prerequisite checks; only InstallMode.AdvanceSetup does.
        /// </summary>
        public InstallMode mode;
        /// <summary>
        /// Passed unchanged to the embedded control when the form loads.
        /// </summary>
        public int featuresCode;

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public InstallWindowsServiceForm()
        {
            InitializeComponent();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InstallWindowsServiceForm_Load(object sender, EventArgs e)
        {
            Tracer.LogEntrace(mode);
            if (InstallMode.AdvanceSetup == mode)
            {
                if (false == WebConfigIIS.IsDotNet3Point5Installed())
                {
                    MessageBox.Show(Constants.dotNet3pt5NotFound, Constants.JprsPreRequisites, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    this.Close();
                    return;
                }
                // An existing service only produces a warning; the form stays open and setup
                // continues.
                if (SecurityOperation.IsServiceInstalled(Constants.ElreVanPasswordResetSuite) == true)
                {
                    MessageBox.Show(Constants.ServiceAlreadyInstalled, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Tracer.Log("Service already exists");    
                }
                if (false == SecurityOperation.IsDomainExist())
                {
                    MessageBox.Show(Constants.NoActiveDirectory, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Tracer.LogExit("No Domain");
                    this.Close();
                    return;
                }
                
            }
            // Reached in every mode other than AdvanceSetup, and in AdvanceSetup once the .NET and
            // domain checks pass.
            windowsServiceInstallControll1.Initialize(this.featuresCode,this.mode);
            Tracer.LogExit();
        }


        [MethodImpl(MethodImplOptions.NoInlining)] 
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallWindowsServiceForm));
            this.windowsServiceInstallControll1 = new InstallWindowsService.WindowsServiceInstallControll();
            this.SuspendLayout();
            // 
            // windowsServiceInstallControll1
            // 
            this.windowsServiceInstallControll1.BackColor = System.Drawing.SystemColors.Control;
            this.windowsServiceInstallControll1.Domain = "";
            this.windowsServiceInstallControll1.Location = new System.Drawing.Point(12, 12);
            this.windowsServiceInstallControll1.Name = "windowsServiceInstallControll1";
            this.windowsServiceInstallControll1.Password = "";
            this.windowsServiceInstallControll1.Size = new System.Drawing.Size(394, 376);
            this.windowsServiceInstallControll1.TabIndex = 0;
            this.windowsServiceInstallControll1.UserName = "";
            // 
            // InstallWindowsServiceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(415, 387);
            this.Controls.Add(this.windowsServiceInstallControll1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallWindowsServiceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "JiJi Password Reset Suite";
            this.Load += new System.EventHandler(this.InstallWindowsServiceForm_Load);
            this.ResumeLayout(false);

        }

        private WindowsServiceInstallControll windowsServiceInstallControll1;
        private System.ComponentModel.IContainer components;
    }
}
