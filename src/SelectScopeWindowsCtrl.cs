/*
 * Lets the user pick the Active Directory container that scopes the service, limited to the domain
 * this computer belongs to. The text box shows the container's distinguished name, while its Tag
 * holds the LDAP path. The constructor preloads both with the current domain, and the Browse
 * handler replaces both together after the domain check. GetScope returns the DN, GetScopeLDAPPath
 * returns the path, and validateScope checks only the path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.DirectoryServices;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;
using ElreVan.Utilities;
using ElreVan.DirectoryService;
using System.Security.AccessControl;
using System.Security;
using ActiveDs;
using System.Runtime.CompilerServices;
using System.DirectoryServices.ActiveDirectory;

namespace InstallWindowsService
{
    public partial class SelectScopeWindowsCtrl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lbInfo;
        private System.Windows.Forms.TextBox tbScope;
        private System.Windows.Forms.Button btBrowse;
        private System.Windows.Forms.Label lbNote;
                         
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public SelectScopeWindowsCtrl()
        {
            Tracer.LogEntrace();
            InitializeComponent();
            try
            {
                // If the domain cannot be reached, the exception is only logged and both Text and
                // Tag stay empty, so validateScope later returns false.
                using (System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
                using (DirectoryEntry deDomain = domain.GetDirectoryEntry())
                {
                    tbScope.Tag = deDomain.Path;
                    tbScope.Text = deDomain.Properties["distinguishedName"].Value.ToString();
                }

                
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void btBrowse_Click(object sender, EventArgs e)
        {
            Tracer.LogEntrace();

            DsBrowseContainer ctrl = new DsBrowseContainer();
            // The picker's result is used inside the try, so any failure in turning it into a
            // domain DN ends in the catch-all message below.
            string AdPath = ctrl.Browse(Constants.LDAP + Constants.RootDSE, "");
            try
            {
                string selectedDomainDN = ActiveDirectoryUtility.GetDomainDNFromThisDN(ActiveDirectoryUtility.GetDNFromLDAPPath(AdPath, null, null));
                ADSystemInfoClass sysInfo = new ADSystemInfoClass();
                // ADSystemInfo's ComputerName is the distinguished name of the local computer, so
                // this yields the DN of the computer's own domain for the comparison.
                string domainDN = ActiveDirectoryUtility.GetDomainDNFromThisDN(sysInfo.ComputerName);

                // The comparison ignores case, so DC=Corp,DC=Local and dc=corp,dc=local count as
                // the same domain. On a mismatch, Text and Tag keep their previous values.
                if (String.Compare(selectedDomainDN, domainDN, true) == 0)
                {
                    // Tag and Text are updated together so that the path and the displayed DN
                    // always describe the same container.
                    tbScope.Tag = AdPath;
                    using (DirectoryEntry de = new DirectoryEntry(AdPath))
                        tbScope.Text = de.Properties["distinguishedName"].Value.ToString();
                }
                else
                {
                    MessageBox.Show(Constants.FromADC, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                
            }
            catch
            {
                 MessageBox.Show(Constants.WindowsServiceBaseDNButtonClickException, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                 return;
            }
            Tracer.LogExit();
        }


        [MethodImpl(MethodImplOptions.NoInlining)] 
        public string GetScope()
        {
            Tracer.LogEntrace();
            Tracer.LogExit(this.tbScope.Text);
            return this.tbScope.Text;
        }


        [MethodImpl(MethodImplOptions.NoInlining)] 
        public string GetScopeLDAPPath()
        {
            Tracer.LogEntrace();
            Tracer.LogExit(tbScope.Tag);
            return this.tbScope.Tag == null ? string.Empty : this.tbScope.Tag.ToString();
        }


        [MethodImpl(MethodImplOptions.NoInlining)] 
        public bool validateScope()
        {
            Tracer.LogEntrace();
            bool status = true;
            // An empty or missing Tag fails validation; the displayed text is not checked.
            if (String.IsNullOrEmpty(GetScopeLDAPPath())) status = false;
            Tracer.LogExit(status);
            return status;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public void ResetValues()
        {
            // Only the displayed DN is cleared. Tag is left as it is, and both validateScope and
            // GetScopeLDAPPath read Tag.
            this.tbScope.Text = string.Empty;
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
            this.lbNote = new System.Windows.Forms.Label();
            this.lbInfo = new System.Windows.Forms.Label();
            this.tbScope = new System.Windows.Forms.TextBox();
            this.btBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbNote
            // 
            this.lbNote.AutoSize = true;
            this.lbNote.Location = new System.Drawing.Point(3, 56);
            this.lbNote.Name = "lbNote";
            this.lbNote.Size = new System.Drawing.Size(348, 26);
            this.lbNote.TabIndex = 4;
            this.lbNote.Text = "Note: the selected container must belong to the domain\r\nof this computer.";
            // 
            // lbInfo
            // 
            this.lbInfo.AutoSize = true;
            this.lbInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbInfo.Location = new System.Drawing.Point(4, 2);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(226, 13);
            this.lbInfo.TabIndex = 1;
            this.lbInfo.Text = "Select the directory scope for the service:";
            // 
            // tbScope
            // 
            this.tbScope.Location = new System.Drawing.Point(7, 22);
            this.tbScope.Name = "tbScope";
            this.tbScope.ReadOnly = true;
            this.tbScope.Size = new System.Drawing.Size(278, 20);
            this.tbScope.TabIndex = 2;
            // 
            // btBrowse
            // 
            this.btBrowse.Image = global::InstallWindowsService.Properties.Resources.browse;
            this.btBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBrowse.Location = new System.Drawing.Point(291, 20);
            this.btBrowse.Name = "btBrowse";
            this.btBrowse.Size = new System.Drawing.Size(75, 23);
            this.btBrowse.TabIndex = 3;
            this.btBrowse.Text = "Browse...";
            this.btBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btBrowse.UseVisualStyleBackColor = true;
            this.btBrowse.Click += new System.EventHandler(this.btBrowse_Click);
            // 
            // SelectScopeWindowsCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbNote);
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.tbScope);
            this.Controls.Add(this.btBrowse);
            this.Name = "SelectScopeWindowsCtrl";
            this.Size = new System.Drawing.Size(370, 89);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
