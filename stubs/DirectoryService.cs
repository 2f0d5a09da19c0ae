// Stand-in for the native directory dialogs (the container browser and the object picker),
// which exist only on Windows: plain dialogs listing the domain's containers, or its users, read
// from the directory that RootDSE names.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;

namespace ElreVan.DirectoryService
{
    /// <summary>
    /// A list of directory objects (distinguished names shown, ADsPaths kept) with OK and Cancel.
    /// </summary>
    public class DirectoryListDialog : Form
    {
        public ListBox lbEntries = new ListBox();
        public Button btOK = new Button();
        private readonly List<string> paths = new List<string>();

        public DirectoryListDialog(string caption, string title, string filter)
        {
            Text = string.IsNullOrEmpty(title) ? caption : title;
            ClientSize = new System.Drawing.Size(420, 320);
            StartPosition = FormStartPosition.CenterParent;
            Label lbCaption = new Label { Text = caption, Location = new System.Drawing.Point(8, 8), AutoSize = true };
            lbEntries.SetBounds(8, 30, 404, 250);
            btOK.Text = "OK";
            btOK.DialogResult = DialogResult.OK;
            btOK.SetBounds(256, 288, 75, 23);
            Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btCancel.SetBounds(337, 288, 75, 23);
            Controls.AddRange(new Control[] { lbCaption, lbEntries, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;

            string domainDN;
            using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
            {
                domainDN = rootDse.Properties["defaultNamingContext"].Value.ToString();
            }
            string prefix = "LDAP://" + ElreVan.Utilities.ActiveDirectoryUtility.GetDomainNameFromDN(domainDN) + "/";
            using (DirectoryEntry domain = new DirectoryEntry(prefix + domainDN))
            using (DirectorySearcher searcher = new DirectorySearcher(domain, filter, new[] { "distinguishedName" }))
            {
                // In tree order: the domain first, each container before what it holds.
                foreach (string dn in searcher.FindAll().Cast<SearchResult>()
                    .Select(result => result.Properties["distinguishedName"][0].ToString())
                    .OrderBy(dn => string.Join(",", dn.Split(',').Reverse()), StringComparer.OrdinalIgnoreCase))
                {
                    lbEntries.Items.Add(dn);
                    paths.Add(prefix + dn);
                }
            }
        }

        public string SelectedPath
        {
            get { return lbEntries.SelectedIndex < 0 ? string.Empty : paths[lbEntries.SelectedIndex]; }
        }
    }

    public class DsBrowseContainer
    {
        /// <summary>
        /// The ADsPath of the container picked in the whole domain, or "" when cancelled.
        /// </summary>
        public string Browse(string caption, string title)
        {
            using (DirectoryListDialog dialog = new DirectoryListDialog(caption, title,
                "(|(objectClass=domainDNS)(objectClass=organizationalUnit)(objectClass=container))"))
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
            }
        }
    }

    public class DSObjectPicker
    {
        public enum ScopeFilter
        {
            Domain
        }

        public class DSObject
        {
            public string ADsPath;
        }

        public bool MultiSelect;
        public List<DSObject> SelectedObject;

        public void SetScope(ScopeFilter scope)
        {
        }

        /// <summary>
        /// Lists the domain's users; SelectedObject holds the one picked, or stays null.
        /// </summary>
        public void Show(IntPtr owner)
        {
            using (DirectoryListDialog dialog = new DirectoryListDialog("Select a user", "Select User",
                "(&(objectClass=user)(!(objectClass=computer)))"))
            {
                if (dialog.ShowDialog() == DialogResult.OK && dialog.SelectedPath.Length > 0)
                {
                    SelectedObject = new List<DSObject> { new DSObject { ADsPath = dialog.SelectedPath } };
                }
            }
        }
    }
}
