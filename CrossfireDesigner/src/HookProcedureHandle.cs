/*
 * Owns a Windows hook handle and unhooks it when released, except after the WinForms application
 * has begun exiting, when release only reports success.
 */
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    internal class HookProcedureHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private static bool closing = false;

        static HookProcedureHandle()
        {
            Application.ApplicationExit += (sender, e) => 
            {
                closing = true;
            };
        }

        public HookProcedureHandle()
            : base(ownsHandle: true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // The flag is only ever set to true, by the ApplicationExit handler, and is shared by
            // all handles.
            if(closing)
                return true;
            // UnhookWindowsHookEx returns nonzero on success, which becomes the true result
            // ReleaseHandle must report.
            return NativeMethods.UnhookWindowsHookEx(handle) != 0;
        }
    }
}
