using System;
using System.Threading;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.Controls;
using static ElvaVio.OfficeConnect.Windows.Controls.ControlExtensions;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ProgressClient : IProgressClient
    {
        private readonly ProgressFormWithCancel progressFormWithCancel;

        /// <summary>
        /// Shows the progress form as a modal dialog.
        /// </summary>
        public ProgressClient(CancellationTokenSource cancellationTokenSource)
            : this(showAsModalDialog: true, cancellationTokenSource: cancellationTokenSource)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressClient" /> class.
        /// </summary>
        /// <param name="showAsModalDialog">If true the form is shown as a modal dialog box. False - shown as non-modal.</param>
        /// <param name="cancellationTokenSource">The source that is cancelled when the user cancels the operation.</param>
        public ProgressClient(bool showAsModalDialog, CancellationTokenSource cancellationTokenSource)
        {
            this.progressFormWithCancel = new ProgressFormWithCancel(showAsModalDialog, cancellationTokenSource)
            {
                StartPosition = FormStartPosition.CenterScreen,
            };
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The form is a managed object, so it is released only on explicit disposal and never
            // from a finalizer.
            if (disposing)
            {
                if (this.progressFormWithCancel != null)
                {
                    // Disposal goes through SafeUICall instead of calling Dispose directly,
                    // because this may run on the worker thread while the form belongs to the
                    // interface thread.
                    this.progressFormWithCancel.SafeUICall(this.progressFormWithCancel.Dispose);
                }
            }
        }

        public void Report(ProgressStatus value)
        {
            this.progressFormWithCancel.Report(value);
        }
    }
}
