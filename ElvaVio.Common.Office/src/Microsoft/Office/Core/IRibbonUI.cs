/*
 * Embedded interop type for the ribbon object. Invalidate makes the host re-query callbacks for
 * all custom controls, and InvalidateControl does so for one control id.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("000C03A7-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface IRibbonUI
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Invalidate();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void InvalidateControl([MarshalAs(UnmanagedType.BStr), In] string ControlID);
    }
}
