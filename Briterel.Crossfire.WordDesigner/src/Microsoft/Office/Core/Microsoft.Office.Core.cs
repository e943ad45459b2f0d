/*
 * Embeds the Office ribbon control interface by its GUID and exposes only the control's Tag
 * string.
 */
namespace Microsoft.Office.Core
{
	/// <summary>
  ///Summary description for IRibbonControl.
  ///</summary>
  [System.Runtime.InteropServices.TypeIdentifierAttribute()]
  [System.Runtime.InteropServices.ComImportAttribute()]
  [System.Runtime.InteropServices.GuidAttribute("000C0395-0000-0000-C000-000000000046")]
  public interface IRibbonControl
  {
    /// <summary>
    /// This property is read-only, and dispatch id 3 must match Office's.
    /// </summary>
    [System.Runtime.InteropServices.DispId(3)]
    string Tag
    {
      // The tag comes back as a BSTR.
      [System.Runtime.InteropServices.DispId(3)]
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
      get;
    }
  }
}
