/*
 * Embedded interop type for the Office command bar control, matched to the COM interface by its
 * GUID through TypeIdentifier and exposing only Enabled.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, TypeIdentifier, Guid("000C0308-0000-0000-C000-000000000046")]
    public interface CommandBarControl : _IMsoOleAccDispObj
    {
        /// <summary>
        /// Getter and setter share one dispatch id, as COM property accessors do.
        /// </summary>
        [DispId(0x6003000A)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000A)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000A)] [param: In] set; }
    }
}
