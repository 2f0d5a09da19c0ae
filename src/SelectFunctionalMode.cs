/*
 * Offers three checkboxes for the user interfaces to install and turns the checked ones into one
 * integer feature code. Each checkbox's Checked state is also exposed as a read-write property, so
 * callers can preset or read the choices. SelectedFeatures reads the same boxes to build the code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UserPasswordSelfServiceCommon;
using System.Runtime.CompilerServices;

namespace InstallWindowsService
{
    public partial class SelectFunctionalMode : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbHelpDesk;
        private System.Windows.Forms.CheckBox cbSelfService;
        private System.Windows.Forms.Label lbFunctionalMode;
        private System.Windows.Forms.CheckBox cbSelfUpdate;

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
            this.cbHelpDesk = new System.Windows.Forms.CheckBox();
            this.cbSelfService = new System.Windows.Forms.CheckBox();
            this.lbFunctionalMode = new System.Windows.Forms.Label();
            this.cbSelfUpdate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbHelpDesk
            // 
            this.cbHelpDesk.AutoSize = true;
            this.cbHelpDesk.Location = new System.Drawing.Point(12, 51);
            this.cbHelpDesk.Name = "cbHelpDesk";
            this.cbHelpDesk.Size = new System.Drawing.Size(73, 17);
            this.cbHelpDesk.TabIndex = 2;
            this.cbHelpDesk.Text = "Helpdesk";
            this.cbHelpDesk.UseVisualStyleBackColor = true;
            // 
            // cbSelfService
            // 
            this.cbSelfService.AutoSize = true;
            this.cbSelfService.Location = new System.Drawing.Point(12, 24);
            this.cbSelfService.Name = "cbSelfService";
            this.cbSelfService.Size = new System.Drawing.Size(80, 17);
            this.cbSelfService.TabIndex = 1;
            this.cbSelfService.Text = "SelfService";
            this.cbSelfService.UseVisualStyleBackColor = true;
            // 
            // lbFunctionalMode
            // 
            this.lbFunctionalMode.AutoSize = true;
            this.lbFunctionalMode.Location = new System.Drawing.Point(3, 4);
            this.lbFunctionalMode.Name = "lbFunctionalMode";
            this.lbFunctionalMode.Size = new System.Drawing.Size(137, 13);
            this.lbFunctionalMode.TabIndex = 0;
            this.lbFunctionalMode.Text = "Please select user interfaces to install:";
            // 
            // cbSelfUpdate
            // 
            this.cbSelfUpdate.AutoSize = true;
            this.cbSelfUpdate.Location = new System.Drawing.Point(12, 79);
            this.cbSelfUpdate.Name = "cbSelfUpdate";
            this.cbSelfUpdate.Size = new System.Drawing.Size(79, 17);
            this.cbSelfUpdate.TabIndex = 3;
            this.cbSelfUpdate.Text = "SelfUpdate";
            this.cbSelfUpdate.UseVisualStyleBackColor = true;
            // 
            // SelectFunctionalMode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbSelfUpdate);
            this.Controls.Add(this.cbHelpDesk);
            this.Controls.Add(this.cbSelfService);
            this.Controls.Add(this.lbFunctionalMode);
            this.Name = "SelectFunctionalMode";
            this.Size = new System.Drawing.Size(272, 99);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        public SelectFunctionalMode()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Reads and writes the Helpdesk checkbox directly, so setting it changes what
        /// SelectedFeatures returns.
        /// </summary>
        public bool cbHepdeskChecked
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return this.cbHelpDesk.Checked; }
            [MethodImpl(MethodImplOptions.NoInlining)] 
            set { this.cbHelpDesk.Checked = value; }
        }

        public bool cbSelfserviceChecked
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return this.cbSelfService.Checked; }
            [MethodImpl(MethodImplOptions.NoInlining)] 
            set { this.cbSelfService.Checked = value; }
        }
        public bool cbSelfUpdateChecked
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return this.cbSelfUpdate.Checked; }
            [MethodImpl(MethodImplOptions.NoInlining)] 
            set { this.cbSelfUpdate.Checked = value; }
        }

        /// <summary>
        /// Built on each read rather than cached, so it reflects the boxes' current state.
        /// </summary>
        public int SelectedFeatures
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get
            {
                // Starts at zero, so with no box checked the result is 0.
                int SelectedFeatures = 0;
                // Each checked box adds the FunctionalMode value whose member name equals the
                // box's Text. The Text strings set in InitializeComponent must therefore match the
                // enum names exactly, including case, or Enum.Parse throws. The sum works as a
                // flag combination only when the member values share no bits.
                SelectedFeatures += this.cbSelfService.Checked == true ? (int)Enum.Parse(typeof(FunctionalMode), this.cbSelfService.Text) : 0;
                SelectedFeatures += this.cbHelpDesk.Checked == true ? (int)Enum.Parse(typeof(FunctionalMode), this.cbHelpDesk.Text) : 0;
                SelectedFeatures += this.cbSelfUpdate.Checked == true ? (int)Enum.Parse(typeof(FunctionalMode), this.cbSelfUpdate.Text) : 0;
                return SelectedFeatures;
            }
        }
    }
}
