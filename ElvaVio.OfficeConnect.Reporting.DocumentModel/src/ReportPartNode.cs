/*
 * Links a report part to the parent entities and hierarchy options that place it in a report parts
 * tree, and serializes that link as a partNode element that refers to the part by id rather than
 * embedding it. Reading needs a function that resolves the id back to a part that is already
 * loaded, and the part's first element set supplies the adapter id used to rebuild the parent
 * entities. Cloning either deep-copies the part or, when given a map of parts that are already
 * cloned, keyed by id, reuses the mapped copy.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Node in a report parts tree.
    /// </summary>
    internal class ReportPartNode : IDeepCloneable<ReportPartNode>
    {
        #region Public Constructors

        /// <summary>
        /// Creates a new report part node.
        /// </summary>
        internal ReportPartNode()
        {
        }

        /// <summary>
        /// Creates a new report part node.
        /// </summary>
        /// <param name="part">A report part.</param>
        public ReportPartNode(ReportPart part)
        {
            // A node must always have a part; WriteXml and DeepClone read its Id without checking
            // for null.
            this.Part = part ?? throw new ArgumentNullException("part");
        }

        public ReportPartNode(ReportPart part, IEnumerable<EntityIdentity> parentEntities) : this(part)
        {            
            // A node with parent entities needs at least one; a node without them uses the
            // one-argument constructor and keeps the empty default.
            if (parentEntities.IsNullOrEmpty())
            {
                throw new ArgumentNullException("parentEntities");
            }
            this.ParentEntities = parentEntities;
        }

        public ReportPartNode(ReportPart part, IEnumerable<EntityIdentity> parentEntities, HierarchyOptions hierarchyOptions) : this(part, parentEntities)
        {
            // Chaining through the previous constructor means that hierarchy options can only be
            // set together with a non-empty parent list.
            this.HierarchyOptions = hierarchyOptions ?? throw new ArgumentNullException("hierarchyOptions");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the report part.
        /// </summary>
        public ReportPart Part { get; private set; }

        /// <summary>
        /// Starts empty rather than null, so WriteXml can call Any() on it directly.
        /// </summary>
        public IEnumerable<EntityIdentity> ParentEntities { get; private set; } = Enumerable.Empty<EntityIdentity>();

        public HierarchyOptions HierarchyOptions { get; private set; }




        #endregion

        #region IDeepCloneable<ReportPartNode>

        public ReportPartNode DeepClone()
        {
            return DeepClone(null);
        }

        public ReportPartNode DeepClone(IDictionary<Guid, ReportPart> partLookup)
        {
            // With a lookup, the part's Id must be present in it; an IDictionary indexer throws
            // KeyNotFoundException when the key is missing.
            ReportPart partCopy = partLookup == null ? this.Part.DeepClone() as ReportPart : partLookup[this.Part.Id];

            // Picks the constructor that matches the node's state, because the longer constructors
            // reject empty entities and null options.
            if (this.ParentEntities.IsNullOrEmpty())
            {
                return new ReportPartNode(partCopy);
            }

            if (HierarchyOptions != null)
            {
                // ToList gives the clone its own list, but the entity objects in it are the same
                // ones this node holds.
                return new ReportPartNode(partCopy, ParentEntities.ToList(), HierarchyOptions.DeepClone());
            }
            
            return new ReportPartNode(partCopy, ParentEntities.ToList());
        }
        #endregion

        #region Report Document Serialization

        internal void ReadXml(XmlReader reader, Func<Guid, ReportPart> getPartFunc)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            // A missing partId attribute yields Guid.Empty, which is still passed to the lookup;
            // the node fails below only if the lookup returns null.
            Guid partId = reader.GetAttributeValue<Guid>("partId", Guid.Empty);
            this.Part = getPartFunc.Invoke(partId);
            if (this.Part == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"ReportPart with id, {partId} is not found."));
            }

            // An empty partNode element leaves the default empty entities and null options in
            // place.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            //We need a context for the ReportElements deserialization, extract a reportElementSetId from the part if there is any.
            int adapterId = GetAdapterId(this.Part);            

            // The adapter id is computed before the children are read, so a part without criteria
            // or element sets throws even when the element holds only options.
            reader.ReadStartElement();
            reader.MoveToContent();
            // Each branch consumes a whole node (Skip or XElement.ReadFrom), so the loop always
            // advances; the None check stops it at the end of input.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    // Skip whitespace and comments.
                    reader.Skip();
                    continue;
                }

                switch (reader.LocalName)
                {
                    // Child names are compared case-sensitively against the names that WriteXml
                    // emits.
                    case "parentEntities":
                        ReadParentEntities(reader, adapterId);
                        break;
                    case "options":
                        ReadHiearchyOptions(reader);
                        break;
                    default:
                        // unknown element.
                        reader.Skip();
                        break;
                }
            }

            // reader is positioned at the EndElement of <partNode>
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("partNode");
            // ReadXml resolves this id through its lookup function, so the part itself must be
            // serialized and loaded somewhere else.
            writer.WriteAttributeString("partId", XmlConvert.ToString(this.Part.Id));

            // Options are written only inside this branch, which matches the constructor rule that
            // options require parent entities.
            if (this.ParentEntities.Any())
            {
                writer.WriteEnumerable(this.ParentEntities, "parentEntities", (w, i) => i.ToXml().WriteTo(w));

                if (this.HierarchyOptions != null)
                {
                    writer.WriteStartElement("options");
                    // Stored as an integer and cast back to HierarchyType in ReadHiearchyOptions.
                    writer.WriteAttributeString("type", XmlConvert.ToString((int)this.HierarchyOptions.Type));
                    writer.WriteAttributeString("expandAfter", XmlConvert.ToString(this.HierarchyOptions.ExpandAfter));
                    writer.WriteAttributeString("depth", XmlConvert.ToString(this.HierarchyOptions.Depth));
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Deserialize ParentEntities (EntityIdentities).
        /// </summary>
        /// <param name="adapterId">The adapterId for the deserialization context.</param>
        private void ReadParentEntities(XmlReader reader, int adapterId)
        {
            // ReadFrom consumes the whole element, including its end tag, and leaves the reader on
            // the next node for the loop in ReadXml.
            XElement parentEntities = XElement.ReadFrom(reader) as XElement;
            if (parentEntities == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }

            if (parentEntities != null)
            {
                List<EntityIdentity> entities = new List<EntityIdentity>();

                foreach (XElement entity in parentEntities.Elements())
                {
                    // Note that we use ToEntityIdentity and don't care what kind of entity it represents. The de-serialization is base on the node name.
                    // i. E. entity => top node name has to be "element". That's all. It may or may not contain attributes.
                    entities.Add(entity.ToEntityIdentity(new ElementDeserializationContext(adapterId)) as ReportElementIdentity);
                }

                // Replaces the default empty list; entities from an earlier parentEntities element
                // are discarded.
                this.ParentEntities = entities;
            }
        }

        private void ReadHiearchyOptions(XmlReader reader)
        {
            XElement hierarchy = XElement.ReadFrom(reader) as XElement;
            if (hierarchy == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }

            if (hierarchy != null)
            {
                // Reads the three attributes written by WriteXml and passes them to the
                // HierarchyOptions constructor in the order type, depth, expandAfter.
                HierarchyType type = (HierarchyType)hierarchy.GetAttributeValue<int>("type");
                int depth = hierarchy.GetAttributeValue<int>("depth");
                bool expandAfter = hierarchy.GetAttributeValue<bool>("expandAfter");
                this.HierarchyOptions = new HierarchyOptions(type, depth, expandAfter);
            }
        }

        private static int GetAdapterId(ReportPart reportPart)
        {
            // Null criteria and an empty element-set list both lead to the exception below,
            // because FirstOrDefault gives null for an empty sequence.
            var firstElementSet = reportPart.Criteria?.ElementSets.FirstOrDefault();
            if (firstElementSet == null)
            {
                throw new InvalidOperationException("No element sets are found in the part.");
            }

            // Only the first element set is used, even when the part has several.
            return firstElementSet.AdapterId;
        }

        #endregion  // Report Document Serialization
    }
}
