using System;
using System.Runtime.InteropServices;

namespace ElvaVio.Common
{
    /// <summary>
    ///     Subclasses a window with a new Win32 window proc. Able to detect when the client window procedure has attempted to destroy the window.
    /// </summary>
    public class NativeWindowEx : IDisposable
    {
        public delegate int Win32SubClassProc(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData);

        private const int WM_NCDESTROY = 0x0082;
        
        private readonly IntPtr uIdSubclass;

        // The client's window procedure that we want to subclass. This will get called before DefSubclassProc.
        private readonly Win32SubClassProc winProcOuter;

        // Our window procedure that we are going to register with comctl32.
        private readonly Win32SubClassProc winProcInner;
        
        // Keeps track of whether our window proc should do any more work. 
        private bool disposed;
        
        // Ensure that we only release our subclass once.
        private bool released;

        public NativeWindowEx(IntPtr subClsID, IntPtr hWnd, Win32SubClassProc subClsProc)
        {
            this.uIdSubclass = subClsID;
            this.Handle = hWnd;
            this.winProcOuter = subClsProc ?? throw new ArgumentNullException(nameof(subClsProc));
            // Held in a field so the delegate stays alive while comctl32 holds a pointer to it;
            // removal also needs this same instance.
            this.winProcInner = this.SubClassProc;
            this.AssignHandle();
        }

        /// <summary>
        ///     Gets the window handle belonging to this control.
        /// </summary>
        public IntPtr Handle { get; }

        public event EventHandler Destroyed;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the client.
            this.Dispose(disposing: true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, the subclass stays installed and the object is only marked
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.ReleaseHandle();
            }

            this.disposed = true;
        }

        private void AssignHandle()
        {
            int res = SetWindowSubclass(this.Handle, this.winProcInner, this.uIdSubclass, IntPtr.Zero);
            // The call returns 1 on success. A failure is only logged, so the object is still
            // built but receives no messages.
            if (res != 1)
            {
                Logger.WriteError("SetWindowSubClass Failed");
            }
        }

        private void ReleaseHandle()
        {
            if (this.released)
            {
                return;
            }

            // comctl32 identifies a subclass by the proc and id pair, so this must match what
            // AssignHandle registered. On failure, released stays false, so a later call tries
            // again.
            int res = RemoveWindowSubclass(this.Handle, this.winProcInner, this.uIdSubclass);
            if (res != 1)
            {
                Logger.WriteError("RemoveWindowSubclass Failed");
                return;
            }

            this.released = true;
        }

        private int SubClassProc(IntPtr hWnd, IntPtr Msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
        {
            int msg = (int)Msg;

            // WM_NCDESTROY is the last message a window gets, so the subclass is removed before
            // Destroyed is raised. The message is still forwarded.
            if (msg == WM_NCDESTROY)
            {
                // After this message, we don't want to receive anymore messages, so the subclass is released here.

                this.ReleaseHandle();
                this.Destroyed?.Invoke(this, EventArgs.Empty);

                return DefSubclassProc(hWnd, Msg, wParam, lParam);
            }

            // Call our client's window proc before DefSubclassProc
            this.winProcOuter.Invoke(hWnd, Msg, wParam, lParam, uIdSubclass, dwRefData);

            // If our client has called Dispose within the above function, we'll return 0 so that we receive no more messages and no longer call any of
            // our dependancies. This is because SubFormClient may well have freed its own resources by now and they may still be being referenced elsewhere.

            if (this.disposed)
            {
                return 0;
            }

            // Only call our DefSubclassProc if we haven't been disposed by our client/API consumer.
            return DefSubclassProc(hWnd, Msg, wParam, lParam);
        }

        [DllImport("ComCtl32.dll", CharSet = CharSet.Auto)]
        private static extern int SetWindowSubclass(IntPtr hWnd, Win32SubClassProc newProc, IntPtr uIdSubclass, IntPtr dwRefData);

        [DllImport("ComCtl32.dll", CharSet = CharSet.Auto)]
        private static extern int RemoveWindowSubclass(IntPtr hWnd, Win32SubClassProc newProc, IntPtr uIdSubclass);

        [DllImport("ComCtl32.dll", CharSet = CharSet.Auto)]
        private static extern int DefSubclassProc(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam);
    }
}
