/*
 * Embedded dispatch-only interop type for an Excel custom property collection, exposing Add plus
 * enumeration. Calls go through IDispatch by DispId, so that id must match the COM type.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("00024452-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("_Default"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CustomProperties : IEnumerable
    {
        /// <summary>
        /// Name is passed as a BSTR and Value as a VARIANT, and the new property comes back as an
        /// interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0xb5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomProperty Add([MarshalAs(UnmanagedType.BStr), In] string Name, [MarshalAs(UnmanagedType.Struct), In] object Value);
    }
}
