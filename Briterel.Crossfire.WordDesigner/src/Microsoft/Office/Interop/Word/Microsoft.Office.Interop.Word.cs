namespace Microsoft.Office.Interop.Word
{
  /// <summary>Delegate declaration</summary>
  /// <param name = "Doc"></param>
  /// <param name = "Cancel"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentBeforeCloseEventHandler")]
  public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Document Doc, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
  /// <summary>Delegate declaration</summary>
  /// <param name = "Doc"></param>
  /// <param name = "SaveAsUI"></param>
  /// <param name = "Cancel"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentBeforeSaveEventHandler")]
  public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Document Doc, [System.Runtime.InteropServices.InAttribute()] ref bool SaveAsUI, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
  /// <summary>Delegate declaration</summary>
  /// <param name = "Doc"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentOpenEventHandler")]
  public delegate void ApplicationEvents4_DocumentOpenEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Document Doc);
  /// <summary>Delegate declaration</summary>
  /// <param name = "Doc"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_NewDocumentEventHandler")]
  public delegate void ApplicationEvents4_NewDocumentEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Document Doc);
  /// <summary>Delegate declaration</summary>
  /// <param name = "Doc"></param>
  /// <param name = "Wn"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_WindowActivateEventHandler")]
  public delegate void ApplicationEvents4_WindowActivateEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Document Doc, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Window Wn);
  /// <summary>Delegate declaration</summary>
  /// <param name = "Sel"></param>
  /// <param name = "Cancel"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_WindowBeforeRightClickEventHandler")]
  public delegate void ApplicationEvents4_WindowBeforeRightClickEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Selection Sel, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref bool Cancel);
  /// <summary>Delegate declaration</summary>
  /// <param name = "Sel"></param>
  [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_WindowSelectionChangeEventHandler")]
  public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] Selection Sel);
}
