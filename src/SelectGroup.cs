/*
 * Lists the domain's groups in a sorted drop-down and reports the picked group's name and
 * objectGUID. SetAlreadyManagedGroup fills the list on its first call. It reads the default naming
 * context from RootDSE, searches that domain for group objects, then selects the group whose name
 * matches the stored settings, ignoring case. Directory errors are only logged, which can leave
 * the list empty or partial. ValidateGroup stays false until a group is selected.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ElreVan.Utilities;
using UserPasswordSelfServiceCommon;
using Constants = UserPasswordSelfServiceCommon.Constants;

namespace InstallWindowsService
{
    /// <summary>
    /// Wizard page for the group whose members the service manages, chosen from the domain's
    /// groups.
    /// </summary>
    public class SelectGroup : UserControl
    {
        private IContainer components = null;
        private Label lbInfo;
        private ComboBox cbGroups;

        /// <summary>
        /// One group of the list: its name, and its objectGUID where the directory gives it.
        /// </summary>
        private class GroupItem
        {
            public string Name;
            public string Guid;
            /// <summary>
            /// The combo box shows and sorts items by this text.
            /// </summary>
            public override string ToString() { return Name; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SelectGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the domain's groups (once) and selects the one the store already manages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAlreadyManagedGroup(DataStoreSettings dataStoreSettings)
        {
            Tracer.LogEntrace(dataStoreSettings.groupName);
            // Items persist between calls, so the directory is searched once; an empty first
            // result is searched again.
            if (cbGroups.Items.Count == 0)
                LoadGroups();
            foreach (GroupItem item in cbGroups.Items)
            {
                // Every match is assigned, so among names equal ignoring case the last in sorted
                // order wins. No match leaves the selection as it was.
                if (string.Equals(item.Name, dataStoreSettings.groupName, StringComparison.OrdinalIgnoreCase))
                    cbGroups.SelectedItem = item;
            }
            Tracer.LogExit(cbGroups.Text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadGroups()
        {
            try
            {
                string domainDN;
                using (DirectoryEntry rootDse = new DirectoryEntry(Constants.LDAP + Constants.RootDSE))
                {
                    // For example "DC=example,DC=com".
                    domainDN = rootDse.Properties["defaultNamingContext"].Value.ToString();
                }
                // That DN gives a path of the LDAP prefix, then "example.com/", then the DN
                // itself.
                using (DirectoryEntry domain = new DirectoryEntry(Constants.LDAP + ActiveDirectoryUtility.GetDomainNameFromDN(domainDN) + "/" + domainDN))
                using (DirectorySearcher searcher = new DirectorySearcher(domain, "(objectClass=group)", new[] { "cn", "objectGUID" }))
                {
                    foreach (SearchResult result in searcher.FindAll())
                    {
                        GroupItem item = new GroupItem();
                        // A result without cn throws here, which ends the listing in the catch
                        // below and keeps the groups already added.
                        item.Name = result.Properties["cn"][0].ToString();
                        // An unreadable GUID gives an empty string for this item only and does not
                        // stop the listing.
                        item.Guid = GetGuid(result);
                        cbGroups.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        private static string GetGuid(SearchResult result)
        {
            try
            {
                // objectGUID is a 16-byte array. ToString gives the hyphenated 8-4-4-4-12 hex
                // form.
                return new Guid((byte[])result.Properties["objectGUID"][0]).ToString();
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                return string.Empty;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidateGroup()
        {
            // DropDownList allows no typed text, so only a matched or picked item counts.
            return cbGroups.SelectedItem != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetGroupName()
        {
            // The as-cast yields null when nothing is selected.
            GroupItem item = cbGroups.SelectedItem as GroupItem;
            return item == null ? string.Empty : item.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetGroupGUID()
        {
            GroupItem item = cbGroups.SelectedItem as GroupItem;
            return item == null ? string.Empty : item.Guid;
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
            this.cbGroups = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // lbInfo
            // 
            this.lbInfo.AutoSize = true;
            this.lbInfo.Location = new System.Drawing.Point(3, 5);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(200, 13);
            this.lbInfo.TabIndex = 0;
            this.lbInfo.Text = "Select the group whose members the service manages:";
            // 
            // cbGroups
            // 
            this.cbGroups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGroups.Location = new System.Drawing.Point(6, 27);
            this.cbGroups.Name = "cbGroups";
            this.cbGroups.Sorted = true;
            this.cbGroups.Size = new System.Drawing.Size(340, 21);
            this.cbGroups.TabIndex = 1;
            // 
            // SelectGroup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.cbGroups);
            this.Name = "SelectGroup";
            this.Size = new System.Drawing.Size(353, 60);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
