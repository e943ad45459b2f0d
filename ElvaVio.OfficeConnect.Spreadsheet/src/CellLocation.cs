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
	//Reads and writes data in this form (the sheet element only for a known sheet, the category
	//attribute only for a category other than the default):
	//<cell row="5" column="3" category="..."><sheet key="{guid}" /></cell>
	//A row has column 0 and a column has row 0; the location identity written beside it tells
	//which of the three it is.
	[DebuggerDisplay("Cell:{CellAddress}")]
	public class CellLocation : SpreadsheetLocation
	{
		public const string XmlElementName = "cell";

		private const string RowAttributeName = "row";
		private const string ColumnAttributeName = "column";
		private const string CategoryAttributeName = "category";

		public CellLocation(CellLocationInfo cellLocationInfo)
		{
			LocationInfo = cellLocationInfo;
		}

		public CellLocation() : this(new CellLocationInfo(CellAddress.Empty)) {}

		protected CellLocationInfo CellLocationInfo => LocationInfo as CellLocationInfo;

		/// <summary>
		/// Gets the address; <see cref="CellAddress.Empty"/> when the location info is not a cell location info.
		/// </summary>
		public CellAddress CellAddress => CellLocationInfo?.CellAddress ?? CellAddress.Empty;

		/// <summary>
		/// Gets the sheet holding the cell.
		/// </summary>
		public SheetLocation SheetLocation => new SheetLocation(CellLocationInfo?.SheetLocationInfo ?? new SheetLocationInfo(SheetInfo.Empty));

		private SheetInfo SheetInfo => CellLocationInfo?.SheetLocationInfo.SheetInfo ?? SheetInfo.Empty;

		public override bool Equals(Locations.Location other)
		{
			var otherCell = other as CellLocation;
			return otherCell != null
				&& LocationInfo?.Identity == otherCell.LocationInfo?.Identity
				&& CellAddress == otherCell.CellAddress
				&& SheetInfo.SheetKey == otherCell.SheetInfo.SheetKey
				&& LocationInfo?.Category == otherCell.LocationInfo?.Category;
		}

		public override int GetHashCode()
		{
			return GeneralUtility.CombineHashCodes(CellAddress, SheetInfo.SheetKey);
		}

		/// <summary>
		/// Orders by kind (<see cref="SortOrder"/>), then by sheet, row and column. A cell reference
		/// is ordered by the cell it refers to.
		/// </summary>
		public override int CompareTo(Locations.Location other)
		{
			if (other is CellReferenceLocation reference)
			{
				other = reference.CellLocation;
			}

			var otherCell = other as CellLocation;
			if (otherCell == null)
			{
				return base.CompareTo(other);
			}

			int result = SortOrder.CompareTo(otherCell.SortOrder);
			if (result == 0)
			{
				result = SheetInfo.CompareTo(otherCell.SheetInfo);
			}

			return result != 0 ? result : CellAddress.CompareTo(otherCell.CellAddress);
		}

		public override void ReadXml(XmlReader reader)
		{
			if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

			reader.MoveToContent();
			// When the reader is not on a cell element, the element is left unread.
			if (reader.NodeType != XmlNodeType.Element || reader.LocalName != XmlElementName) { return; }

			var el = (XElement)XNode.ReadFrom(reader);
			var cellAddress = new CellAddress(el.GetAttributeValue(RowAttributeName, 0), el.GetAttributeValue(ColumnAttributeName, 0));
			var categoryId = el.GetAttributeValue(CategoryAttributeName, (string)null);
			var category = categoryId == null ? Spreadsheet.LocationInfo.DefaultLocationCategory : new Locations.LocationCategory(categoryId);

			var sheetInfo = SheetInfo.Empty;
			var sheetElement = el.Elements(SheetLocation.XmlElementName).FirstOrDefault();
			if (sheetElement != null)
			{
				var sheetLocation = new SheetLocation();
				using (var sheetReader = sheetElement.CreateReader())
				{
					sheetLocation.ReadXml(sheetReader);
				}
				sheetInfo = sheetLocation.SheetInfo;
			}

			// The address tells a row (column 0), a column (row 0) and a cell apart.
			LocationInfo = LocationHelper.GetTargetLocationInfo(null, sheetInfo, cellAddress, category);
		}

		public override void WriteXml(XmlWriter writer)
		{
			if (writer == null) { throw new ArgumentNullException(nameof(writer)); }

			writer.WriteStartElement(XmlElementName);
			writer.WriteAttributeString(RowAttributeName, XmlConvert.ToString(CellAddress.Row));
			writer.WriteAttributeString(ColumnAttributeName, XmlConvert.ToString(CellAddress.Column));
			var category = LocationInfo?.Category ?? Spreadsheet.LocationInfo.DefaultLocationCategory;
			if (category != Spreadsheet.LocationInfo.DefaultLocationCategory)
			{
				writer.WriteAttributeString(CategoryAttributeName, category.Id);
			}
			SheetLocation.WriteXml(writer);
			writer.WriteEndElement();
		}

		public override Locations.Location DeepClone()
		{
			var info = CellLocationInfo;
			return new CellLocation(new CellLocationInfo(CellAddress, SheetInfo, info?.BookLocationInfo?.BookName, info?.Category ?? Spreadsheet.LocationInfo.DefaultLocationCategory));
		}
	}
}
