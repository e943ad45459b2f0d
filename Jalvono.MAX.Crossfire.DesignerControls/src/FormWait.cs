/*
 * Shows a small fixed-size wait window with a status message, positioned over a control, owned by
 * a window, or free. A control the window is shown over is disabled while it is visible, and its
 * earlier enabled state is restored on close. SetStatus routes through SafeUICall to the matching
 * Show overload, then pumps messages so the text paints during long work.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Jalvono.MAX.Common.Data.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    /// <summary>
    /// Small wait window that displays a status message.
    /// </summary>
    public class FormWait : BaseForm, IDisplayStatus
    {
        private Control attachedControl;
        private IWin32Window attachedWindow;
        private IContainer components;
        private Label lblMessage;

        /// <summary>
        /// Enabled state of the attached control before the first Show over it.
        /// </summary>
        private bool origCtrlEnabled = true;

        public FormWait()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        public void Show(string message, Control ctrl)
        {
            Message = message;
            attachedControl = ctrl;

            // Width is the label width plus 40 pixels, so a 148-pixel label gives 188.
            Width = lblMessage.Width + 40;

            // Half of the control's left edge plus its width, minus half the window width: X=0,
            // width 400 and a 188-pixel window give 106. The point is 20 pixels down and is
            // converted to screen coordinates.
            int x = (attachedControl.Location.X + ctrl.Width) / 2 - Width / 2;
            int y = 20;
            Location = attachedControl.PointToScreen(new Point(x, y));

            // Only the first show records and disables the control, so repeated calls do not
            // overwrite the saved state with false.
            if (!Visible)
            {
                Show(ctrl);
                origCtrlEnabled = attachedControl.Enabled;
                attachedControl.Enabled = false;
            }
            // Repaints immediately so the new message shows while the UI thread stays busy.
            Refresh();
        }

        public void CloseWindow()
        {
            Close();
        }

        public void Show(string message)
        {
            Message = message;
            Width = lblMessage.Width + 40;

            if (!Visible)
            {
                // Shown without an owner; the location stays unchanged because StartPosition is
                // Manual.
                Show();
            }
            Refresh();
        }

        public void Show(IWin32Window owner, string message, bool explicitlyCenterToParent)
        {
            Message = message;
            Width = lblMessage.Width + 40;

            if (!Visible)
            {
                Show(owner);
                // Centering happens only on the first show and only when requested.
                if (explicitlyCenterToParent)
                {
                    CenterToParent();
                }
            }
        }

        public void Show(IWin32Window owner, string message)
        {
            Show(owner, message, false);
        }

        private void FormStatus_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (attachedControl != null)
            {
                attachedControl.Enabled = origCtrlEnabled;
            }
        }

        #region IDisplayStatus Members

        public void SetStatus(string msg)
        {
            // Prefers the attached control, then the attached window, then no owner.
            this.SafeUICall(
                () =>
                {
                    if (attachedControl != null)
                    {
                        Show(msg, attachedControl);
                    }
                    else if (attachedWindow != null)
                    {
                        Show(attachedWindow, msg);
                    }
                    else
                    {
                        Show(msg);
                    }
                });

            // Processes pending messages so the window can paint while the caller keeps working.
            Application.DoEvents();
        }
        #endregion

        #region Protected/Private Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(20, 28);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(148, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Loading Extened Taxonomy...";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.lblMessage.UseWaitCursor = true;
            // 
            // FormWait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.ClientSize = new System.Drawing.Size(188, 68);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormWait";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.UseWaitCursor = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormStatus_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
