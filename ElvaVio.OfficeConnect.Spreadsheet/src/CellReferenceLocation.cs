using System;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

using Locations = ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
	//Reads and writes data in this form:
	//<cellReference key="7"><cell row="5" column="0">...</cell></cellReference>
	//The key finds the reference in the data source, where the address may have moved since.
	[DebuggerDisplay("CellReference:{Key}")]
	public class CellReferenceLocation : SpreadsheetLocation
	{
		public const string XmlElementName = "cellReference";

		private const string KeyAttributeName = "key";

		public CellReferenceLocation(CellReferenceLocationInfo locationInfo)
		{
			LocationInfo = locationInfo;
		}

		public CellReferenceLocation() : this(new CellReferenceLocationInfo(new CellLocationInfo(CellAddress.Empty))) {}

		private CellReferenceLocationInfo CellReferenceLocationInfo => LocationInfo as CellReferenceLocationInfo;

		/// <summary>
		/// Gets the key of the persisted reference; 0 when not persisted.
		/// </summary>
		public int Key => CellReferenceLocationInfo?.Key ?? 0;

		/// <summary>
		/// Gets the row, column or cell referred to.
		/// </summary>
		public CellLocation CellLocation =>
			(CellLocation)LocationFactory.Create(CellReferenceLocationInfo?.CellLocationInfo ?? new CellLocationInfo(CellAddress.Empty));

		public override bool Equals(Locations.Location other)
		{
			var otherReference = other as CellReferenceLocation;
			return otherReference != null && Key == otherReference.Key && CellLocation.Equals(otherReference.CellLocation);
		}

		public override int GetHashCode()
		{
			return GeneralUtility.CombineHashCodes(Key, CellLocation.GetHashCode());
		}

		/// <summary>
		/// Orders by the row, column or cell referred to.
		/// </summary>
		public override int CompareTo(Locations.Location other)
		{
			if (other == null) { return 1; }

			return CellLocation.CompareTo(other);
		}

		public override void ReadXml(XmlReader reader)
		{
			if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

			reader.MoveToContent();
			// When the reader is not on a cellReference element, the element is left unread.
			if (reader.NodeType != XmlNodeType.Element || reader.LocalName != XmlElementName) { return; }

			var el = (XElement)XNode.ReadFrom(reader);
			var key = el.GetAttributeValue(KeyAttributeName, 0);
			var cellElement = el.Elements(CellLocation.XmlElementName).FirstOrDefault();
			var cellLocation = new CellLocation();
			if (cellElement != null)
			{
				using (var cellReader = cellElement.CreateReader())
				{
					cellLocation.ReadXml(cellReader);
				}
			}

			LocationInfo = new CellReferenceLocationInfo(key, (CellLocationInfo)cellLocation.LocationInfo);
		}

		public override void WriteXml(XmlWriter writer)
		{
			if (writer == null) { throw new ArgumentNullException(nameof(writer)); }

			writer.WriteStartElement(XmlElementName);
			writer.WriteAttributeString(KeyAttributeName, XmlConvert.ToString(Key));
			CellLocation.WriteXml(writer);
			writer.WriteEndElement();
		}

		public override Locations.Location DeepClone()
		{
			var target = (CellLocation)CellLocation.DeepClone();
			return new CellReferenceLocation(new CellReferenceLocationInfo(Key, (CellLocationInfo)target.LocationInfo));
		}
	}
}
