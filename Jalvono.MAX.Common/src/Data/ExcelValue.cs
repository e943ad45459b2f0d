using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Encapsulates values read from / written to Excel
    /// </summary>
    [Serializable]
    public class ExcelValue : ICloneable, IXmlSerializable
    {
        // always populated.
        /// <summary>
        /// Specifies the value's type in Excel: number, formula, or string.
        /// </summary>
        public ValueType MyValueType { get; private set; } = ValueType.None;

        /// <summary>
        /// We used to store the value as an object, but this caused lots of heap allocations
        /// during bulk data load. Serializing as string is helpful for the same reason. 
        /// Clients can parse as needed, but it is more common for them to _set_ the value 
        /// rather than get it.  
        /// </summary>
        private string myValue = string.Empty;

        /// <summary>
        /// Specifies the value as a string.  All values can be converted to strings (number 111,
        /// formula =IIf(1,2,3), and string value 222). This allows us to compare all value types
        /// using a single mechanism such as overridden equals.  All cells no matter now they are
        /// constructed will either have this value populated or MyDecimalValue and MyFormulaValue
        /// populated.
        /// </summary>
        public string MyValue
        {
            get
            {
                return this.myValue;
            }

            set
            {
                // Trimming depends on MyValueType already being set, so the constructor sets the
                // type before the value. Both ends are trimmed, not only the leading white space.
                if (value != null && MyValueType == ValueType.String)
                {
                    // Excel trims leading white-space from strings in the cell, so we will also.
                    value = value.Trim(); 
                }

                this.myValue = value;
            }
        }

        private ExcelValue()
        {
        }

        /// <summary>
        /// constructs an ExcelValue object with the given type and value
        /// </summary>
        /// <param name="valueType">value type</param>
        /// <param name="value">value</param>
        public ExcelValue(ValueType valueType, string value)
        {
            this.MyValueType = valueType;
            this.MyValue = value;
        }

        /// <summary>
        /// constructs an ExcelValue object with the state of the source
        /// </summary>
        private ExcelValue(ExcelValue src)
        {
            this.MyValueType = src.MyValueType;
            // Copying through the setter trims a String value again, which leaves an already
            // trimmed value unchanged.
            this.MyValue = src.myValue;
        }

        /// <summary>
        /// public, parameterless clone
        /// </summary>
        /// <returns>copied object</returns>
        public object Clone()
        {
            return new ExcelValue(this);
        }

        /// <summary>
        /// A public static field, not read-only, so any caller can replace or change the shared
        /// empty value.
        /// </summary>
        public static ExcelValue Empty = new ExcelValue(ValueType.None, String.Empty);

        /// <summary>
        /// overriding base class because we have overridden equals
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(MyValueType, this.myValue);
        }

        /// <summary>
        ///  overriding base class because we have public fields and I want massive
        ///  perf gains when checking many cells at time (for changes, etc)
        /// </summary>
        /// <param name="obj">the object to compare</param>
        /// <returns>true if equal</returns>
        public override bool Equals(object obj)
        {
            var copy = obj as ExcelValue;

            // The type and the value must both match; null or another type gives false.
            // GetHashCode uses the same type and value, so equal values hash alike.
            return MyValueType == copy?.MyValueType && this.myValue == copy.myValue;
        }

        /// <summary>
        /// Merges a copy data object with this one. This can be used to set the value of
        /// a cell to a value (type included) from another copy data object.
        /// </summary>
        /// <param name="mergeValue">ExcelValue to merge</param>
        public void MergeExcelValues(ExcelValue mergeValue)
        {
            if (this.MyValueType != ValueType.FootNote)
            {
                // Do not overwrite ValueType if it is ValueType.Footnote. this is to make sure that
                // a value that was copied and has a footer attached to it remains correct instead of
                // being switched to the ValueType of the _source_ of this merge opeartion (which is not either
                // the source or target of this move and has nothing to do with this copied merge's value type).
                this.MyValueType = mergeValue.MyValueType;
            }

            // Sets the field directly, so the value is not trimmed even when the type is String.
            this.myValue = mergeValue.myValue;
        }

        #region xml serialization

        private const string XmlElementName = "ExcelValue";
        private const string ValueTypeElementName = "MyValueType";
        private const string FootnoteLanguageElementName = "FootnoteLanguage";
        private const string ValueElementName = "MyValue";

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserializes this object from xml.
        /// </summary>
        /// <param name="reader">The xml reader to use.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Moves back from any attribute to the element itself so that the IsEmptyElement check
            // reads the element.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                // Process known elements
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case ValueTypeElementName:
                            // The elements are read in document order, so MyValueType must come
                            // before MyValue for a string value to be trimmed.
                            MyValueType = reader.GetElementValue<ValueType>();
                            break;
                        case ValueElementName:
                            // Unknown elements and other node types are skipped, so extra content
                            // in the XML does not stop the read.
                            MyValue = reader.ReadElementString();
                            break;
                        default:
                            // Skip unknown elements
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }

                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Serializes this object to xml.
        /// </summary>
        /// <param name="writer">The xml writer to use.</param>
        public void WriteXml(XmlWriter writer)
        {
            this.WriteXml(writer, XmlElementName);
        }

        /// <summary>
        /// Serializes this object to xml using the specified root element name.
        /// </summary>
        /// <param name="writer">The xml writer to use.</param>
        /// <param name="elementName">The element name to use.</param>
        public void WriteXml(XmlWriter writer, string elementName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (String.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", "elementName");
            }

            writer.WriteStartElement(elementName);

            // Writes the type first, in the order ReadXml needs so that a string value is trimmed
            // when read back.
            writer.WriteEnumStringElement<ValueType>(ValueTypeElementName, this.MyValueType);
            writer.WriteElementString(ValueElementName, this.MyValue);

            writer.WriteEndElement();
        }
        #endregion
        
        public enum ValueType
        {
            String = 0,
            Numeric = 1,
            Formula = 2,
            NodeLabel = 3,
            /// <summary>
            /// The numeric values are part of the stored data and must not be changed.
            /// </summary>
            None = 4, // This is a default that we set if current design folio does not provide a ValueType.
                      // In this case we do not want to overwrite nor do anything in the design folio.
                      //This will cause an error unless we set in both Jalvono.Max.Export.Utility.FolioXmlParser.SetContentValue and Jalvono.MAX.Common.Data.DataExportUtility.AddValueToContentStore
            FootNote = 5,
            Date = 6
        }
    }
}
