using System;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;

using Locations = ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
	//Reads and writes data in this form:
	//<book name="..." />
	public class BookLocation : SpreadsheetLocation
	{
		public const string XmlElementName = "book";

		private const string NameAttributeName = "name";

		public string BookName => (LocationInfo as BookLocationInfo)?.BookName;

		public BookLocation(BookLocationInfo locationInfo)
		{
			LocationInfo = locationInfo;
		}

		public BookLocation() : this(new BookLocationInfo(null)) {}

		public override int GetHashCode()
		{
			// Hashes with the same case-insensitive comparer Equals uses, so names differing only
			// in case hash alike; a null name hashes to 0.
			return BookName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(BookName);
		}

		public override bool Equals(Locations.Location other)
		{
			return other is BookLocation book && string.Equals(BookName, book.BookName, StringComparison.OrdinalIgnoreCase);
		}

		public override void ReadXml(XmlReader reader)
		{
			if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

			reader.MoveToContent();
			// Anything other than a book element is left unread, and the location keeps its
			// current info.
			if (reader.NodeType != XmlNodeType.Element || reader.LocalName != XmlElementName) { return; }

			// ReadFrom consumes the whole element, so the reader ends up past it.
			var el = XNode.ReadFrom(reader) as XElement;
			LocationInfo = new BookLocationInfo(el?.GetAttributeValue(NameAttributeName, (string)null));
		}

		public override void WriteXml(XmlWriter writer)
		{
			if (writer == null) { throw new ArgumentNullException(nameof(writer)); }

			writer.WriteStartElement(XmlElementName);
			// A null name writes a bare element, which reads back as a null name.
			if (BookName != null)
			{
				writer.WriteAttributeString(NameAttributeName, BookName);
			}
			writer.WriteEndElement();
		}

		public override Locations.Location DeepClone()
		{
			return new BookLocation(new BookLocationInfo(BookName));
		}
	}
}
