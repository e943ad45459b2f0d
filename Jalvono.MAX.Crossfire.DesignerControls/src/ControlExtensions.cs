/*
 * Runs an action on a control's UI thread, skipping null or disposed controls and queuing
 * cross-thread calls asynchronously instead of running them inline.
 */
using System;
using System.Windows.Forms;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    static class ControlExtensions
    {
        public static void SafeUICall(this Control control, Action codeToExecute)
        {
            if (control == null || control.IsDisposed)
                return;

            if (control.InvokeRequired)
            {
                control.BeginInvoke(codeToExecute);
                return;
            }

            codeToExecute();
        }
    }
}
