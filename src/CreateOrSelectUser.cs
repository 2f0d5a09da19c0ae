/*
 * Lets an installer choose the account a service will run under: either an existing directory user
 * picked through an object picker, or the container, name and password for a new user. Two radio
 * buttons in separate group boxes switch the mode, record it in serviceLoginUser and enable only
 * the matching inputs. On load the control returns to existing-user mode and fills in a default
 * user container. The host reads the entries through the getters, checks them with
 * ValidateCreateSelectUser, and can call SetServiceAccountPermissions, which checks and grants
 * directory rights for the user last picked with Browse. Several handlers rewrite domainName, so
 * its value follows whichever path was set last.
 */
using ElreVan.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;

namespace InstallWindowsService
{
    /// <summary>
    /// Besides its UI, the control keeps the chosen mode, the picked user's ADs path and a domain
    /// name that the host reads after the user has finished with the page.
    /// </summary>
    public class CreateOrSelectUser : UserControl
    {
        /// <summary>
        /// Tells ValidateCreateSelectUser which set of fields to check; the radio handlers and the
        /// Load handler set it.
        /// </summary>
        ServiceLoginUser serviceLoginUser;
        private IContainer components;
        private RadioButton rbSelectUser;
        private TextBox tbPassword;
        private Label lbPassword;
        private Label lbUserName;
        private Button btBrowse;
        private TextBox tbUserName;
        private Label lbHeader;
        private Panel panel3;
        private Label lbRighsInfo;
        private Label lbCreateuser;
        private TextBox tbRoot;
        private Label lbscope;
        private Button btBrowseScope;
        private TextBox tbCreateUser;
        private RadioButton rbCreateUser;
        private GroupBox gbCreateUser;
        private TextBox tbCreatePassword;
        private Label lbCreatePassword;
        private GroupBox gbSelectUser;
        /// <summary>
        /// Overwritten by InitializeUserContainer, both Browse handlers and
        /// SetServiceAccountPermissions, each from its own ADs path, so it reflects the last of
        /// these to run.
        /// </summary>
        private string domainName = string.Empty;
        private string scopeforInfo = string.Empty;
        /// <summary>
        /// The directory scope on which SetServiceAccountPermissions checks and grants rights; the
        /// host must set it before that call.
        /// </summary>
        private string scopeToSetRights = string.Empty;
        FunctionalMode functionalMode;
        /// <summary>
        /// Filled through a ref argument by the permission check, then passed to
        /// SetADPermissionToUser so only the rights reported as missing are granted.
        /// </summary>
        public List<string> missedPermissions = new List<string>();
        private Label lbNote;
        /// <summary>
        /// Set only by btBrowse_Click, so it stays empty until a user has been picked, whatever the
        /// chosen mode.
        /// </summary>
        private string selectedUserADSPath = string.Empty;
        private Label label1;

        public ServiceLoginUser Serviceloginuser
        {
            get { return serviceLoginUser; }
            set { serviceLoginUser = value; }
        }

        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        /// <summary>
        /// Replaces the whole rights notice, including the [##] marker in its initial text.
        /// </summary>
        public string labelText
        {
            set { lbRighsInfo.Text = value; }
        }

        public string ScopeforInfo
        {
            set { scopeforInfo = value; }
        }

        public string ScopeToSetRights
        {
            set { scopeToSetRights = value; }
        }

        public FunctionalMode FunctionalMode
        {
            set { functionalMode = value; }
        }

        public CreateOrSelectUser()
        {
            Tracer.LogEntrace();
            InitializeComponent();
            Tracer.LogExit();
        }

        /// <summary>
        /// The found container's display name goes into the Text and its ADs path into the Tag,
        /// which GetCreateRootADsPath later returns; the domain name comes from the DN taken out of
        /// that path.
        /// </summary>
        private void InitializeUserContainer()
        {
            Tracer.LogEntrace();
            string rootName = string.Empty;
            string rootADsPath = string.Empty;
            DataManagement.FindUserContainer(ref rootName, ref rootADsPath);
            tbRoot.Text = rootName;
            tbRoot.Tag = rootADsPath;
            domainName = ActiveDirectoryUtility.GetDomainNameFromDN(ActiveDirectoryUtility.GetDNFromLDAPPath(rootADsPath, null, null));
            Tracer.LogExit();
        }

        /// <summary>
        /// Sets the select-user state without touching serviceLoginUser; the Load handler sets that
        /// field itself, since this line raises CheckedChanged only if the button was not already
        /// checked.
        /// </summary>
        public void ResetAllControls()
        {
            Tracer.LogEntrace();
            rbSelectUser.Checked = true;
            lbUserName.Enabled = true;
            tbUserName.Enabled = true;
            lbPassword.Enabled = true;
            tbPassword.Enabled = true;
            btBrowse.Enabled = true;
            rbCreateUser.Checked = false;
            lbscope.Enabled = false;
            lbCreateuser.Enabled = false;
            lbCreatePassword.Enabled = false;
            tbRoot.Enabled = false;
            tbCreateUser.Enabled = false;
            tbCreatePassword.Enabled = false;
            btBrowseScope.Enabled = false;
            Tracer.LogExit();
        }

        /// <summary>
        /// The two radio buttons sit in different group boxes, so WinForms does not make them
        /// exclusive; each handler unchecks the other. That raises the other handler, whose branch
        /// is then skipped because its button is no longer checked.
        /// </summary>
        private void rbSelectUser_CheckedChanged(object sender, EventArgs e)
        {
            Tracer.LogEntrace();
            if (rbSelectUser.Checked == true)
            {
                serviceLoginUser = ServiceLoginUser.ExistingUser;
                lbUserName.Enabled = true;
                tbUserName.Enabled = true;
                lbPassword.Enabled = true;
                tbPassword.Enabled = true;
                btBrowse.Enabled = true;
                
                lbscope.Enabled = false;
                lbCreateuser.Enabled = false;
                lbCreatePassword.Enabled = false;
                tbRoot.Enabled = false;
                tbCreateUser.Enabled = false;
                tbCreatePassword.Enabled = false;
                btBrowseScope.Enabled = false;
                rbCreateUser.Checked = false;

                
            }
            Tracer.LogExit();
        }

        private void rbCreateUser_CheckedChanged(object sender, EventArgs e)
        {
            Tracer.LogEntrace();
            if (rbCreateUser.Checked == true)
            {
                serviceLoginUser = ServiceLoginUser.NewUser;
                lbUserName.Enabled = false;
                tbUserName.Enabled = false;
                lbPassword.Enabled = false;
                tbPassword.Enabled = false;
                btBrowse.Enabled = false;
                lbscope.Enabled = true;
                lbCreateuser.Enabled = true;
                lbCreatePassword.Enabled = true;
                tbRoot.Enabled = true;
                tbCreateUser.Enabled = true;
                tbCreatePassword.Enabled = true;
                btBrowseScope.Enabled = true;
                rbSelectUser.Checked = false;

                
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Checks only that the fields for the current mode are non-empty, not that the picked
        /// user's path or the container path is set; both modes report the same message on failure.
        /// </summary>
        public bool ValidateCreateSelectUser(out string message)
        {
            Tracer.LogEntrace();
            bool usersValidated = true;
            message = string.Empty;
            if (serviceLoginUser == ServiceLoginUser.ExistingUser)
            {
                if (string.IsNullOrEmpty(SelectedUserName) || string.IsNullOrEmpty(GetSelectedUsersPassword()))
                {
                    message = Constants.ErrMissingUserInfo;
                    usersValidated = false;
                }                
            }
            else
            {
                if (string.IsNullOrEmpty(GetCreateRootName()) || string.IsNullOrEmpty(GetCreateUserName()) || string.IsNullOrEmpty(GetCreateUserPassword()))
                {
                    message = Constants.ErrMissingUserInfo;
                    usersValidated = false;
                }
            }
            Tracer.LogExit(usersValidated);
            return usersValidated;
        }

        /// <summary>
        /// Set Service Account Permissions
        /// </summary>
        public bool SetServiceAccountPermissions()
        {
            bool isPermissionSet = false;
            domainName = ActiveDirectoryUtility.GetDomainNameFromDN(ActiveDirectoryUtility.GetDNFromLDAPPath(selectedUserADSPath, null, null));
            Tracer.Log(Constants.TracerSetSvcAccntPermissions, domainName);
            // If the user already holds every required right on the scope, nothing is written and
            // the method reports success.
            if (!SecurityOperation.IsUserHaveRequiredPermissionToInstall(scopeToSetRights, selectedUserADSPath,ref missedPermissions))
            {
                Exception executionException;
                if (!SecurityOperation.SetADPermissionToUser(selectedUserADSPath, scopeToSetRights, missedPermissions, out executionException))
                {
                    // A directory COM error is shown as an access message at Information level,
                    // and any other failure as its own message at Error level; both paths return
                    // false.
                    if (executionException is DirectoryServicesCOMException)
                    {
                        MessageBox.Show(Constants.UnAuthorizedAccess, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return isPermissionSet;
                    }
                    else
                    {
                        MessageBox.Show(executionException.Message, Constants.ElreVanPasswordResetSuite, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                isPermissionSet = true;
                Tracer.Log(Constants.TracerPermissionsSet);
            }
            else
            {
                isPermissionSet = true;
                Tracer.Log(Constants.TracerEnoughPermissionsExist);
            }

            return isPermissionSet;
        }
        
        private void btBrowse_Click(object sender, EventArgs e)
        {
            Tracer.LogEntrace();
            ElreVan.DirectoryService.DSObjectPicker objectPicker = new ElreVan.DirectoryService.DSObjectPicker();
            objectPicker.MultiSelect = false;
            objectPicker.SetScope(ElreVan.DirectoryService.DSObjectPicker.ScopeFilter.Domain);
            // The picker opens with this control's window handle as its owner; only one object in
            // the domain scope can be chosen.
            objectPicker.Show(this.Handle);
            // If the picker comes back with nothing selected, the previous name, Tag, path and
            // domain are kept as they were.
            if (objectPicker.SelectedObject != null && objectPicker.SelectedObject.Count > 0)
            {
                selectedUserADSPath = objectPicker.SelectedObject[0].ADsPath;
                string userName = DataManagement.GetAttributeValue(objectPicker.SelectedObject[0].ADsPath, ElreVan.Utilities.Constants.samAccountName);

                // The "log on as a service" right is granted as soon as a user is picked, before
                // validation or before the password is typed, in the picked user's domain.
                domainName = ActiveDirectoryUtility.GetDomainNameFromDN(ActiveDirectoryUtility.GetDNFromLDAPPath(selectedUserADSPath, null, null));
                DataManagement.SetLogOnAsAService(domainName, userName);

                // The Text shows the sAMAccountName, while the Tag keeps the same ADs path that is
                // stored in selectedUserADSPath.
                tbUserName.Text = userName;
                tbUserName.Tag = objectPicker.SelectedObject[0].ADsPath;
                Tracer.Log(Constants.TracerSelectedUser, userName, tbUserName.Tag);
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// The container's ADs path goes into the Tag for GetCreateRootADsPath, and its
        /// distinguishedName, read through a DirectoryEntry, is what the read-only box shows.
        /// </summary>
        private void btBrowseScope_Click(object sender, EventArgs e)
        {
            Tracer.LogEntrace();
            ElreVan.DirectoryService.DsBrowseContainer containerBrowser = new ElreVan.DirectoryService.DsBrowseContainer();
            string adispath = containerBrowser.Browse(Constants.SelectTheContainerForUser, "");
            domainName = ActiveDirectoryUtility.GetDomainNameFromDN(ActiveDirectoryUtility.GetDNFromLDAPPath(adispath, null, null));
            tbRoot.Tag = adispath;
            using (DirectoryEntry container = new DirectoryEntry(adispath))
                tbRoot.Text = container.Properties[ElreVan.Utilities.Constants.distinguishedName].Value.ToString();
            Tracer.LogExit();
        }

        public string SelectedUserName
        {
            get
            {
                Tracer.LogEntrace();
                Tracer.LogExit(tbUserName.Text);
                return tbUserName.Text;
            }
            // Writes only the visible name; the Tag and selectedUserADSPath keep whatever the last
            // Browse stored.
            set { tbUserName.Text = value; }
        }

        public string selectedUserPassword
        {
            get { return tbPassword.Text; }
            set { tbPassword.Text = value; }
        }

        /// <summary>
        /// The Tag is set only by btBrowse_Click, so this needs a user to have been picked first.
        /// </summary>
        public string GetSelectedUsersADsPath()
        {
            Tracer.LogEntrace();
            Tracer.LogExit(tbUserName.Tag);
            return tbUserName.Tag.ToString();
        }

        /// <summary>
        /// LogExit is called without the value here, unlike the name getters, so the password text
        /// is not handed to the tracer.
        /// </summary>
        public string GetSelectedUsersPassword()
        {
            Tracer.LogEntrace();
            Tracer.LogExit();
            return tbPassword.Text;
        }

        public string GetCreateRootName()
        {
            Tracer.LogEntrace();
            Tracer.LogExit(tbRoot.Text);
            return tbRoot.Text;
        }

        /// <summary>
        /// The Tag is filled by the Load handler's container lookup and replaced by
        /// btBrowseScope_Click.
        /// </summary>
        public string GetCreateRootADsPath()
        {
            Tracer.LogEntrace();
            Tracer.LogExit(tbRoot.Tag);
            return tbRoot.Tag.ToString();
        }

        public string GetCreateUserName()
        {
            Tracer.LogEntrace();
            Tracer.LogExit(tbCreateUser.Text);
            return tbCreateUser.Text;
        }

        public string GetCreateUserPassword()
        {
            Tracer.LogEntrace();
            Tracer.LogExit();
            return tbCreatePassword.Text;
        }

        /// <summary>
        /// Order matters: the reset sets the radio state first, the mode is then recorded
        /// explicitly, and the default container is looked up last, which also sets domainName.
        /// </summary>
        private void CreateOrSelectUser_Load(object sender, EventArgs e)
        {
            Tracer.LogEntrace();
            ResetAllControls();
            serviceLoginUser = ServiceLoginUser.ExistingUser;
            InitializeUserContainer();
            Tracer.LogExit();
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the two group boxes, each with its own radio button, and wires the radio, Browse
        /// and Load handlers that drive the logic above.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbSelectUser = new System.Windows.Forms.RadioButton();
            this.lbHeader = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbUserName = new System.Windows.Forms.Label();
            this.btBrowse = new System.Windows.Forms.Button();
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.lbNote = new System.Windows.Forms.Label();
            this.gbCreateUser = new System.Windows.Forms.GroupBox();
            this.tbCreatePassword = new System.Windows.Forms.TextBox();
            this.rbCreateUser = new System.Windows.Forms.RadioButton();
            this.lbCreatePassword = new System.Windows.Forms.Label();
            this.lbCreateuser = new System.Windows.Forms.Label();
            this.lbscope = new System.Windows.Forms.Label();
            this.tbRoot = new System.Windows.Forms.TextBox();
            this.btBrowseScope = new System.Windows.Forms.Button();
            this.tbCreateUser = new System.Windows.Forms.TextBox();
            this.gbSelectUser = new System.Windows.Forms.GroupBox();
            this.lbRighsInfo = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.gbCreateUser.SuspendLayout();
            this.gbSelectUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbSelectUser
            // 
            this.rbSelectUser.AutoSize = true;
            this.rbSelectUser.Checked = true;
            this.rbSelectUser.Location = new System.Drawing.Point(6, -2);
            this.rbSelectUser.Name = "rbSelectUser";
            this.rbSelectUser.Size = new System.Drawing.Size(80, 17);
            this.rbSelectUser.TabIndex = 3;
            this.rbSelectUser.TabStop = true;
            this.rbSelectUser.Text = "Select User";
            this.rbSelectUser.UseVisualStyleBackColor = true;
            this.rbSelectUser.CheckedChanged += new System.EventHandler(this.rbSelectUser_CheckedChanged);
            // 
            // lbHeader
            // 
            this.lbHeader.AutoSize = true;
            this.lbHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbHeader.Location = new System.Drawing.Point(6, 5);
            this.lbHeader.Name = "lbHeader";
            this.lbHeader.Size = new System.Drawing.Size(272, 26);
            this.lbHeader.TabIndex = 0;
            this.lbHeader.Text = "Select user or create user for ElreVan Service.";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(82, 42);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(182, 20);
            this.tbPassword.TabIndex = 8;
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(13, 45);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(56, 13);
            this.lbPassword.TabIndex = 7;
            this.lbPassword.Text = "Password";
            // 
            // lbUserName
            // 
            this.lbUserName.AutoSize = true;
            this.lbUserName.Location = new System.Drawing.Point(13, 22);
            this.lbUserName.Name = "lbUserName";
            this.lbUserName.Size = new System.Drawing.Size(63, 13);
            this.lbUserName.TabIndex = 4;
            this.lbUserName.Text = "User Name";
            // 
            // btBrowse
            // 
            this.btBrowse.Image = global::InstallWindowsService.Properties.Resources.browse;
            this.btBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBrowse.Location = new System.Drawing.Point(270, 16);
            this.btBrowse.Name = "btBrowse";
            this.btBrowse.Size = new System.Drawing.Size(75, 23);
            this.btBrowse.TabIndex = 6;
            this.btBrowse.Text = "Browse";
            this.btBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btBrowse.UseVisualStyleBackColor = true;
            this.btBrowse.Click += new System.EventHandler(this.btBrowse_Click);
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(82, 18);
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.ReadOnly = true;
            this.tbUserName.Size = new System.Drawing.Size(182, 20);
            this.tbUserName.TabIndex = 5;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.lbNote);
            this.panel3.Controls.Add(this.gbCreateUser);
            this.panel3.Controls.Add(this.gbSelectUser);
            this.panel3.Controls.Add(this.lbRighsInfo);
            this.panel3.Controls.Add(this.lbHeader);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(391, 312);
            this.panel3.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 284);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(329, 13);
            this.label1.TabIndex = 19;
            this.label1.Text = "You will notice the user has not been configured for \"Log on as a service\" right " +
    " ";
            // 
            // lbNote
            // 
            this.lbNote.AutoSize = true;
            this.lbNote.Location = new System.Drawing.Point(6, 239);
            this.lbNote.Name = "lbNote";
            this.lbNote.Size = new System.Drawing.Size(33, 13);
            this.lbNote.TabIndex = 17;
            this.lbNote.Text = "Note:";
            // 
            // gbCreateUser
            // 
            this.gbCreateUser.Controls.Add(this.tbCreatePassword);
            this.gbCreateUser.Controls.Add(this.rbCreateUser);
            this.gbCreateUser.Controls.Add(this.lbCreatePassword);
            this.gbCreateUser.Controls.Add(this.lbCreateuser);
            this.gbCreateUser.Controls.Add(this.lbscope);
            this.gbCreateUser.Controls.Add(this.tbRoot);
            this.gbCreateUser.Controls.Add(this.btBrowseScope);
            this.gbCreateUser.Controls.Add(this.tbCreateUser);
            this.gbCreateUser.Location = new System.Drawing.Point(8, 128);
            this.gbCreateUser.Name = "gbCreateUser";
            this.gbCreateUser.Size = new System.Drawing.Size(357, 108);
            this.gbCreateUser.TabIndex = 10;
            this.gbCreateUser.TabStop = false;
            // 
            // tbCreatePassword
            // 
            this.tbCreatePassword.Location = new System.Drawing.Point(82, 71);
            this.tbCreatePassword.Name = "tbCreatePassword";
            this.tbCreatePassword.Size = new System.Drawing.Size(182, 20);
            this.tbCreatePassword.TabIndex = 16;
            this.tbCreatePassword.UseSystemPasswordChar = true;
            // 
            // rbCreateUser
            // 
            this.rbCreateUser.AutoSize = true;
            this.rbCreateUser.Location = new System.Drawing.Point(6, -2);
            this.rbCreateUser.Name = "rbCreateUser";
            this.rbCreateUser.Size = new System.Drawing.Size(188, 17);
            this.rbCreateUser.TabIndex = 9;
            this.rbCreateUser.Text = "Create User on the selected domain";
            this.rbCreateUser.UseVisualStyleBackColor = true;
            this.rbCreateUser.CheckedChanged += new System.EventHandler(this.rbCreateUser_CheckedChanged);
            // 
            // lbCreatePassword
            // 
            this.lbCreatePassword.AutoSize = true;
            this.lbCreatePassword.Location = new System.Drawing.Point(13, 74);
            this.lbCreatePassword.Name = "lbCreatePassword";
            this.lbCreatePassword.Size = new System.Drawing.Size(56, 13);
            this.lbCreatePassword.TabIndex = 15;
            this.lbCreatePassword.Text = "Password";
            // 
            // lbCreateuser
            // 
            this.lbCreateuser.AutoSize = true;
            this.lbCreateuser.Location = new System.Drawing.Point(13, 48);
            this.lbCreateuser.Name = "lbCreateuser";
            this.lbCreateuser.Size = new System.Drawing.Size(63, 13);
            this.lbCreateuser.TabIndex = 13;
            this.lbCreateuser.Text = "User Name";
            // 
            // lbscope
            // 
            this.lbscope.AutoSize = true;
            this.lbscope.Location = new System.Drawing.Point(13, 26);
            this.lbscope.Name = "lbscope";
            this.lbscope.Size = new System.Drawing.Size(33, 13);
            this.lbscope.TabIndex = 10;
            this.lbscope.Text = "Scope";
            // 
            // tbRoot
            // 
            this.tbRoot.Location = new System.Drawing.Point(82, 19);
            this.tbRoot.Name = "tbRoot";
            this.tbRoot.ReadOnly = true;
            this.tbRoot.Size = new System.Drawing.Size(182, 20);
            this.tbRoot.TabIndex = 11;
            // 
            // btBrowseScope
            // 
            this.btBrowseScope.Image = global::InstallWindowsService.Properties.Resources.browse;
            this.btBrowseScope.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBrowseScope.Location = new System.Drawing.Point(270, 16);
            this.btBrowseScope.Name = "btBrowseScope";
            this.btBrowseScope.Size = new System.Drawing.Size(75, 23);
            this.btBrowseScope.TabIndex = 12;
            this.btBrowseScope.Text = "Browse";
            this.btBrowseScope.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btBrowseScope.UseVisualStyleBackColor = true;
            this.btBrowseScope.Click += new System.EventHandler(this.btBrowseScope_Click);
            // 
            // tbCreateUser
            // 
            this.tbCreateUser.Location = new System.Drawing.Point(82, 45);
            this.tbCreateUser.Name = "tbCreateUser";
            this.tbCreateUser.Size = new System.Drawing.Size(182, 20);
            this.tbCreateUser.TabIndex = 14;
            // 
            // gbSelectUser
            // 
            this.gbSelectUser.Controls.Add(this.tbUserName);
            this.gbSelectUser.Controls.Add(this.lbUserName);
            this.gbSelectUser.Controls.Add(this.tbPassword);
            this.gbSelectUser.Controls.Add(this.rbSelectUser);
            this.gbSelectUser.Controls.Add(this.lbPassword);
            this.gbSelectUser.Controls.Add(this.btBrowse);
            this.gbSelectUser.Location = new System.Drawing.Point(8, 45);
            this.gbSelectUser.Name = "gbSelectUser";
            this.gbSelectUser.Size = new System.Drawing.Size(357, 77);
            this.gbSelectUser.TabIndex = 2;
            this.gbSelectUser.TabStop = false;
            // 
            // lbRighsInfo
            // 
            this.lbRighsInfo.AutoSize = true;
            this.lbRighsInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbRighsInfo.Location = new System.Drawing.Point(6, 254);
            this.lbRighsInfo.Name = "lbRighsInfo";
            this.lbRighsInfo.Size = new System.Drawing.Size(378, 26);
            this.lbRighsInfo.TabIndex = 18;
            this.lbRighsInfo.Text = "The right to log on as a service is required for [##].\r\n[ElreVan Account Unlock serv" +
    "ice] and User Password Reset Suite Web Site running in this computer to function" +
    " properly.";
            // 
            // CreateOrSelectUser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Name = "CreateOrSelectUser";
            this.Size = new System.Drawing.Size(391, 312);
            this.Load += new System.EventHandler(this.CreateOrSelectUser_Load);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.gbCreateUser.ResumeLayout(false);
            this.gbCreateUser.PerformLayout();
            this.gbSelectUser.ResumeLayout(false);
            this.gbSelectUser.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
