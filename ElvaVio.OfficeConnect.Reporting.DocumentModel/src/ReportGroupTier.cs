namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using ElvaVio.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Represents a group tier, including a group entity and a group of element identities.
    /// </summary>
    public class ReportGroupTier : IXmlSerializable, IDeepCloneable<ReportGroupTier>
    {
        /// <summary>
        /// Level attribute name for xml serialization.
        /// </summary>
        private const string LevelAttributeName = "level";

        /// <summary>
        /// Stays null after the parameterless constructor until ReadXml reads an elements child;
        /// HasElements and the element lists throw until then.
        /// </summary>
        private TierElementSet elements;

        /// <summary>
        /// Gets the Id of the group entity associated with the current tier.
        /// </summary>
        internal GroupEntity GroupEntity { get; private set; }

        /// <summary>
        /// Gets the EntityIdentity of the group entity.
        /// </summary>
        public EntityIdentity EntityIdentity => this.GroupEntity.Identity;

        /// <summary>
        /// Gets the tier level.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current instance contains any element identities.
        /// </summary>
        public bool HasElements => this.elements.Count > 0;

        /// <summary>
        /// Gets the set of elements belonging to this tier.
        /// </summary>
        public IEnumerable<ReportElementIdentity> Elements => this.elements.All;

        /// <summary>
        /// Gets the set of enabled elements belonging to this tier.
        /// </summary>
        public IEnumerable<ReportElementIdentity> EnabledElements
        {
            get
            {
                // Short-circuits on the counts: no enabled gives empty, none disabled gives the
                // whole key set without filtering.
                if (!this.elements.HasEnabledIdentites)
                {
                    return Enumerable.Empty<ReportElementIdentity>();
                }
                else if (!this.elements.HasDisabledIdentites)
                {
                    return this.Elements;
                }

                // The filter is lazy, so it reflects the set's state when enumerated, not when the
                // property was read.
                return this.elements.Where(e => this.IsElementEnabled(e) == true);
            }
        }

        /// <summary>
        /// Gets the set of disabled elements belonging to this tier.
        /// </summary>
        public IEnumerable<ReportElementIdentity> DisabledElements
        {
            get
            {
                if (!this.elements.HasDisabledIdentites)
                {
                    return Enumerable.Empty<ReportElementIdentity>();
                }
                else if (!this.elements.HasEnabledIdentites)
                {
                    return this.Elements;
                }

                return this.elements.Where(e => this.IsElementEnabled(e) == false);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTier"/> class.
        /// </summary>
        internal ReportGroupTier()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTier"/> class.
        /// </summary>
        /// <param name="groupEntity">The group entity.</param>
        /// <param name="level">Level number.</param>
        internal ReportGroupTier(GroupEntity groupEntity, int level)
        {
            // A tier always has a group entity; EntityIdentity and the collection key depend on
            // it.
            this.GroupEntity = groupEntity ?? throw new ArgumentNullException("groupEntity");
            this.elements = new TierElementSet();
            this.Level = level;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTier"/> class.
        /// </summary>
        /// <param name="groupEntity">The group entity.</param>
        /// <param name="level">Level number.</param>
        /// <param name="elements">A value to initialize the collection of element identities in this instance.</param>
        internal ReportGroupTier(GroupEntity groupEntity, int level, IEnumerable<ReportElementIdentity> elements)
            : this(groupEntity, level)
        {
            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "elements");
            }

            // ToDictionary throws on duplicate identities; every initial element is enabled.
            this.elements = new TierElementSet(elements.ToDictionary(i => i, _ => true));
        }

        /// <summary>
        /// Adds an element identity to the collection of elements.
        /// </summary>
        /// <param name="element">The element identity to add.</param>
        public void AddElement(ReportElementIdentity element)
        {
            this.AddElement(element, true);
        }

        /// <summary>
        /// Adds an element identity to the collection of elements.
        /// </summary>
        /// <param name="element">The element identity to add.</param>
        /// <param name="isEnabled">True if the element is enabled.</param>
        public void AddElement(ReportElementIdentity element, bool isEnabled)
        {
            this.elements.Add(element, isEnabled);
        }

        /// <summary>
        /// Removes an element by identity from the collection of elements.
        /// </summary>
        /// <param name="element">The element identity to remove.</param>
        /// <returns>True if the element was successfully found and removed; otherwise, false.</returns>
        public bool RemoveElement(ReportElementIdentity element)
        {
            return this.elements.Remove(element);
        }

        /// <summary>
        /// Removes all the element identities by identifying the state.
        /// </summary>
        /// <param name="enabled">Whether the identities are enabled or not.</param>
        public void RemoveByEnabled(bool enabled)
        {
            this.elements.RemoveByEnabled(enabled);
        }

        /// <summary>
        /// Removes all element from the current tier.
        /// </summary>
        public void RemoveAllElements()
        {
            this.elements.Clear();
        }

        /// <summary>
        /// Set the element enabled or disabled.
        /// </summary>
        /// <param name="element">The element identity to change Enabled state.</param>
        /// <param name="isEnabled">True if the element is enabled.</param>
        public void SetElementEnabled(ReportElementIdentity element, bool isEnabled)
        {
            // An element not in the tier is ignored here, which avoids the exception EnableElement
            // would throw.
            if (this.ContainsElement(element))
            {
                this.elements.EnableElement(element, isEnabled);
            }
        }

        /// <summary>
        /// Determines whether an element is Enabled or Disabled.
        /// </summary>
        /// <param name="element">The element identity to check.</param>
        /// <returns>True if the element is enabled.</returns>
        public bool? IsElementEnabled(ReportElementIdentity element)
        {
            // null means not in the tier, which is different from false, disabled.
            if (!this.elements.TryGetValue(element, out var isEnabled))
            {
                return null;
            }

            return isEnabled;
        }

        /// <summary>
        /// Determines whether the collection of elements contains a specific identity.
        /// </summary>
        /// <param name="element">The element identity to locate in the collection of elements.</param>
        /// <returns>True if the item is found in the collection of elements; otherwise, false.</returns>
        public bool ContainsElement(ReportElementIdentity element)
        {
            return this.elements.TryGetValue(element, out var _);
        }

        /// <summary>
        /// Updates the group entity associated with this tier with the one provided.
        /// </summary>
        /// <param name="newGroupIdentity">The new group entity.</param>
        internal void UpdateGroupEntityIdentity(GroupEntity newGroupIdentity)
        {
            this.GroupEntity = newGroupIdentity;
        }

        #region IXmlSerializable methods

        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <returns>Schema of the serialized object.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read the object from the Xml given by its XmlReader.
        /// </summary>
        /// <param name="reader">The XmlReader containing the XML to deserialize from.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Read before ReadStartElement, while the reader is still on the start tag and its
            // attributes; a missing level gives 0.
            this.Level = reader.GetAttributeValue(LevelAttributeName, 0);

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName.Equals(TierElementSet.ElementName, StringComparison.Ordinal))
                    {
                        var elements = new TierElementSet();
                        // Uses the adapter of the group entity already set, so the entity child
                        // must come before the elements child, the order WriteXml uses.
                        elements.ReadXml(this.GroupEntity.AdapterId, reader);
                        this.elements = elements;
                    }
                    else if (XNode.ReadFrom(reader) is XElement element && element.Name.LocalName.Equals("entity", StringComparison.Ordinal))
                    {
                        this.GroupEntity = GroupEntity.FromXml(element);
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Write the object in XML using the given XmlWriter.
        /// </summary>
        /// <param name="writer">The XmlWriter in which XML will be written.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The caller writes the start tag, so the level must be written as an attribute before
            // any child content.
            writer.WriteAttributeString(LevelAttributeName, XmlConvert.ToString(this.Level));
            this.GroupEntity.ToXml().WriteTo(writer);
            this.elements.WriteXml(writer);
        }

        #endregion

        /// <summary>
        /// Provides a deep clone of the report group tier.
        /// </summary>
        /// <returns>A deep clone of this report group tier.</returns>
        public ReportGroupTier DeepClone()
        {
            // The constructor builds an empty set that the initializer then replaces with a copy
            // of this tier's set.
            return new ReportGroupTier(this.GroupEntity.DeepClone(), this.Level)
            {
                elements = this.elements.DeepClone()
            };
        }
    }
}
