/*
 * Shows update progress in a modal window with a progress bar and a status label. Show stores the
 * update action and opens the dialog, and OnLoad starts that action. Reports, messages and Close
 * calls from other threads are marshalled onto the form's UI thread. Close sets a flag so that
 * only closes started by the user ask for confirmation.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    public partial class ProgressForm : Form, IProgressReporter
    {
        private Action startUpdate;
        private string applicationName;
        /// <summary>
        /// Set by Close so OnFormClosing knows the close was requested by code and skips the
        /// confirmation prompt.
        /// </summary>
        private bool formClosing;
        private Cursor originalCursor;

        public ProgressForm()
        {
            this.InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.originalCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            // With UpdateManager this is its async update routine, which returns at its first
            // await, so the dialog's message loop keeps running while the download proceeds.
            this.startUpdate?.Invoke();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.CloseReason == CloseReason.UserClosing && !this.formClosing)
            {
                var confirmationMessage = string.Format(CultureInfo.CurrentCulture, Strings.CancelConfirmation, this.applicationName);
                // No is the default button, so pressing Enter keeps the update running; choosing
                // No cancels the close.
                var dialogResult = MessageBox.Show(this, confirmationMessage, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2, 0);

                if (dialogResult == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }

            base.OnFormClosing(e);
        }

        public string ApplicationName
        {
            get
            {
                return this.applicationName;
            }

            set
            {
                this.Text = string.Format(CultureInfo.CurrentCulture, Strings.UpdaterTitleText, value);
                this.applicationName = value;
            }
        }

        public void Close()
        {
            this.formClosing = true;

            if (this.InvokeRequired)
            {
                // When Close is called off the UI thread, as happens after the async update's
                // awaits, the base close is queued onto the UI thread.
                this.BeginInvoke(new Action(() => base.Close()));
            }
            else
            {
                base.Close();
            }
        }

        public void DisplayMessage(string text)
        {
            // Invoke blocks the calling thread until the user dismisses the box, so the update
            // pauses while the message is shown.
            this.Invoke(new Action(() => MessageBox.Show(this, text, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0)));
        }

        public bool DisplayYesNoMessage(string text)
        {
            return (bool)this.Invoke(new Func<bool>(() => { return MessageBox.Show(this, text, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button2, 0) == DialogResult.Yes; }));
        }

        public bool IsAsyncSupported => true;

        public void Report(ProgressStatus value)
        {
            var action = new Action(() =>
            {
                this.progressBar1.Value = value.ProgressPercentage;
                this.statusLabel.Text = value.Message;
            });

            if (this.progressBar1.InvokeRequired)
            {
                this.progressBar1.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        public void Show(Action startUpdate)
        {
            this.startUpdate = startUpdate;

            // ShowDialog blocks until the form closes, so Show returns only after the update ends
            // or the user cancels.
            this.ShowDialog();
        }

        public void OnUpdateCompleted()
        {
            this.Cursor = this.originalCursor;
        }
    }
}
