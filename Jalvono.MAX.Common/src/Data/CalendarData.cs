/*
 * Holds a calendar's settings (an id, a time-bucket code, two flags, a balance type and optional
 * from and to dates) and moves them to and from XML. ReadFrom builds a new instance from the
 * element under the reader and hands each FromDate and ToDate child to DateDetail.ReadFrom.
 * ReadXml runs ReadFrom and copies the result onto the current object. WriteXml writes only child
 * elements, leaves the wrapper element to the caller and skips null dates, so an absent date stays
 * absent after a round trip. Clone and the copy constructor give an instance whose DateDetail
 * objects are not shared with the source.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using ElvaVio.Common;
using Jalvono.MAX.Common.Data.Interfaces;
using ElvaVio.OfficeConnect.Locations;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class CalendarData : ICloneable, INuggetFolioCacheFactory, IXmlSerializable
    {
        /// <summary>
        /// WriteXml and ReadFrom both use these element names, so renaming one changes the XML
        /// format in both directions, and documents already written would no longer read back.
        /// </summary>
        private const string CalendarIdElementName = "CalendarId";
        private const string TimeBucketCodeElementName = "TimeBucketCode";
        private const string IsRelativeDateElementName = "IsRelativeDate";
        private const string IsSegmentDateElementName = "IsSegmentDate";
        private const string BalanceTypeEnumElementName = "BalanceTypeEnum";
        private const string FromDateElementName = "FromDate";
        private const string ToDateEnumElementName = "ToDate";

        public ushort CalendarId { get; private set; }
        public Category.TimeBucketCode TimeBucketCode { get; private set; }
        public bool IsRelativeDate { get; private set; }
        public bool IsSegmentDate { get; private set; }
        public Calendar.BalanceTypeEnum BalanceTypeEnum { get; set; }
        public DateDetail FromDate { get; private set; }
        public DateDetail ToDate { get; set; }

        /// <summary>
        /// Leaves CalendarId at 0, TimeBucketCode at Undefined, both flags false and both dates
        /// null; ReadFrom starts from this state and fills only the elements it finds.
        /// </summary>
        private CalendarData()
        {
        }

        /// <summary>
        /// Deep copy: scalar values are copied and each DateDetail is cloned, so later changes to
        /// the copy's dates do not reach the source.
        /// </summary>
        public CalendarData(CalendarData copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException("copy");
            }

            CalendarId = copy.CalendarId;
            TimeBucketCode = copy.TimeBucketCode;
            IsSegmentDate = copy.IsSegmentDate;
            IsRelativeDate = copy.IsRelativeDate;
            BalanceTypeEnum = copy.BalanceTypeEnum;
            FromDate = copy.FromDate.Clone() as DateDetail;
            // ToDate is optional, so it is cloned only when present and otherwise stays null.
            if (copy.ToDate != null)
            {
                ToDate = copy.ToDate.Clone() as DateDetail;
            }
        }

        #region ICloneable implementation

        public object Clone()
        {
            return new CalendarData(this);
        }

        #endregion

        #region INuggetFolioCacheFactory Members

        /// <summary>
        /// Returns null for every key, type name and location.
        /// </summary>
        public NuggetFolioCache GetNuggetFolioCache(CategoryKey key, string keyTypeName, Location location)
        {
            return null;
        }

        #endregion
        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadFrom consumes the element under the reader, end tag included, and the values it
        /// returns are then copied onto this instance.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            CalendarData copy = ReadFrom(reader);
            CalendarId = copy.CalendarId;
            TimeBucketCode = copy.TimeBucketCode;
            IsRelativeDate = copy.IsRelativeDate;
            IsSegmentDate = copy.IsSegmentDate;
            BalanceTypeEnum = copy.BalanceTypeEnum;

            // Dates are replaced only when the XML carried them; if an element was absent, any
            // date already on this object is kept rather than cleared.
            if (copy.FromDate != null)
            {
                FromDate = new DateDetail(copy.FromDate);
            }
            if (copy.ToDate != null)
            {
                ToDate = new DateDetail(copy.ToDate);
            }
        }

        /// <summary>
        /// Writes the fields as child elements in a fixed order, while the caller owns the
        /// enclosing start and end tags; ReadFrom accepts the children in any order.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteElementString(CalendarIdElementName, XmlConvert.ToString(CalendarId));
            writer.WriteEnumStringElement(TimeBucketCodeElementName, TimeBucketCode);
            writer.WriteElementString(IsRelativeDateElementName, XmlConvert.ToString(IsRelativeDate));
            writer.WriteElementString(IsSegmentDateElementName, XmlConvert.ToString(IsSegmentDate));
            writer.WriteEnumStringElement(BalanceTypeEnumElementName, BalanceTypeEnum);
            // Each date gets its own element with DateDetail's two children inside, e.g.
            // YearOffset 1 and FiscalPeriod 3 give
            // <FromDate><YearOffset>1</YearOffset><FiscalPeriod>3</FiscalPeriod></FromDate>.
            if (FromDate != null)
            {
                writer.WriteStartElement(FromDateElementName);
                FromDate.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (ToDate != null)
            {
                writer.WriteStartElement(ToDateEnumElementName);
                ToDate.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Expects the reader on the wrapper element and leaves it just past that element's end.
        /// Children may come in any order; a repeated child overwrites the earlier value, and
        /// unknown elements and non-element nodes are skipped.
        /// </summary>
        public static CalendarData ReadFrom(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            CalendarData response = new CalendarData();
            // Moves the reader from an attribute back to its element, so IsEmptyElement tests the
            // wrapper itself.
            reader.MoveToElement();
            // A self-closing wrapper has no end tag for ReadEndElement, so it is skipped and a
            // default instance is returned.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return response;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            // Stops at the wrapper's end tag; the None check also ends the loop when input runs
            // out.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.LocalName)
                        {
                            case CalendarIdElementName:
                                response.CalendarId = reader.GetElementValue<ushort>();
                                break;
                            case TimeBucketCodeElementName:
                                response.TimeBucketCode = reader.GetElementValue<Category.TimeBucketCode>();
                                break;
                            case IsRelativeDateElementName:
                                response.IsRelativeDate = reader.GetElementValue<bool>();
                                break;
                            case IsSegmentDateElementName:
                                response.IsSegmentDate = reader.GetElementValue<bool>();
                                break;
                            case BalanceTypeEnumElementName:
                                response.BalanceTypeEnum = reader.GetElementValue<Calendar.BalanceTypeEnum>();
                                break;
                            case FromDateElementName:
                                // DateDetail.ReadFrom consumes the whole date element, so no Skip
                                // is needed after it.
                                response.FromDate = DateDetail.ReadFrom(reader);
                                break;
                            case ToDateEnumElementName:
                                response.ToDate = DateDetail.ReadFrom(reader);
                                break;
                            default:
                                // An unknown child is skipped with its whole subtree, so extra
                                // elements do not break the read.
                                reader.Skip();
                                break;
                        }
                        break;
                    default:
                        reader.Skip();
                        break;
                }

                // Steps over whitespace and comments, so the loop condition sees the next element
                // or the end tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, leaving the reader on whatever follows.
            reader.ReadEndElement();
            return response;
        }



        #region DateDetails Class
        /// <summary>
        /// Holds a year offset (a byte, 0 to 255) and a fiscal period (a short), written as two
        /// child elements and read back by ReadFrom in any order.
        /// </summary>
        [Serializable]
        public class DateDetail : ICloneable, IXmlSerializable
        {
            private const string YearOffSetElementName = "YearOffset";
            private const string FiscalPeriodElementName = "FiscalPeriod";

            public byte YearOffset { get; set; }
            public short FiscalPeriod { get; set; }

            /// <summary>
            /// Only ReadFrom uses this; it starts from YearOffset 0 and FiscalPeriod 0 and
            /// overwrites whatever the XML provides.
            /// </summary>
            private DateDetail()
            {                
            }

            public DateDetail(DateDetail copy)
            {
                if (copy == null)
                {
                    throw new ArgumentNullException("copy");
                }

                YearOffset = copy.YearOffset;
                FiscalPeriod = copy.FiscalPeriod;
            }


            #region ICloneable Members

            public object Clone()
            {
                return new DateDetail(this);
            }

            #endregion

            #region IXmlSerializable implementation

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }

                DateDetail copy = ReadFrom(reader);
                YearOffset = copy.YearOffset;
                FiscalPeriod = copy.FiscalPeriod;
            }

            public void WriteXml(XmlWriter writer)
            {
                if (writer == null)
                {
                    throw new ArgumentNullException("writer");
                }

                // Writes only the two children; the caller writes the enclosing FromDate or ToDate
                // element.
                writer.WriteElementString(YearOffSetElementName, XmlConvert.ToString(YearOffset));
                writer.WriteElementString(FiscalPeriodElementName, XmlConvert.ToString(FiscalPeriod));
            }

            #endregion

            /// <summary>
            /// Uses the same reader contract as CalendarData.ReadFrom: it starts on the wrapper,
            /// ends after its end tag and skips unknown nodes, and a self-closing wrapper yields 0
            /// and 0.
            /// </summary>
            internal static DateDetail ReadFrom(XmlReader reader)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }

                DateDetail response = new DateDetail();
                reader.MoveToElement();
                if (reader.IsEmptyElement)
                {
                    reader.Skip();
                    return response;
                }

                reader.ReadStartElement();
                reader.MoveToContent();
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.LocalName)
                            {
                                case YearOffSetElementName:
                                    // XmlConvert.ToByte throws on bad text: "256" raises
                                    // OverflowException and "x" raises FormatException.
                                    // ReadElementString also moves the reader past this element.
                                    response.YearOffset = XmlConvert.ToByte(reader.ReadElementString());
                                    break;
                                case FiscalPeriodElementName:
                                    // Accepts -32768 to 32767; anything else fails the same way.
                                    response.FiscalPeriod = XmlConvert.ToInt16(reader.ReadElementString());
                                    break;
                                default:
                                    reader.Skip();
                                    break;
                            }
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                    reader.MoveToContent();
                }
                reader.ReadEndElement();
                return response;
            }
        } 
        #endregion // DateDetails Class
    }
}
