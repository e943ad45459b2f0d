using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ElvaVio.Common.Office
{
    /// <summary>
    /// Win32 and OLE calls used to find Word's windows and to read the clipboard's Link Source
    /// moniker.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("ole32.dll")]
        internal static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

        [DllImport("ole32.dll")]
        internal static extern int OleLoadFromStream(IStream pStm, [In] ref Guid iidInterface, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObj);
    }
}
