/*
 * Embedded interop type for an Office document property, matched to the COM interface by its GUID,
 * with Delete, Name and Value. Value is the default member and is marshaled as a VARIANT, so its
 * runtime type depends on the property's kind.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, DefaultMember("Value"), Guid("2DF8D04E-5BFA-101B-BDE5-00AA0044DE52"), TypeIdentifier]
    public interface DocumentProperty
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();

        /// <summary>
        /// LCIDConversion(0) makes the runtime pass a locale id as the first COM argument, so
        /// callers don't supply one.
        /// </summary>
        [DispId(3)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0)]
        object Value { [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }
}
