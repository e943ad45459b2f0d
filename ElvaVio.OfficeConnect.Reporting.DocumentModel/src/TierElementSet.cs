namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using ElvaVio.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Represents a set of element identities.
    /// </summary>
    internal class TierElementSet : IEnumerable<ReportElementIdentity>, IDeepCloneable<TierElementSet>
    {
        /// <summary>
        /// ElementSet element name in XML.
        /// </summary>
        internal const string ElementName = "elements";

        /// <summary>
        /// EnabledAttributeName Attribute name used in the Xml
        /// </summary>
        private const string EnabledAttributeName = "enabled";

        /// <summary>
        /// Element identities mapped to whether they are enabled.
        /// </summary>
        private readonly IDictionary<ReportElementIdentity, bool> elementIdentities = new Dictionary<ReportElementIdentity, bool>();

        /// <summary>
        /// Enabled Identities count.
        /// </summary>
        private int enabledIdentitesCount;

        /// <summary>
        /// Used by the deserializer, which fills the set through Add so the enabled count stays in
        /// step with the map.
        /// </summary>
        internal TierElementSet()
        {
        }

        /// <summary>
        /// Copies each entry through Add, so a null key throws and the enabled count matches the
        /// copied flags; an empty dictionary gives an empty set.
        /// </summary>
        public TierElementSet(IDictionary<ReportElementIdentity, bool> elementIdentities)
            : this()
        {
            if (elementIdentities == null)
            {
                throw new ArgumentNullException("elementIdentities");
            }

            foreach (var kvp in elementIdentities)
            {
                this.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Gets the count of identities that are currently in the tier.
        /// </summary>
        public int Count => this.elementIdentities.Count;

        /// <summary>
        /// Gets a value indicating whether there are any enabled element identities.
        /// </summary>
        public bool HasEnabledIdentites => this.enabledIdentitesCount > 0;

        /// <summary>
        /// Gets a value indicating whether there are any disabled element identities.
        /// </summary>
        public bool HasDisabledIdentites => this.enabledIdentitesCount < this.elementIdentities.Count;

        /// <summary>
        /// Gets an enumerable containing all element identities.
        /// </summary>
        public IEnumerable<ReportElementIdentity> All => this.elementIdentities.Keys;

        /// <summary>
        /// Add an element identity to the current instance, enabled=true
        /// </summary>
        /// <param name="elementIdentity">ReportElementIdentity to add.</param>
        public void Add(ReportElementIdentity elementIdentity)
        {
            // Identities added without a flag count as enabled.
            Add(elementIdentity, true);
        }

        /// <summary>
        /// Add an element identity to the current instance.
        /// </summary>
        /// <param name="elementIdentity">ReportElementIdentity to add.</param>
        /// <param name="enabled">Whether the identity is enabled or not.</param>
        public void Add(ReportElementIdentity elementIdentity, bool enabled)
        {
            if (elementIdentity == null)
            {
                throw new ArgumentNullException("elementIdentity");
            }

            // Dictionary.Add throws on a duplicate identity, so the count is only incremented
            // after the key was really inserted and never counts an identity twice.
            this.elementIdentities.Add(elementIdentity, enabled);
            if (enabled)
            {
                this.enabledIdentitesCount++;
            }
        }

        /// <summary>
        /// Tries to get the enabled state of an element identity.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The enabled state.</param>
        /// <returns>true if the key has a value.</returns>
        public bool TryGetValue(ReportElementIdentity key, out bool value)
        {
            return this.elementIdentities.TryGetValue(key, out value);
        }

        /// <summary>
        /// Remove an element identity to the current instance.
        /// </summary>
        /// <param name="elementIdentity">ReportElementIdentity to remove.</param>
        /// <returns>true if the identity was removed successfully; false otherwise.</returns>
        public bool Remove(ReportElementIdentity elementIdentity)
        {
            if (elementIdentity == null)
            {
                throw new ArgumentNullException("elementIdentity");
            }

            // An unknown identity returns false without touching the count; the flag must be read
            // before removal to know whether to decrement.
            if (!this.elementIdentities.TryGetValue(elementIdentity, out bool isEnabled))
            {
                return false;
            }

            if (isEnabled)
            {
                this.enabledIdentitesCount--;
            }

            return this.elementIdentities.Remove(elementIdentity);
        }

        /// <summary>
        /// Removes all the elements by the enabled flag.
        /// </summary>
        /// <param name="enabled">Whether the identities are enabled or not.</param>
        public void RemoveByEnabled(bool enabled)
        {
            // Keys are copied with ToArray first because Remove changes the dictionary, and
            // enumerating it while it changes throws.
            foreach (var key in this.elementIdentities.Where(e => e.Value == enabled).Select(e => e.Key).ToArray())
            {
                // Goes through Remove rather than the dictionary so the enabled count drops with
                // each enabled key.
                this.Remove(key);
            }
        }

        /// <summary>
        /// Clear all elements.
        /// </summary>
        public void Clear()
        {
            this.elementIdentities.Clear();
            // The count is reset with the map so HasEnabledIdentites and HasDisabledIdentites both
            // read false on an empty set.
            this.enabledIdentitesCount = 0;
        }

        /// <summary>
        /// Enables or disables an element
        /// </summary>
        /// <param name="identity"> ReportElementIdentity to enable or disable.</param>
        /// <param name="enable"> Enable/Disable the element.</param>
        public void EnableElement(ReportElementIdentity identity, bool enable)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // Unlike Remove, an unknown identity is an error here, not a silent no-op.
            if (!this.elementIdentities.TryGetValue(identity, out bool isCurrentlyEnabled))
            {
                throw new ArgumentException("The identity doesn't exist in the collection", "identity");
            }

            // The count changes only on a real transition; setting the same state twice leaves it
            // unchanged. For example, 3 of 5 enabled and disabling an enabled one gives 2,
            // disabling it again still gives 2.
            if (isCurrentlyEnabled && !enable)
            {
                this.enabledIdentitesCount--;
            }
            else if (!isCurrentlyEnabled & enable)
            {
                this.enabledIdentitesCount++;
            }

            this.elementIdentities[identity] = enable;
        }

        /// <summary>
        /// Returns an enumerator that iterates through an element identity set.
        /// </summary>
        /// <returns>An enumerator that iterates through an element identity set.</returns>
        public IEnumerator<ReportElementIdentity> GetEnumerator()
        {
            return this.elementIdentities.Keys.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through an element identity set.
        /// </summary>
        /// <returns>An enumerator that iterates through an element identity set.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #region XML serialization methods

        /// <summary>
        /// Read the object from the Xml given by its XmlReader.
        /// </summary>
        /// <param name="adapterId">The id of the reporting adapter.</param>
        /// <param name="reader">The XmlReader containing the XML to deserialize from.</param>
        internal void ReadXml(int adapterId, XmlReader reader)
        {
            void ReadElement(XmlReader xmlReader)
            {
                // Moves back from any attribute to the element so IsEmptyElement and ReadFrom see
                // the whole element node.
                xmlReader.MoveToElement();
                if (xmlReader.IsEmptyElement)
                {
                    // An empty element has no child entity, so it is skipped and adds nothing.
                    xmlReader.Skip();
                    return;
                }

                // ReadFrom consumes the element and leaves the reader on the next sibling, which
                // is what advances the outer loop.
                if (XNode.ReadFrom(xmlReader) is XElement element)
                {
                    // A missing enabled attribute reads as disabled, while Add without a flag
                    // defaults to enabled.
                    var isEnabled = element.GetAttributeValue(EnabledAttributeName, false);

                    // The first child is taken as the serialized identity; First throws if the
                    // element has attributes but no child.
                    var identity = element.Elements().First().ToEntityIdentity(new ElementDeserializationContext(adapterId)) as ReportElementIdentity;
                    Add(identity, isEnabled);
                }
                else
                {
                    throw new XmlFormatException("Expected element wasn't found.");
                }
            }

            // A self-closing container means an empty set; Skip consumes it so ReadStartElement is
            // not called on an empty element.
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
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only "element" children are read. Any other child element is skipped so the
                    // loop always advances.
                    if (reader.LocalName.Equals("element", StringComparison.Ordinal))
                    {
                        ReadElement(reader);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            // Consumes the container's end tag so the caller's reader stands on the following
            // sibling.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Write the object in XML using the given XmlWriter.
        /// </summary>
        /// <param name="writer">by which the object was serialized to Xml.</param>
        internal void WriteXml(XmlWriter writer)
        {
            // Each entry is written as an "element" child carrying the enabled flag and the
            // identity's XML, the shape ReadXml expects back.
            writer.WriteEnumerable(this.elementIdentities, ElementName, (w, p) =>
            {
                w.WriteStartElement("element");
                w.WriteAttributeString(EnabledAttributeName, XmlConvert.ToString(p.Value));
                p.Key.ToXml().WriteTo(w);
                w.WriteEndElement();
            });
        }

        #endregion

        public TierElementSet DeepClone()
        {
            // The new set gets the same keys and flags; whether identity objects are copied
            // depends on the constructor, which re-adds the same references.
            return new TierElementSet(this.elementIdentities);
        }
    }
}
