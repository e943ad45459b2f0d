/*
 * A progress dialog that implements IProgress. Each report is marshalled to the UI thread, shows
 * its message and, for non-modal use, shows the form the first time. The cancel button cancels the
 * supplied token source, after which further reports are ignored so the canceling text stays. The
 * form disposes that token source when it is disposed.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using ElvaVio.Common;

    public partial class ProgressFormWithCancel : Form, IProgress<ProgressStatus>
    {
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly bool isModal;

        public ProgressFormWithCancel(CancellationTokenSource cancellationTokenSource)
            : this(false, cancellationTokenSource)
        {
        }
        
        public ProgressFormWithCancel(bool isModal, CancellationTokenSource cancellationTokenSource)
        {
            this.isModal = isModal;
            this.cancellationTokenSource = cancellationTokenSource;
            this.InitializeComponent();
        }

        public void Report(ProgressStatus value)
        {
            if (!this.cancellationTokenSource.IsCancellationRequested)
            {
                // SafeUICall queues this with BeginInvoke when reporting from a worker thread, so
                // Report does not wait for the label to update.
                this.SafeUICall(() => this.Show(value.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Dispose();
                }

                this.components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            this.cancellationTokenSource.Cancel();
            this.Show(Strings.Canceling);
            this.cancelButton.Enabled = false;
        }

        private void Show(string message)
        {
            if (this.IsDisposed)
            {
                return;
            }

            this.progressLabel.Text = message;
            if (!this.Visible && !this.isModal)
            {
                base.Show(ApplicationMessageBox.DefaultOwner);
            }

            // Refresh paints immediately instead of waiting for a later paint message.
            this.Refresh();
        }
    }
}
