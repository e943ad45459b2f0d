/*
 * Embedded dispatch-only interop type for one Excel custom property, with Name, Value and the
 * default member _Default. Because the interface is InterfaceIsIDispatch, each call is made
 * through IDispatch using the member's DispId. Those ids, not member order, must match the COM
 * type, so changing a DispId redirects the call to a different COM member.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("00024453-0000-0000-C000-000000000046"), DefaultMember("_Default"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier]
    public interface CustomProperty
    {
        [DispId(110)]
        string Name { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(110)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(110)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(6)]
        object Value { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// _Default is the DefaultMember with DispId 0, which a late-bound caller reads when using
        /// the object itself as a value; it is read-only here.
        /// </summary>
        [DispId(0)]
        object _Default { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; }
    }
}
