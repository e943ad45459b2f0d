using System;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class QueryKeyFormula : ICloneable, IComparable, IXmlSerializable
    {
        /// <summary>
        /// Enumeration to list all the different Formula Types of QKF's.
        /// </summary>
        public enum FormulaType { SingleValue, Range, WildCard, All, Complex, None }

        private const string Keycode1ElementName = "Keycode1";
        private const string FormulaTypeElementName = "MyFormulaType";
        private const string PositiveSignElementName = "PositiveSign";
        private const string ComplexQkfsElementName = "ComplextQKFs";
        private const string KeyTypeKeyElementName = "MyKeyTypeKey";
        private const string DescriptionElementName = "Description";

        /// <summary>
        /// An array of complex qkf keycodes - will auto set formula type to complex
        /// </summary>
        private QueryKeyFormula[] ComplexQkFs
        {
            // Returns a typed copy of the list, so callers that change the array do not change
            // this formula.
            get { return complexQkFs.ToArray(typeof(QueryKeyFormula)) as QueryKeyFormula[]; }

            set
            {
                // A null or empty array is ignored, leaving the current list and formula type as
                // they are. Only a non-empty array switches the formula to Complex.
                if (value != null && value.Length > 0)
                {
                    complexQkFs = new ArrayList(value);
                    MyFormulaType = FormulaType.Complex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the keycode.
        /// </summary>
        /// <value>The keycode.</value>
        public string KeyCode { get; private set; } = string.Empty;

        /// <summary>
        /// Gets or sets the type of my formula.
        /// </summary>
        /// <value>The type of my formula.</value>
        public FormulaType MyFormulaType { get; private set; } = FormulaType.None;

        /// <summary>
        /// Gets or sets the combined my key type key.
        /// KeyType and Key combined.
        /// </summary>
        /// <value>My key type key.</value>
        public KeyTypeKey MyKeyTypeKey
        {
            get { return myKeyTypeKey; }
            private set { myKeyTypeKey = value; }
        }

        /// <summary>
        /// The sign of the formula.
        /// </summary>
        private bool positiveSign = true;

        /// <summary>
        /// The complex qkf's
        /// </summary>
        private ArrayList complexQkFs = new ArrayList();

        /// <summary>
        /// Combined key type key.
        /// </summary>
        private KeyTypeKey myKeyTypeKey;

        /// <summary>
        /// can be used to hold notes on a qkf  useful for labels on markups
        /// </summary>
        private string description;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryKeyFormula" /> class.
        /// </summary>
        public QueryKeyFormula()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryKeyFormula" /> class.
        /// </summary>
        /// <param name="src">The SRC.</param>
        private QueryKeyFormula(QueryKeyFormula src)
        {
            // The nested formulas are cloned one by one below, so the copy and the source never
            // share child formulas. The key type key is assigned directly.
            MyFormulaType = src.MyFormulaType;
            myKeyTypeKey = src.myKeyTypeKey;
            KeyCode = src.KeyCode;
            positiveSign = src.positiveSign;
            complexQkFs = new ArrayList(src.complexQkFs.Count);
            foreach (var tempQkf in src.complexQkFs)
            {
                complexQkFs.Add(((QueryKeyFormula)tempQkf).Clone());
            }
            description = src.description;
        }

        /// <summary>
        /// Clones the formula.
        /// </summary>
        /// <returns>new object.</returns>
        public object Clone()
        {
            return new QueryKeyFormula(this);
        }

        public override int GetHashCode()
        {
            // Equals compares values but this returns the reference-based hash, so two equal
            // formulas can still hash differently. Keep this in mind before using formulas as
            // dictionary or set keys.
            return base.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is QueryKeyFormula))
            {
                return false;
            }
            QueryKeyFormula qkf = obj as QueryKeyFormula;

            // Description is not part of equality, so two formulas that differ only in their notes
            // compare equal.
            if (!Utilities.CheckEquals(MyFormulaType, qkf.MyFormulaType)) return false;
            if (!Utilities.CheckEquals(KeyCode, qkf.KeyCode)) return false;
            if (!Utilities.CheckEquals(positiveSign, qkf.positiveSign)) return false;
            if (!Utilities.CheckEquals(myKeyTypeKey, qkf.myKeyTypeKey)) return false;

            // Nested formulas are compared in order, so the same children in a different order are
            // not equal.
            if ((complexQkFs == null) != (qkf.complexQkFs == null))
            {
                return false;
            }
            if (complexQkFs != null)
            {
                if (complexQkFs.Count != qkf.complexQkFs.Count)
                    return false;
                for (int i = 0; i < complexQkFs.Count; i++)
                {
                    if (!(complexQkFs[i] as QueryKeyFormula).Equals(qkf.complexQkFs[i] as QueryKeyFormula))
                        return false;
                }
            }

            return true;
        }

        #region IComparable Members

        /// <summary>
        /// Recursives the add sub QKFS.
        /// add all simple qkfs toArrayList from recursive traversal out of complex qkfs
        /// </summary>
        /// <param name="qkf">The QKF.</param>
        /// <param name="qkfs">The QKFS.</param>
        private void RecursiveAddSubQkfs(QueryKeyFormula qkf, ref ArrayList qkfs)
        {
            // Any non-Complex type, None included, counts as a leaf. A Complex formula with no
            // children adds nothing.
            if (qkf.MyFormulaType != FormulaType.Complex)
            {
                qkfs.Add(qkf);
            }
            else
            {
                foreach (QueryKeyFormula qk in qkf.ComplexQkFs)
                {
                    RecursiveAddSubQkfs(qk, ref qkfs);
                }
            }
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings:
        /// Less than zero - This instance precedes <paramref name="obj"/> in the sort order.
        /// Zero - This instance occurs in the same position in the sort order as <paramref name="obj"/>.
        /// Greater than zero - This instance follows <paramref name="obj"/> in the sort order.
        /// </returns>
        public int CompareTo(object obj)
        {
            // A non-formula or null argument becomes null here and the next line throws. Ordering
            // runs through key type key, sign, formula type, key code, child count, and then each
            // child in turn.
            QueryKeyFormula other = obj as QueryKeyFormula;

            int result = myKeyTypeKey.CompareTo(other.myKeyTypeKey);
            if (result != 0)
            {
                return result;
            }

            // Boolean ordering puts false before true, so negative formulas sort ahead of positive
            // ones with the same key.
            result = positiveSign.CompareTo(other.positiveSign);
            if (result != 0)
            {
                return result;
            }

            result = MyFormulaType.CompareTo(other.MyFormulaType);
            if (result != 0)
            {
                return result;
            }

            // This is a culture-sensitive string comparison, and it throws if another formula's
            // KeyCode is null.
            result = KeyCode.CompareTo(other.KeyCode);
            if (result != 0)
            {
                return result;
            }

            result = complexQkFs.Count.CompareTo(other.complexQkFs.Count);
            if (result != 0)
            {
                return result;
            }

            for (int i = 0; i < complexQkFs.Count; i++)
            {
                QueryKeyFormula a = complexQkFs[i] as QueryKeyFormula;
                QueryKeyFormula b = other.complexQkFs[i] as QueryKeyFormula;

                result = a.CompareTo(b);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        #endregion

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // A self-closing element such as <QueryKeyFormula/> has no content, so it is skipped
            // and every field keeps its default.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }
            reader.ReadStartElement();
            reader.MoveToContent();

            // Elements are matched by local name in any order. Unknown elements and non-element
            // nodes are skipped, so extra content does not break the read.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement && reader.NodeType != System.Xml.XmlNodeType.None)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case Keycode1ElementName:
                            {
                                KeyCode = reader.ReadElementString();
                            }
                            break;
                        case FormulaTypeElementName:
                            {
                                MyFormulaType = reader.GetElementValue<FormulaType>();
                            }
                            break;
                        case PositiveSignElementName:
                            {
                                positiveSign = XmlConvert.ToBoolean(reader.ReadElementString());
                            }
                            break;
                        case ComplexQkfsElementName:
                            {
                                // This goes through the ComplexQkFs setter, so a non-empty list
                                // also sets the formula type to Complex. That overrides any
                                // MyFormulaType element read earlier.
                                ComplexQkFs = reader.GetCollection<QueryKeyFormula>("QueryKeyFormula").ToArray();
                            }
                            break;
                        case KeyTypeKeyElementName:
                            {
                                MyKeyTypeKey = KeyTypeKey.FromXml(System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement);
                            }
                            break;
                        case DescriptionElementName:
                            {
                                // An empty Description element leaves the previous description in
                                // place, because the setter ignores empty values.
                                Description = reader.ReadElementString();
                            }
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }
                // This step moves past whitespace and comments so that the loop test sees the next
                // element or the closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This element order matches the names ReadXml looks for. ReadXml accepts any order,
            // so the order only affects the written output.
            writer.WriteElementString(Keycode1ElementName, KeyCode);
            writer.WriteEnumStringElement<FormulaType>(FormulaTypeElementName, MyFormulaType);
            writer.WriteElementString(PositiveSignElementName, XmlConvert.ToString(positiveSign));
            // The nested list is always written, even when empty, through the ComplexQkFs copy.
            writer.WriteEnumerable<QueryKeyFormula>(ComplexQkFs, ComplexQkfsElementName);
            MyKeyTypeKey.ToXml(KeyTypeKeyElementName).WriteTo(writer);
            writer.WriteElementString(DescriptionElementName, Description);
        }
        #endregion

        /// <summary>
        /// get keycodes from complex qkf and add them to array of simple qkf's
        /// </summary>
        public QueryKeyFormula[] ExpandComplexQkf()
        {
            ArrayList qkfs = new ArrayList();
            // A non-Complex formula comes back as a one-element array holding itself, not a copy.
            RecursiveAddSubQkfs(this, ref qkfs);
            return qkfs.ToArray(typeof(QueryKeyFormula)) as QueryKeyFormula[];
        }


        /// <summary>
        /// can be used to hold notes on a qkf  useful for labels on markups
        /// </summary>
        public string Description
        {
            get { return description; }
            // Null or empty values are ignored, so once a description is set it cannot be cleared
            // through this property.
            set { if (!string.IsNullOrEmpty(value)) { description = value; } }
        }
    }
}
