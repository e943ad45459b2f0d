/*
 * Embedded interop type for the control object passed to ribbon callbacks, exposing only its Id as
 * a read-only BSTR property.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("000C0395-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
