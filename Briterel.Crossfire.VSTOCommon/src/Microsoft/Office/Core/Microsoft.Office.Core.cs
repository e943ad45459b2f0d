/*
 * COM interop declarations for Office ribbon and task-pane dock types, where TypeIdentifier lets
 * the runtime match each one by GUID or name to the Office type library type.
 */
namespace Microsoft.Office.Core;

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// The values match the Office enumeration, so each one must keep its number.
/// </summary>
[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoCTPDockPosition")]
public enum MsoCTPDockPosition
{
    msoCTPDockPositionLeft = 0,
    msoCTPDockPositionTop = 1,
    msoCTPDockPositionRight = 2,
    msoCTPDockPositionBottom = 3,
    msoCTPDockPositionFloating = 4,
}

[ComImport]
[Guid("000C03A7-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface IRibbonUI
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void Invalidate();

    /// <summary>
    /// The control ID is marshaled as a COM BSTR string.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    void InvalidateControl([MarshalAs(UnmanagedType.BStr), In] string ControlID);
}

[ComImport]
[Guid("000C0395-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface IRibbonControl
{
    [DispId(1)]
    string Id
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }
}
