/*
 * Embedded interop type for the interface an add-in implements so the host can request its custom
 * UI XML for a given ribbon id.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("000C0396-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface IRibbonExtensibility
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([MarshalAs(UnmanagedType.BStr), In] string RibbonID);
    }
}
