/*
 * Identifies a sheet by the SheetInfo held in its LocationInfo and serializes it as a sheet
 * element that carries only the sheet key. Equality uses key and index, ordering uses index alone,
 * and reading also accepts an older attribute-based form.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;

using Locations = ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
	//Reads and writes data in this form:  
	//<sheet key="{guid}" />
	public class SheetLocation : SpreadsheetLocation
	{
		public const string XmlElementName = "sheet";

		private const string SheetKeyAttributeName		= "key";
		private const string OldSheetKeyAttributeName	= "sheetKey"; 

		/// <summary>
		/// Falls back to Empty when LocationInfo is null or is not a SheetLocationInfo.
		/// </summary>
		public SheetInfo SheetInfo =>
			(LocationInfo as SheetLocationInfo)?.SheetInfo ?? SheetInfo.Empty;

		#region Constructors

		public SheetLocation(SheetLocationInfo locationInfo)
		{
			LocationInfo = locationInfo;
		}

		public SheetLocation() : this(new SheetLocationInfo(SheetInfo.Empty)) {}

		#endregion

		#region Public Methods
		public override bool Equals(object obj)
		{
			return Equals(obj as SheetLocation);
		}

		public override int GetHashCode()
		{
			return SheetInfo.GetHashCode();
		}
		#endregion

		#region IComparer Methods
		public override int CompareTo(object obj)
		{
			return (obj == null) ? -1 : CompareTo(obj as Locations.Location);
		}

		public override int CompareTo(Locations.Location other)
		{
			if (other == null) {return -1;}

			var otherSheetLoc = other as SheetLocation;
			// Two sheet locations are ordered by SheetIndex alone, so different sheets with equal
			// indices compare as 0.
			return (otherSheetLoc != null) ?
				SheetInfo.CompareTo(otherSheetLoc.SheetInfo) :
				base.CompareTo(other);
		}

		public override bool Equals(Locations.Location other)
		{
			// A non-sheet location gives a null SheetInfo, which fails the SheetInfo type test in
			// Equals(object) and yields false; SheetName is ignored.
			return (other != null) && SheetInfo.Equals((other as SheetLocation)?.SheetInfo);
		}

		#endregion // IComparer Methods

		#region IXmlSerializable Methods
		public override void ReadXml(XmlReader reader)
		{
			if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

			//deprecated
			string type = reader.GetAttribute("type");
			// The legacy form is detected by a type attribute and reads the key from sheetKey; the
			// reader is not advanced here.
			if (type != null)
			{
				string oldKey = reader.GetAttribute(OldSheetKeyAttributeName);
				if (oldKey == null) { return; }

				LocationInfo = new SheetLocationInfo(new SheetInfo(XmlConvert.ToGuid(oldKey)));

				//Continue to load old save data
				return;
			}
			
			//normal path
			reader.MoveToContent();
			if (reader.NodeType != XmlNodeType.Element || reader.LocalName != XmlElementName) { return; }

			// ReadFrom consumes the whole element, moving the reader past it.
			var el = XNode.ReadFrom(reader) as XElement;
			var key = el?.GetAttributeValue(SheetKeyAttributeName);
			if (key == null) { return; }

			// Only the key is restored, so the index becomes 0 and the name null.
			LocationInfo = new SheetLocationInfo(new SheetInfo(XmlConvert.ToGuid(key)));
			reader.MoveToContent();
		}

		public override void WriteXml(XmlWriter writer)
		{
			if (writer == null) { throw new ArgumentNullException(nameof(writer)); }

			// An empty sheet writes nothing, so a later read leaves the location empty.
			if (SheetInfo.IsEmpty) { return; }
			
			writer.WriteStartElement(XmlElementName);
			writer.WriteAttributeString(SheetKeyAttributeName, XmlConvert.ToString(SheetInfo.SheetKey));
			writer.WriteEndElement();
		}
		#endregion
		
		public override Locations.Location DeepClone()
		{
			return new SheetLocation(new SheetLocationInfo(SheetInfo));
		}
	}
}
