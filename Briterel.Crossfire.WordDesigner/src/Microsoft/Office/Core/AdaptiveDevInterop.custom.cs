/*
 * Declares the Office custom XML parts collection as an embedded COM interface: TypeIdentifier,
 * ComImport and the Guid let the runtime treat it as the matching type in the Office type library,
 * so calls go to Office's own implementation. Add creates a part, and GetEnumerator lets foreach
 * walk the parts.
 */
namespace Microsoft.Office.Core
{
	/// <summary>Collection interface declaration</summary>
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("000CDB09-0000-0000-C000-000000000046")]
	[System.Reflection.DefaultMemberAttribute("Item")]
	public interface _CustomXMLParts:
		_IMsoDispObj,
		System.Collections.IEnumerable
	{
		/// <summary>
		/// The dispatch id must match Office's. Both parameters are optional: XML defaults to an
		/// empty string and SchemaCollection is passed as a VARIANT.
		/// </summary>
		[System.Runtime.InteropServices.DispId(1610809347)]
		/// <param name="XML">
		/// in, optional, DefaultParameterValue(vbs:<C#:""></param>
		/// <param name="SchemaCollection">
		/// in, optional</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		Microsoft.Office.Core.CustomXMLPart Add(
#pragma warning disable 108
			[System.Runtime.InteropServices.InAttribute()]
			[System.Runtime.InteropServices.OptionalAttribute()]
			[System.Runtime.InteropServices.DefaultParameterValueAttribute("")]
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			string XML, 
#pragma warning restore 108
#pragma warning disable 108
			[System.Runtime.InteropServices.InAttribute()]
			[System.Runtime.InteropServices.OptionalAttribute()]
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
			object SchemaCollection
#pragma warning restore 108
			);
		/// <summary>
		/// Dispatch id -4 is the COM new-enumerator id. The custom marshaler wraps the returned
		/// IEnumVARIANT as an IEnumerator, and new re-declares IEnumerable's method with these COM
		/// attributes.
		/// </summary>
		[System.Runtime.InteropServices.DispId(-4)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		new System.Collections.IEnumerator GetEnumerator();
	}
}
