/*
 * Runs a delegate on the thread that owns a control: from another thread it queues the delegate
 * with BeginInvoke and returns without waiting; otherwise it runs it at once.
 */
using System;
using System.Windows.Forms;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    public static class ControlExtensions
    {
        public static void SafeUICall(this Control control, Action codeToExecute)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            if (codeToExecute == null)
            {
                throw new ArgumentNullException(nameof(codeToExecute));
            }

            // A disposed control has no window to marshal to, so the call is dropped without
            // running the delegate.
            if (control.IsDisposed)
            {
                return;
            }

            if (control.InvokeRequired)
            {
                control.BeginInvoke(codeToExecute);
            }
            else
            {
                codeToExecute.Invoke();
            }
        }
    }
}
