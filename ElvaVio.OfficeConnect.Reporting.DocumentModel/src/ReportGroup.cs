namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// A report group: the parts of a sheet that were created from the children of one or more
    /// primary entities (one tier per entity). Each part is keyed by the combination of primary
    /// elements it shows (a <see cref="PrimaryElementSet"/>, one element from each tier).
    /// </summary>
    public class ReportGroup : IDeepCloneable<ReportGroup>
    {
        private const string IdAttributeName = "id";

        /// <summary>
        /// The primary element sets that have a part, with that part.
        /// </summary>
        private readonly Dictionary<PrimaryElementSet, Part> assignedParts = new Dictionary<PrimaryElementSet, Part>();

        private ReportGroupTierCollection tiers = new ReportGroupTierCollection(Enumerable.Empty<ReportGroupTier>());

        /// <summary>
        /// Raised when a part joins the group.
        /// </summary>
        public event EventHandler<GroupPartEventArgs> PartAdded;

        /// <summary>
        /// Raised when a part leaves the group.
        /// </summary>
        public event EventHandler<GroupPartEventArgs> PartRemoved;

        /// <summary>
        /// Used by XML loading, which fills the group from ReadXml.
        /// </summary>
        internal ReportGroup()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Creates a group with one tier for the primary entity, without elements yet.
        /// </summary>
        /// <param name="primaryEntity">The primary entity whose children make the group.</param>
        internal ReportGroup(GroupEntity primaryEntity) : this()
        {
            if (primaryEntity == null)
            {
                throw new ArgumentNullException(nameof(primaryEntity));
            }

            tiers = new ReportGroupTierCollection(new[] { new ReportGroupTier(primaryEntity, 0) });
            LastModifiedDate = DateTime.UtcNow;
            LastUpdatedDate = LastModifiedDate;
        }

        /// <summary>
        /// Gets the group identity.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the parts of the group.
        /// </summary>
        public IEnumerable<Part> Parts => assignedParts.Values;

        /// <summary>
        /// Gets the tiers of the group, lowest level first.
        /// </summary>
        public IEnumerable<ReportGroupTier> ReportGroupTiers => tiers.OrderBy(t => t.Level);

        /// <summary>
        /// Gets the primary entities (one for each tier).
        /// </summary>
        internal IEnumerable<GroupEntity> PrimaryEntities => ReportGroupTiers.Select(t => t.GroupEntity);

        /// <summary>
        /// Gets the identities of the primary entities (one for each tier).
        /// </summary>
        public IEnumerable<EntityIdentity> PrimaryEntityIdentities => ReportGroupTiers.Select(t => t.EntityIdentity);

        /// <summary>
        /// Gets every combination of the tiers' elements, enabled or not.
        /// </summary>
        public IEnumerable<PrimaryElementSet> PrimaryElementSets => GetCombinations(t => t.Elements);

        /// <summary>
        /// Gets the primary element sets that have a part.
        /// </summary>
        public IEnumerable<PrimaryElementSet> AssignedElementSets => assignedParts.Keys;

        /// <summary>
        /// Gets the combinations of enabled elements that have no part yet.
        /// </summary>
        public IEnumerable<PrimaryElementSet> UnassignedSets => GetCombinations(t => t.EnabledElements).Where(s => !assignedParts.ContainsKey(s));

        /// <summary>
        /// Gets the time (UTC) the group's elements or order were last changed.
        /// </summary>
        public DateTime LastModifiedDate { get; private set; }

        /// <summary>
        /// Gets the time (UTC) the group was last updated from the data source.
        /// </summary>
        public DateTime LastUpdatedDate { get; private set; }

        public void UpdateLastModifiedDate() => LastModifiedDate = DateTime.UtcNow;

        public void UpdateLastUpdatedDate() => LastUpdatedDate = DateTime.UtcNow;

        /// <summary>
        /// Adds a part for a primary element set.
        /// </summary>
        public void AddPart(PrimaryElementSet set, Part part)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (assignedParts.TryGetValue(set, out var existing))
            {
                RemoveAssigned(set, existing);
            }

            assignedParts.Add(set, part);
            PartAdded?.Invoke(this, new GroupPartEventArgs(part));
        }

        /// <summary>
        /// Gets the part of a primary element set, or null.
        /// </summary>
        public Part GetPart(PrimaryElementSet set)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            assignedParts.TryGetValue(set, out var part);
            return part;
        }

        /// <summary>
        /// Gets the primary element set of the part at a location, or null.
        /// </summary>
        public PrimaryElementSet GetPrimaryElementSet(Location location)
        {
            return assignedParts.FirstOrDefault(p => p.Value.Location.Equals(location)).Key;
        }

        /// <summary>
        /// Removes the part at a location from the group.
        /// </summary>
        /// <returns>True if the group held a part at the location.</returns>
        public bool RemovePart(Location location)
        {
            var set = GetPrimaryElementSet(location);
            if (set == null)
            {
                return false;
            }

            RemoveAssigned(set, assignedParts[set]);
            return true;
        }

        /// <summary>
        /// Determines whether an element is one of the group's primary elements.
        /// </summary>
        public bool ContainsElement(ReportElementIdentity element)
        {
            return tiers.Any(t => t.ContainsElement(element));
        }

        internal bool ContainsPrimaryEntity(GroupEntity primaryEntity)
        {
            return tiers.ContainsPrimaryEntityIdentity(primaryEntity);
        }

        /// <summary>
        /// Replaces the enabled elements of the group; parts of elements no longer enabled leave the group.
        /// </summary>
        public void SetEnabledElements(IEnumerable<ReportElementIdentity> elements) => SetElements(elements, true);

        /// <summary>
        /// Replaces the disabled elements of the group; parts of disabled elements leave the group.
        /// </summary>
        public void SetDisabledElements(IEnumerable<ReportElementIdentity> elements) => SetElements(elements, false);

        /// <summary>
        /// Enables and disables elements of the group; parts of disabled elements leave the group.
        /// An element in both sets ends disabled.
        /// </summary>
        public void EnableAndDisableElements(IEnumerable<ReportElementIdentity> elementsToEnable, IEnumerable<ReportElementIdentity> elementsToDisable)
        {
            foreach (var element in elementsToEnable ?? Enumerable.Empty<ReportElementIdentity>())
            {
                SetElementState(element, true);
            }

            foreach (var element in elementsToDisable ?? Enumerable.Empty<ReportElementIdentity>())
            {
                SetElementState(element, false);
            }

            RemoveInvalidParts();
        }

        /// <summary>
        /// Updates the group's elements to the current children of its primary entities: elements
        /// no longer there leave the group with their parts, new ones join it enabled, and the
        /// others keep their state.
        /// </summary>
        public void UpdateElements(IEnumerable<ReportElementIdentity> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            var current = new HashSet<ReportElementIdentity>(elements);
            foreach (var tier in tiers)
            {
                foreach (var element in tier.Elements.Where(e => !current.Contains(e)).ToArray())
                {
                    tier.RemoveElement(element);
                }
            }

            foreach (var element in current.Where(e => !ContainsElement(e)))
            {
                SetElementState(element, true);
            }

            RemoveInvalidParts();
        }

        /// <summary>
        /// Changes the entity (e.g. its instance) of the tier that has the same adapter and identity.
        /// </summary>
        internal void UpdateGroupEntity(GroupEntity newGroupEntity)
        {
            if (newGroupEntity == null)
            {
                throw new ArgumentNullException(nameof(newGroupEntity));
            }

            var items = tiers.ToArray();
            foreach (var tier in items.Where(t => t.GroupEntity.AdapterId == newGroupEntity.AdapterId && t.GroupEntity.Identity.Equals(newGroupEntity.Identity)))
            {
                tier.UpdateGroupEntityIdentity(newGroupEntity);
            }

            // The collection is keyed by entity, so it is built again with the new keys.
            tiers = new ReportGroupTierCollection(items);
        }

        /// <summary>
        /// Points the group at the parts with the same ids in a part set (such as a cloned or
        /// re-read sheet); sets whose part is gone are dropped.
        /// </summary>
        public void SyncParts(IDictionary<Guid, ReportPart> parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException(nameof(parts));
            }

            foreach (var pair in assignedParts.ToArray())
            {
                if (parts.TryGetValue(pair.Value.Id, out var part))
                {
                    assignedParts[pair.Key] = part;
                }
                else
                {
                    assignedParts.Remove(pair.Key);
                }
            }
        }

        /// <summary>
        /// Makes a copy with the same id, tiers and element sets; the copy refers to the same parts
        /// until <see cref="SyncParts"/> points it at others.
        /// </summary>
        public ReportGroup DeepClone()
        {
            var clone = new ReportGroup
            {
                Id = Id,
                tiers = tiers.DeepClone(),
                LastModifiedDate = LastModifiedDate,
                LastUpdatedDate = LastUpdatedDate
            };

            foreach (var pair in assignedParts)
            {
                clone.assignedParts.Add(pair.Key.DeepClone(), pair.Value);
            }

            return clone;
        }

        #region XML serialization

        /// <summary>
        /// Reads the group from the element the reader is on, up to and including its end tag.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="getPart">Finds a sheet part by its id (null if there is none).</param>
        internal void ReadXml(XmlReader reader, Func<Guid, ReportPart> getPart)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (getPart == null)
            {
                throw new ArgumentNullException(nameof(getPart));
            }

            reader.MoveToElement();
            Id = reader.GetAttributeValue<Guid>(IdAttributeName);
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
                    switch (reader.LocalName)
                    {
                        case ReportDocumentXmlNames.TiersElementName:
                            tiers = new ReportGroupTierCollection(reader.GetCollection(ReportDocumentXmlNames.TierElementName, r =>
                            {
                                var tier = new ReportGroupTier();
                                tier.ReadXml(r);
                                return tier;
                            }).ToList());
                            break;

                        case ReportDocumentXmlNames.ElementsElementName:
                            // Tiers are written first, so their adapter reads the identities.
                            var context = new ElementDeserializationContext(PrimaryEntities.FirstOrDefault()?.AdapterId ?? 0);
                            foreach (var element in reader.GetCollection(ReportDocumentXmlNames.ElementElementName, r => (XElement)XNode.ReadFrom(r)).ToList())
                            {
                                var part = getPart(element.GetAttributeValue<Guid>(ReportDocumentXmlNames.PartIdAttributeName));
                                if (part != null)
                                {
                                    var set = new PrimaryElementSet(element.Elements().Select(e => (ReportElementIdentity)e.ToEntityIdentity(context)));
                                    assignedParts[set] = part;
                                }
                            }
                            break;

                        case ReportDocumentXmlNames.LastModifedDateElementName:
                            LastModifiedDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc);
                            break;

                        case ReportDocumentXmlNames.LastUpdatedDateElementName:
                            LastUpdatedDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc);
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

                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the group's attributes and content; the caller writes its start and end tag.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(Id));

            writer.WriteEnumerable(ReportGroupTiers, ReportDocumentXmlNames.TiersElementName, (w, t) =>
            {
                w.WriteStartElement(ReportDocumentXmlNames.TierElementName);
                t.WriteXml(w);
                w.WriteEndElement();
            });

            writer.WriteEnumerable(assignedParts, ReportDocumentXmlNames.ElementsElementName, (w, p) =>
            {
                w.WriteStartElement(ReportDocumentXmlNames.ElementElementName);
                w.WriteAttributeString(ReportDocumentXmlNames.PartIdAttributeName, XmlConvert.ToString(p.Value.Id));
                foreach (var identity in p.Key)
                {
                    identity.ToXml().WriteTo(w);
                }

                w.WriteEndElement();
            });

            writer.WriteElementString(ReportDocumentXmlNames.LastModifedDateElementName, XmlConvert.ToString(LastModifiedDate, XmlDateTimeSerializationMode.Utc));
            writer.WriteElementString(ReportDocumentXmlNames.LastUpdatedDateElementName, XmlConvert.ToString(LastUpdatedDate, XmlDateTimeSerializationMode.Utc));
        }

        #endregion

        private void SetElements(IEnumerable<ReportElementIdentity> elements, bool enabled)
        {
            foreach (var tier in tiers)
            {
                tier.RemoveByEnabled(enabled);
            }

            foreach (var element in elements ?? Enumerable.Empty<ReportElementIdentity>())
            {
                SetElementState(element, enabled);
            }

            RemoveInvalidParts();
        }

        /// <summary>
        /// Sets the state of an element in the tier holding it; an element of no tier joins the
        /// lowest tier.
        /// </summary>
        private void SetElementState(ReportElementIdentity element, bool enabled)
        {
            var tier = tiers.FirstOrDefault(t => t.ContainsElement(element));
            if (tier != null)
            {
                tier.SetElementEnabled(element, enabled);
            }
            else
            {
                ReportGroupTiers.FirstOrDefault()?.AddElement(element, enabled);
            }
        }

        /// <summary>
        /// Removes the parts whose set holds an element that is gone or disabled.
        /// </summary>
        private void RemoveInvalidParts()
        {
            foreach (var pair in assignedParts.ToArray())
            {
                if (pair.Key.Any(e => tiers.All(t => t.IsElementEnabled(e) != true)))
                {
                    RemoveAssigned(pair.Key, pair.Value);
                }
            }
        }

        private void RemoveAssigned(PrimaryElementSet set, Part part)
        {
            assignedParts.Remove(set);
            PartRemoved?.Invoke(this, new GroupPartEventArgs(part));
        }

        /// <summary>
        /// The cartesian product of the tiers' elements, one element of each tier in level order.
        /// </summary>
        private IEnumerable<PrimaryElementSet> GetCombinations(Func<ReportGroupTier, IEnumerable<ReportElementIdentity>> elements)
        {
            var orderedTiers = ReportGroupTiers.ToArray();
            if (orderedTiers.Length == 0)
            {
                return Enumerable.Empty<PrimaryElementSet>();
            }

            IEnumerable<IEnumerable<ReportElementIdentity>> combinations = new[] { Enumerable.Empty<ReportElementIdentity>() };
            foreach (var tier in orderedTiers)
            {
                var tierElements = elements(tier).ToArray();
                combinations = combinations.SelectMany(c => tierElements.Select(e => c.Concat(new[] { e }))).ToArray();
            }

            return combinations.Select(c => new PrimaryElementSet(c)).ToArray();
        }
    }
}
