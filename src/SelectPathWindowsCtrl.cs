/*
 * Provides a small WinForms control for choosing the installation folder. The constructor fills a
 * read-only text box with a default under Program Files, and the Browse button replaces it with a
 * folder picked in a dialog. GetPath reads the text back, appending the product subfolder when it
 * is missing. The constructor, GetPath and the click handler bracket their work with Tracer entry
 * and exit calls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;
using ElreVan.Utilities;
using UserPasswordSelfServiceCommon;
using UserPasswordSelfServiceInterface;

namespace InstallWindowsService
{
    public class SelectPathWindowsCtrl : UserControl
    {
        #region Properties
        /// <summary>
        /// Written only through FunctionalModeValue, which has no getter; nothing in this control
        /// reads it.
        /// </summary>
        FunctionalMode functionalMode;

        public FunctionalMode FunctionalModeValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.functionalMode = value; }
        }
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SelectPathWindowsCtrl()
        {
            Tracer.LogEntrace();
            // Must run before the next line, because tbPath is created inside InitializeComponent
            // and is null until then.
            InitializeComponent();            
            // Default is <Program Files>\ElreVan\UserPasswordSelfService. In a 32-bit process on
            // 64-bit Windows this resolves to the x86 Program Files folder.
            tbPath.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"ElreVan\UserPasswordSelfService");
            Tracer.LogExit();            
        }        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPath()
        {
            Tracer.LogEntrace();
            string fullPath = string.Empty;
            // Appends the product subfolder unless the text already ends with it. For example
            // "D:\Apps" becomes "D:\Apps\ElreVan\UserPasswordSelfService", while the default
            // passes through unchanged. The match is case-sensitive, a trailing backslash defeats
            // it, and empty text returns empty.
            if (!this.tbPath.Text.EndsWith(@"\UserPasswordSelfService") && !string.IsNullOrEmpty(this.tbPath.Text))
                fullPath = Path.Combine(this.tbPath.Text, @"ElreVan\UserPasswordSelfService");
            else
                fullPath = this.tbPath.Text;
            Tracer.LogExit(fullPath);
            return fullPath;
        }

        #region Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btBrowse_Click(object sender, EventArgs e)
        {
            Tracer.LogEntrace();
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                // The dialog result is not checked. A new dialog's SelectedPath stays empty when
                // the user cancels, so the test below is what keeps the current path on cancel.
                fbd.ShowDialog();
                //Kiem tra co chon thu muc hay chua?
                if (!string.IsNullOrEmpty(fbd.SelectedPath))
                {                
                    // The text box is read-only, so apart from the constructor default this is the
                    // only place the path changes.
                    this.tbPath.Text = fbd.SelectedPath;
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Empty, but InitializeComponent subscribes it to Load, so deleting it also requires
        /// removing that subscription, or the build fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectPathWindowsCtrl_Load(object sender, EventArgs e)
        {
            
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this control, so this branch is skipped and only the
            // base disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.lbInfo = new System.Windows.Forms.Label();
            this.tbPath = new System.Windows.Forms.TextBox();
            this.btBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbInfo
            // 
            this.lbInfo.AutoSize = true;
            this.lbInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbInfo.Location = new System.Drawing.Point(3, 5);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(84, 13);
            this.lbInfo.TabIndex = 1;
            this.lbInfo.Text = "Chọn thư mục cài";
            // 
            // tbPath
            // 
            this.tbPath.Location = new System.Drawing.Point(6, 27);
            this.tbPath.Name = "tbPath";
            this.tbPath.ReadOnly = true;
            this.tbPath.Size = new System.Drawing.Size(280, 20);
            this.tbPath.TabIndex = 2;
            // 
            // btBrowse
            // 
            this.btBrowse.Image = global::InstallWindowsService.Properties.Resources.browse;
            this.btBrowse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btBrowse.Location = new System.Drawing.Point(292, 25);
            this.btBrowse.Name = "btBrowse";
            this.btBrowse.Size = new System.Drawing.Size(75, 23);
            this.btBrowse.TabIndex = 3;
            this.btBrowse.Text = "Chọn";
            this.btBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btBrowse.UseVisualStyleBackColor = true;
            this.btBrowse.Click += new System.EventHandler(this.btBrowse_Click);
            // 
            // SelectPathWindowsCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.tbPath);
            this.Controls.Add(this.btBrowse);
            this.Name = "SelectPathWindowsCtrl";
            this.Size = new System.Drawing.Size(372, 57);
            this.Load += new System.EventHandler(this.SelectPathWindowsCtrl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private TextBox tbPath;
        private Button btBrowse;
        private Label lbInfo;
    }
}
