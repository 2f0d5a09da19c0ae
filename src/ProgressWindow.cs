/*
 * Shows install or update progress as a disabled checklist of step names, a text line and a bar.
 * LoadSteps fills the list; each SetProgress call then sets the text, moves the bar, and ticks or
 * unticks the step with that 1-based number. Step numbers must therefore match the order of the
 * loaded names.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ElreVan.Utilities;

namespace InstallWindowsService
{
    /// <summary>
    /// Shows the install or update steps, the current step's text and a bar that moves forward
    /// with each step and back as rollback undoes them.
    /// </summary>
    public class ProgressWindow : UserControl
    {
        /// <summary>
        /// Designer container, disposed together with the control in Dispose.
        /// </summary>
        private IContainer components = null;
        private Label lbProgress;
        private CheckedListBox clbSteps;
        public ProgressBar ProgressInstallSteps;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressWindow()
        {
            InitializeComponent();
        }

        public string lbCurrentProgressText
        {
            get { return lbProgress.Text; }
            set { lbProgress.Text = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadSteps(string[] steps)
        {
            Tracer.LogEntrace(steps.Length);
            // Clearing first makes each call replace the list, so step numbers always refer to the
            // latest names.
            clbSteps.Items.Clear();
            clbSteps.Items.AddRange(steps);
            Tracer.LogExit();
        }

        /// <summary>
        /// Shows the text and moves the bar to the step, kept within its range; a step going
        /// forward is ticked, one going back unticked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetProgress(string progress, int step, bool forward)
        {
            Tracer.LogEntrace(progress, step, forward);
            lbProgress.Text = progress;
            // Clamped because ProgressBar throws when its value is outside Minimum to Maximum;
            // with Maximum 5, a step of 7 shows 5 and a negative step shows Minimum.
            ProgressInstallSteps.Value = Math.Max(ProgressInstallSteps.Minimum, Math.Min(ProgressInstallSteps.Maximum, step));
            // Steps count from 1, so step 0, or a step past the end of the list, changes only the
            // text and the bar.
            int index = step - 1;
            if (index >= 0 && index < clbSteps.Items.Count)
            {
                clbSteps.SetItemChecked(index, forward);
            }
            Tracer.LogExit();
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
            this.lbProgress = new System.Windows.Forms.Label();
            this.clbSteps = new System.Windows.Forms.CheckedListBox();
            this.ProgressInstallSteps = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // clbSteps
            // 
            this.clbSteps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.clbSteps.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.clbSteps.Enabled = false;
            this.clbSteps.Location = new System.Drawing.Point(6, 6);
            this.clbSteps.Name = "clbSteps";
            this.clbSteps.Size = new System.Drawing.Size(370, 150);
            this.clbSteps.TabIndex = 0;
            // 
            // lbProgress
            // 
            this.lbProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbProgress.Location = new System.Drawing.Point(6, 160);
            this.lbProgress.Name = "lbProgress";
            this.lbProgress.Size = new System.Drawing.Size(370, 40);
            this.lbProgress.TabIndex = 1;
            // 
            // ProgressInstallSteps
            // 
            this.ProgressInstallSteps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressInstallSteps.Location = new System.Drawing.Point(6, 205);
            this.ProgressInstallSteps.Name = "ProgressInstallSteps";
            this.ProgressInstallSteps.Size = new System.Drawing.Size(370, 20);
            this.ProgressInstallSteps.TabIndex = 2;
            // 
            // ProgressWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.clbSteps);
            this.Controls.Add(this.lbProgress);
            this.Controls.Add(this.ProgressInstallSteps);
            this.Name = "ProgressWindow";
            this.Size = new System.Drawing.Size(385, 235);
            this.ResumeLayout(false);
        }
    }
}
