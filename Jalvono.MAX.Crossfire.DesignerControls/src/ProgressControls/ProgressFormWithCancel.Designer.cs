using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Jalvono.MAX.Common.Resources;
using ElvaVio.Common;

namespace Jalvono.MAX.Crossfire.DesignerControls.ProgressControls
{
    /// <summary>
    /// Modeless progress form with Cancel command
    /// </summary>
    internal class ProgressFormWithCancel : Form, IProgress<ProgressStatus>
    {
        #region Fields
        private readonly bool isModal;
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private IContainer components;
        #endregion

        #region Events / Delegates
        public delegate bool CancelRichFormWait(object sender, EventArgs e);
        public event CancelRichFormWait CancelRichFormWaitHandler;
        #endregion

        #region Constructor

        public ProgressFormWithCancel() : this(false) { }

        public ProgressFormWithCancel(bool isModal)
        {
            this.isModal = isModal;
            InitializeComponent();
        }
        #endregion

        #region Properties

        public CancellationTokenSource CancellationTokenSource
        {
            get { return cancellationTokenSource; }
        }
        #endregion

        #region Methods

        public void Report(ProgressStatus value)
        {
            if (CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            this.SafeUICall(() => Show(value.Message));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                cancellationTokenSource?.Dispose();

                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            if (CancelRichFormWaitHandler != null && !CancelRichFormWaitHandler(sender, e))
            {
                return;
            }

            CancellationTokenSource.Cancel();
            Show(Strings.Canceling);

            cancelButton.Enabled = false;
        }

        private void Show(string message)
        {
            if (IsDisposed)
            {
                return;
            }

            progressLabel.Text = message;

            if (!Visible && !isModal)
            {
                base.Show();
            }

            Refresh();
        }
        #endregion

        #region Designer generated code

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ProgressFormWithCancel));
            progressBar = new ProgressBar();
            cancelButton = new Button();
            lblStepCount = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            progressLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // progressBar
            // 
            resources.ApplyResources(progressBar, "progressBar");
            progressBar.Name = "progressBar";
            progressBar.Step = 1;
            progressBar.Style = ProgressBarStyle.Marquee;
            // 
            // cancelButton
            // 
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += OnCancelButtonClick;
            // 
            // lblStepCount
            // 
            resources.ApplyResources(lblStepCount, "lblStepCount");
            lblStepCount.Name = "lblStepCount";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(progressBar, 0, 0);
            tableLayoutPanel1.Controls.Add(progressLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(cancelButton, 0, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // progressLabel
            // 
            resources.ApplyResources(progressLabel, "progressLabel");
            progressLabel.Name = "progressLabel";
            // 
            // ProgressFormWithCancel
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            CancelButton = cancelButton;
            ControlBox = false;
            Controls.Add(tableLayoutPanel1);
            Controls.Add(lblStepCount);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "ProgressFormWithCancel";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private ProgressBar progressBar;
        private Button cancelButton;
        private Label lblStepCount;
        private TableLayoutPanel tableLayoutPanel1;
        private Label progressLabel;
        #endregion
    }
}
