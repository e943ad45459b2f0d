using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Listens to the messages of Excel's main window and raises <see cref="Destroyed"/> when that
    /// window is destroyed (Excel re-creates it, for example when it switches between windowed
    /// modes), so the owner can attach a new listener.
    /// </summary>
    internal sealed class ExcelApplicationWindow : NativeWindow, IDisposable
    {
        private const int WM_DESTROY = 0x0002;

        public ExcelApplicationWindow(_Application application, int id)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            this.Id = id;
            this.AssignHandle(new IntPtr(application.Hwnd));
        }

        public event EventHandler Destroyed;

        /// <summary>
        /// The id the owner gave this listener.
        /// </summary>
        public int Id { get; }

        public void Dispose()
        {
            if (this.Handle != IntPtr.Zero)
            {
                this.ReleaseHandle();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_DESTROY)
            {
                this.ReleaseHandle();
                this.Destroyed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
