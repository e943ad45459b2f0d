/*
 * Extension methods that run a delegate against a WinForms control on its UI thread, marshalling
 * the call when made from another thread and skipping the work once the control is disposed.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.Windows.Forms;

    public static class ControlExtensions
    {
        public static void SafeUICall(this Control control, Action codeToExecute)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (codeToExecute == null)
            {
                throw new ArgumentNullException("codeToExecute");
            }

            if (control.IsDisposed)
            {
                return;
            }

            // Off the UI thread the action is queued with BeginInvoke and this method returns
            // before it runs; on the UI thread it runs inline.
            if (control.InvokeRequired)
            {
                control.BeginInvoke(codeToExecute);
            }
            else
            {
                codeToExecute();
            }
        }

        public static T SafeUICall<T>(this Control control, Func<T> codeToExecute)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (codeToExecute == null)
            {
                throw new ArgumentNullException("codeToExecute");
            }

            if (control.IsDisposed)
            {
                return default(T);
            }

            // Unlike the action overload, this waits on Invoke so that the delegate's return value
            // can be handed back, cast to T.
            return control.InvokeRequired ? (T)control.Invoke(codeToExecute) : codeToExecute();
        }
    }
}
