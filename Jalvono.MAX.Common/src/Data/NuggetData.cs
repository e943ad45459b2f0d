/*
 * Holds a report's criteria, a list of dependent nugget keys and a keyed table of query key
 * formulas, and moves them to and from XML. ReadXml walks the child elements by local name. A
 * criteria element builds a fresh ReportCriteria, a DependentNuggets element loads NuggetKey
 * items, and a KeyValuesXmlSerializer element is parsed by the nested HashtableXmlSerializer into
 * parallel key and formula arrays, which are then paired into the formula table. WriteXml writes
 * the criteria only when it has element sets, followed by the dependent nuggets. Formula table
 * access locks the table itself, while dependent-nugget additions lock the instance.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using Jalvono.MAX.Common.Data.Interfaces;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Text;

namespace Jalvono.MAX.Common.Data {
    /// <summary>
    /// Implements INuggetFolioCacheFactory by wrapping itself in a new NuggetFolioCache, and
    /// IXmlSerializable through the ReadXml and WriteXml pair further down.
    /// </summary>
    [Serializable]
    public class NuggetData : INuggetFolioCacheFactory, IComparable, IXmlSerializable, ICloneable {
        #region Common members
        internal const string XmlElementName = "NuggetData";

        #endregion

        #region Members
        /// <summary>Hashtable containing string keys, and QueryKeyFormulas</summary>
        public sealed class HashtableXmlSerializer : IXmlSerializable {
            #region Implementation of IXmlSerializable
            /// <summary>
            /// Element names that the nested serializer reads and writes for its two parallel
            /// collections.
            /// </summary>
            private const string KeysElementName = "Keys";
            private const string StringElementName = "string";
            private const string QkfsElementName = "Qkfs";
            private const string QueryKeyFormulaItemElementName = "QueryKeyFormula";

            /// <summary>
            /// Parallel arrays filled by ReadXml, where keys[i] names the formula at qkfs[i]; each
            /// stays null until its element has been read.
            /// </summary>
            private string[] keys;
            private QueryKeyFormula[] qkfs;

            internal HashtableXmlSerializer() { }

            /// <summary>
            /// Pairs keys and qkfs by index into a new dictionary, and returns an empty one if
            /// either element was absent. The loop runs over keys, so qkfs needs at least as many
            /// entries as keys. A repeated key keeps the last formula, since the indexer
            /// overwrites.
            /// </summary>
            internal HybridDictionary ReconstructHashtable() {
                var hashtable = new HybridDictionary();
                if(keys == null || qkfs == null) return hashtable;

                for(var i = 0; i < keys.Length; i++)
                    hashtable[keys[i]] = qkfs[i];
                return hashtable;
            }

            public XmlSchema GetSchema() {
                return null;
            }

            /// <summary>
            /// Expects the reader on the wrapper element. An empty element is skipped whole, so the
            /// reader ends past it just as it would after ReadEndElement.
            /// </summary>
            public void ReadXml(XmlReader reader) {
                if(reader == null) {
                    throw new ArgumentNullException("reader");
                }

                reader.MoveToElement();
                if(reader.IsEmptyElement) {
                    reader.Skip();
                    return;
                }
                reader.ReadStartElement();

                reader.MoveToContent();
                // Loops over children until the wrapper's end tag, with None stopping at the end
                // of input. Unknown elements and non-element nodes are skipped, so Keys and Qkfs
                // may come in either order.
                while(reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None) {
                    if(reader.NodeType == XmlNodeType.Element) {
                        switch(reader.LocalName) {
                            case KeysElementName:
                                keys = reader.GetCollection(StringElementName, xmlReader => xmlReader.ReadElementString()).ToArray();
                                break;
                            case QkfsElementName:
                                qkfs = reader.GetCollection<QueryKeyFormula>(QueryKeyFormulaItemElementName).ToArray();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }
                    } else {
                        reader.Skip();
                    }
                    // Moves to the next content node so that whitespace and comments never reach
                    // the loop test.
                    reader.MoveToContent();
                }
                reader.ReadEndElement();
            }

            /// <summary>
            /// Writes only the two child collections. As IXmlSerializable expects, the enclosing
            /// element is written outside this method.
            /// </summary>
            public void WriteXml(XmlWriter writer) {
                if(writer == null) {
                    throw new ArgumentNullException("writer");
                }

                writer.WriteEnumerable(keys, KeysElementName, (xmlWriter, s) => xmlWriter.WriteElementString(StringElementName, s));
                writer.WriteEnumerable(qkfs, QkfsElementName);
            }
            #endregion
        }
        /// <summary>
        /// Child element names matched by NuggetData.ReadXml.
        /// </summary>
        private const string DependentNuggetsElementName = "DependentNuggets";
        private const string KeyValuesXmlSerializerElementName = "KeyValuesXmlSerializer";

        /// <summary>
        /// Backing array for DependentNuggets. It is null until it is set or first added to, and
        /// AddDependentNugget replaces it rather than growing it in place.
        /// </summary>
        private NuggetKey[] dependentNuggets;
        #endregion

        #region Constructors
        public NuggetData() { }

        /// <summary>
        /// Called only by Clone. The formula table is not carried over, so the clone starts with an
        /// empty one.
        /// </summary>
        private NuggetData(NuggetData src) {
            dependentNuggets = Utilities.CloneArray(src.dependentNuggets, typeof(NuggetKey)) as NuggetKey[];
            Criteria = src.Criteria?.DeepClone() as ReportCriteria;
        }
        #endregion

        #region Accessors
        /// <summary>
        /// True when there are no criteria element sets and no dependent nuggets. A null array and
        /// a zero-length array both count as none: for null, the null-conditional yields null, and
        /// null &gt; 0 is false.
        /// </summary>
        internal bool IsEmpty => !HasCriteria && !(dependentNuggets?.Length > 0);

        public ReportCriteria Criteria { get; set; }

        public NuggetKey[] DependentNuggets {
            [SuppressMessage(
                "Microsoft.Design",
                "CA1006:DoNotNestGenericTypesInMemberSignatures",
                Justification =
                    "This is a problem with the AWM data nugget that we will not be fixing as its a common library used by a legacy application")
            ]
            get => dependentNuggets;
            internal set => dependentNuggets = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps string keys to QueryKeyFormula objects. ReadXml replaces it wholesale rather than
        /// merging into it.
        /// </summary>
        private HybridDictionary htQKFs = new HybridDictionary();
        public IEnumerable<string> Keys {
            get {
                lock(htQKFs) {
                    return htQKFs.Keys.Cast<string>();
                }
            }
        }
        /// <summary>
        /// Returns null for an unknown key or for a value that is not a QueryKeyFormula, because
        /// HybridDictionary's indexer yields null on a missing key.
        /// </summary>
        public QueryKeyFormula GetQueryKeyFormula(string key) {
            lock(htQKFs) {
                return htQKFs[key] as QueryKeyFormula;
            }
        }
        public void ClearQKFs() {
            lock(htQKFs) {
                htQKFs.Clear();
            }
        }

        /// <summary>
        /// Adds the key only if no existing entry Equals it. It allocates an array one longer and
        /// copies into it, so holders of the old array don't see the change. For example, adding C
        /// to [A, B] gives a new [A, B, C], while adding A again leaves [A, B].
        /// </summary>
        internal void AddDependentNugget(NuggetKey dependentNuggetKey) {
            lock(this) {
                if(dependentNuggets == null) dependentNuggets = new NuggetKey[0];
                foreach(var nuggetKey in dependentNuggets) {
                    if(nuggetKey.Equals(dependentNuggetKey)) {
                        // Already in the list, nothing to do.
                        return;
                    }
                }
                var newDependents = new NuggetKey[dependentNuggets.Length + 1];

                dependentNuggets.CopyTo(newDependents, 0);
                newDependents[dependentNuggets.Length] = dependentNuggetKey;
                dependentNuggets = newDependents;
            }
        }
        /// <summary>
        /// Creates a fresh cache for the given location on each call and seeds it with this
        /// instance.
        /// </summary>
        public NuggetFolioCache GetNuggetFolioCache(CategoryKey key, string keyTypeName, Location location) {
            var nugCache = new NuggetFolioCache(location);
            nugCache.AddNuggetData(this);
            return nugCache;
        }

        /// <summary>
        /// Merges the other instance's criteria into this one's. Criteria must already be set here,
        /// or the call throws NullReferenceException.
        /// </summary>
        public void AddNuggetData(NuggetData nuggetData) {
            Criteria.UnionWith(nuggetData.Criteria);
        }
        #endregion

        #region ICloneable members

        public object Clone() {
            return new NuggetData(this);
        }

        #endregion
        
        /// <summary>
        /// Appends the base string and then, only when there are any, each dependent nugget's Name
        /// on its own tab-indented line.
        /// </summary>
        public override string ToString() {
            var ret = new StringBuilder(base.ToString());
            ret.Append("BaseNuggetData:").Append(Environment.NewLine);
            ret.Append("\t").Append("Period: ").Append(Environment.NewLine);
            if(dependentNuggets != null) {
                lock(dependentNuggets) {
                    if(dependentNuggets.Length != 0) {
                        ret.Append("\tDependant Nugget Names:").Append(Environment.NewLine);
                        foreach(var item in dependentNuggets) {
                            ret.Append("\t\t").Append(item.Name).Append(Environment.NewLine);
                        }
                    }
                }
            }
            return ret.ToString();
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override bool Equals(object obj) {

            if(!(obj is NuggetData data)) return false;
            if(!base.Equals(data)) return false;
            if(!Utilities.CheckEquals(dependentNuggets, data.dependentNuggets)) return false;
            return true;
        }

        #region IComparable Members

        public int CompareTo(object obj) {
            return 0;
        }

        #endregion

        #region Implementation of IXmlSerializable

        /// <summary>
        /// Criteria count only when they hold element sets, so IsEmpty and WriteXml treat an empty
        /// ReportCriteria the same as a null one.
        /// </summary>
        private bool HasCriteria => Criteria != null && Criteria.HasElementSets;

        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Each recognised element replaces the current value rather than merging with it.
        /// Unrecognised elements and non-element nodes are skipped.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            if(reader == null) {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            if(reader.IsEmptyElement) {
                reader.Skip();
                return;
            }
            reader.ReadStartElement();

            reader.MoveToContent();
            while(reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None) {
                if(reader.NodeType == XmlNodeType.Element) {
                    switch(reader.LocalName) {
                        case KeyValuesXmlSerializerElementName:
                            // The nested serializer consumes the whole KeyValuesXmlSerializer
                            // element, end tag included, which leaves the reader on the next
                            // sibling.
                            var kxser = new HashtableXmlSerializer();
                            kxser.ReadXml(reader);
                            htQKFs = kxser.ReconstructHashtable();
                            break;
                        case "criteria":
                            // A new ReportCriteria is created before it reads itself, so criteria
                            // loaded earlier are discarded.
                            Criteria = new ReportCriteria();
                            Criteria.ReadXml(reader);
                            break;
                        case DependentNuggetsElementName:
                            // Goes through the internal setter, collecting child elements named
                            // NuggetKey.
                            DependentNuggets = reader.GetCollection<NuggetKey>("NuggetKey").ToArray();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                } else {
                    reader.Skip();
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer) {
            if(writer == null) {
                throw new ArgumentNullException("writer");
            }
            // Criteria without element sets are left out, so rereading the output leaves Criteria
            // null in that case.
            if(HasCriteria) {
                writer.WriteStartElement("criteria");
                Criteria.WriteXml(writer);
                writer.WriteEndElement();
            }

            // The dependent nuggets always come after any criteria element, and the array is
            // passed even when it is null.
            writer.WriteEnumerable(DependentNuggets, DependentNuggetsElementName);
        }

        #endregion
    }
}
