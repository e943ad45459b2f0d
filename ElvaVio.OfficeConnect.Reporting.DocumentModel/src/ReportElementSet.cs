using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents a collection of report element identities that have the
    /// same adapter ID and instance identity.
    /// </summary>
    public sealed class ReportElementSet : IXmlSerializable, IDeepCloneable<ReportElementSet>
    {
        private TypeElementSetCollection elementIdentities = new TypeElementSetCollection();

        private const string AdapterIdAttributeName = "adapterId";
        private const string InstanceElementName = "instance";
        private const string ElementsElementName = "elements";
        private const string DisabledElementsElementName = "disabledElements";

        internal const string XmlElementName = "elementSet";

        #region Properties

        public Identity InstanceIdentity { get; set; }

        /// <summary>
        /// Gets the adapter ID of the member's report element set.
        /// </summary>
        public int AdapterId { get; private set; }

        /// <summary>
        /// Gets the number of elements in the set.
        /// </summary>
        public int Count => elementIdentities.Sum(s => s.Count);

        #endregion Properties

        #region Public methods
        /// <summary>
        /// Gets all the element identities of a given <see cref="ReportElementType"/> stored
        /// internally.
        /// </summary>
        public IEnumerable<ReportElementIdentity> ElementIdentities() => ElementIdentities(ReportElementFilterOptions.AllEnabled);

        /// <summary>
        /// Gets all the element identities of a given <see cref="ReportElementType"/> stored
        /// internally.
        /// </summary>
        public IEnumerable<ReportElementIdentity> ElementIdentities(ReportElementFilterOptions options)
            => elementIdentities.SelectMany(s => ElementIdentities(s, options));

        /// <summary>
        /// Gets all the element identities of a given <see cref="ReportElementType"/> stored
        /// internally.
        /// </summary>
        /// <param name="type">The type to filter the elements.</param>
        public IEnumerable<ReportElementIdentity> ElementIdentities(ReportElementType type)
            => ElementIdentities(type, ReportElementFilterOptions.AllEnabled);

        /// <summary>
        /// Gets all the element identities of a given <see cref="ReportElementType"/> stored
        /// internally.
        /// </summary>
        /// <param name="type">The type to filter the elements.</param>
        public IEnumerable<ReportElementIdentity> ElementIdentities(ReportElementType type, ReportElementFilterOptions options)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            TypeElementSet set;
            if (!elementIdentities.TryGetItem(type, out set))
            {
                // An unknown type returns null, not an empty sequence, so callers must check the
                // result.
                return null;
            }

            return ElementIdentities(set, options);
        }

        public IEnumerable<ReportElementType> ElementTypes()
            => elementIdentities.Select(s => s.ElementType);

        internal ReportElementSet(int adapterId, Identity instanceIdentity)
        {
            // Adapter IDs must be zero or more. The instance identity is required because the
            // compatibility checks call Equals on it.
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(
                    AdapterIdAttributeName,
                    "Value must be greater than or equal to 0.");
            }
            if (instanceIdentity == null)
            {
                throw new ArgumentNullException("instanceIdentity");
            }

            this.AdapterId = adapterId;
            this.InstanceIdentity = instanceIdentity;
        }

        /// <summary>
        /// Used for serializer.
        /// </summary>
        internal ReportElementSet() { }

        /// <summary>
        /// Adds a report element to the set.
        /// </summary>
        /// <param name="identity">Report element to add.</param>
        public void AddElementIdentity(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }
            AddElementIdentity(identity, true);
        }

        /// <summary>
        /// Adds a report element to the set.
        /// </summary>
        /// <param name="identity">Report element to add.</param>
        /// <param name="enabled">Determines if the element is going to be enabled or not.</param>
        public void AddElementIdentity(ReportElementIdentity identity, bool enabled)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            var identityInfo = new ReportElementIdentityInfo(identity, enabled);
            TypeElementSet typeElementIdentities;
            // Adding to an existing type: a new identity is inserted. An existing non-injected
            // identity only has its enabled state updated. An existing injected identity is
            // removed and re-added, so the stored info loses its Injected flag.
            if (elementIdentities.TryGetItem(identity.ElementType, out typeElementIdentities))
            {
                ReportElementIdentityInfo existingIdentityInfo;
                if (!typeElementIdentities.TryGetValue(identity, out existingIdentityInfo))
                {
                    typeElementIdentities.Add(identity, identityInfo);
                }
                else if (!existingIdentityInfo.Injected) 
                {
                    typeElementIdentities.EnableElementIdentity(identity, enabled);
                }
                else // The element was injected so we should remove the existing element and add it again
                {
                    typeElementIdentities.Remove(identity);
                    typeElementIdentities.Add(identity, identityInfo);
                }
            }
            else
            {
                // The first identity of a type creates that type's group. The shown code never
                // leaves an empty group in the collection.
                elementIdentities.Add(new TypeElementSet(identity.ElementType)
                {
                    { identity, identityInfo }
                });
            }
        }

        /// <summary>
        /// Removes all element identities based on <see cref="ReportElementFilterOptions"/>.
        /// </summary>
        /// <param name="options">
        /// Determines which identities should be removed.
        /// </param>
        public void RemoveElementIdentities(ReportElementFilterOptions options)
        {
            // ToArray takes a snapshot first, since RemoveElementIdentity changes the groups that
            // the lazy query is reading.
            foreach (var id in ElementIdentities(options).ToArray())
            {
                RemoveElementIdentity(id);
            }
        }

        /// <summary>
        /// Removes a report element from the set.
        /// </summary>
        /// <param name="identity">Report element to remove.</param>
        /// <returns>
        /// True if the element was removed, otherwise false.
        /// </returns>
        public bool RemoveElementIdentity(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            bool removed = false;

            TypeElementSet typeElementIdentities;
            if (elementIdentities.TryGetItem(identity.ElementType, out typeElementIdentities))
            {
                removed = typeElementIdentities.Remove(identity);

                // An empty type group is dropped so that types and the HasEnabledIdentites checks
                // stay accurate. The return value then reflects removal of the group, which is
                // true when the group was found.
                if (typeElementIdentities.Count == 0)
                {
                    removed = elementIdentities.Remove(identity.ElementType);
                }
            }

            return removed;
        }

        /// <summary>
        /// Removes all elements in the set that have a type matched by
        /// <paramref name="match"/>.
        /// </summary>
        /// <remarks>
        /// Does not remove inner element sets and elements.
        /// </remarks>
        ///<param name="match">Determines if a type is to be removed from the set.</param>
        ///<returns>
        /// The number of elements removed.
        /// </returns>
        public int RemoveWhere(Predicate<ReportElementType> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            int removed = 0;

            var types = new List<TypeElementSet>();

            // This loop cannot remove elements because the collection is being enumerated.
            foreach (TypeElementSet type in elementIdentities)
            {
                if (match(type.ElementType))
                {
                    // The count is summed per group before removal. It includes enabled, disabled
                    // and injected identities alike.
                    removed += type.Count;
                    types.Add(type);
                }
            }

            // Remove the elements after the loop.
            types.ForEach(s => elementIdentities.Remove(s.ElementType));

            return removed;
        }

        /// <summary>
        /// Enables/Disables a <see cref="ReportElementIdentity"/> instance based on its
        /// type.
        /// </summary>
        /// <param name="identity">The type of the element to enable/disable.</param>
        /// <param name="enable">Determines whether the element is going to be
        /// enabled or not.</param>
        public void EnableElementIdentity(ReportElementIdentity identity, bool enable)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            TypeElementSet typeElementIdentities;
            if (!elementIdentities.TryGetItem(identity.ElementType, out typeElementIdentities))
            {
                return;
            }

            typeElementIdentities.EnableElementIdentity(identity, enable);
        }

        /// <summary>
        /// Determines if the given identity is an enabled identity in the underlying collection.
        /// </summary>
        public bool IsElementEnabled(ReportElementIdentity identity)
        {
            ReportElementIdentityInfo identityInfo;

            return TryGetReportElementIdentityInfo(identity, out identityInfo) && identityInfo.Enabled;
        }

        /// <summary>
        /// Determines if the given identity is an disabled identity in the underlying collection.
        /// </summary>
        public bool IsElementDisabled(ReportElementIdentity identity)
        {
            ReportElementIdentityInfo identityInfo;

            return TryGetReportElementIdentityInfo(identity, out identityInfo) && !identityInfo.Enabled;
        }

        /// <summary>
        /// Determines if the given identity is an identity in the underlying collection.
        /// </summary>
        public bool Contains(ReportElementIdentity identity)
        {
            ReportElementIdentityInfo identityInfo;

            return TryGetReportElementIdentityInfo(identity, out identityInfo);
        }

        internal bool ContainsEnabledElementsOfType(ReportElementType key)
        {
            TypeElementSet typeElementIdentities;
            // A missing type leaves the out value null, which the next check treats as having no
            // enabled identities.
            elementIdentities.TryGetItem(key, out typeElementIdentities);

            if (typeElementIdentities == null || !typeElementIdentities.HasEnabledIdentites)
            {
                return false;
            }

            return true;
        }
        internal bool IsInstanceCompatible(DataInstance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(InstanceElementName);
            }

            // This requires both the adapter ID and the instance identity to match. It assumes
            // InstanceIdentity is set, which a deserialized set without an instance child does not
            // satisfy.
            return (this.AdapterId == instance.DataAdapterId
                    && this.InstanceIdentity.Equals(instance.Id));
        }

        public bool IsSetCompatible(ReportElementSet set)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }

            return AdapterId == set.AdapterId && this.InstanceIdentity.Equals(set.InstanceIdentity);
        }

        /// <summary>
        /// Clears all the elements from the set.
        /// </summary>
        public void Clear()
        {
            elementIdentities.Clear();
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Determines if the provided element set has types in common with the
        /// current one.
        /// </summary>
        /// <param name="other">The other set to compare with.</param>
        /// <returns>True if both types have types in common, otherwise false.</returns>
        internal bool HasTypesInCommonWith(ReportElementSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (!IsSetCompatible(other))
            {
                return false;
            }

            foreach (TypeElementSet typeSet in other.elementIdentities)
            {
                TypeElementSet localTypeSet;
                // A type counts as shared only if neither side's group holds injected identities.
                // Sets with a different adapter or instance never share types.
                if (!typeSet.HasInjectedIdentites && elementIdentities.TryGetItem(typeSet.ElementType, out localTypeSet)
                    && !localTypeSet.HasInjectedIdentites)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes all the reports elements (except the one with enabled == <c>false</c>) in common with <paramref name="other"/> among types.
        /// </summary>
        /// <param name="other">The <see cref="ReportElementSet"/> containing the types which will be removed
        /// from the current one. If one or more element identities have the same type with the calling instance
        /// they will be removed permanently.</param>
        internal void RemoveTypesInCommonWith(ReportElementSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (!IsSetCompatible(other))
            {
                return;
            }

            // This removes whole local groups, including disabled identities, for every type
            // present in other. Incompatible sets are ignored silently.
            foreach (var elementType in other.elementIdentities.Select(e =>e.ElementType))
            {
                elementIdentities.Remove(elementType);
            }
        }

        /// <summary>
        /// Removes all the enabled elements that are of the same type as the provided ones,
        /// it also removes the disabled elements that have identity in common with the provided ones.
        /// <param name="idenitities">Represents the identities that are going to be added to the current element identities. This method is used in order not to allow two report elements of the same type. This basically means that single report elements, such as drillbacks, can only ever be in the set once.</param>
        public void ReplaceElementsOfSameType(IEnumerable<ReportElementIdentity> identities)
        {
            if (identities == null)
            {
                throw new ArgumentNullException("identities");
            }

            ReplaceElementsOfSameType(identities, true);
        }

        /// <summary>
        /// Removes all the enabled elements that are of the same type as the provided ones,
        /// it also removes the disabled elements that have identity in common with the provided ones.
        /// <param name="idenitities">Represents the identities that are going to be added to the current element identities. This method is used in order not to allow two report elements of the same type. This basically means that single report elements, such as drillbacks, can only ever be in the set once.</param>
        /// <param name="enabled">Determines if the element is going to be enabled or not.</param>
        public void ReplaceElementsOfSameType(IEnumerable<ReportElementIdentity> identities, bool enabled)
        {
            if (identities == null)
            {
                throw new ArgumentNullException("identities");
            }

            // Each incoming type fully replaces the existing group of that type, whatever its
            // enabled state. Duplicate identities within one call make ToDictionary throw.
            foreach (var type in identities.GroupBy(id => id.ElementType))
            {
                elementIdentities.Remove(type.Key);
                elementIdentities.Add(new TypeElementSet(type.Key, type.ToDictionary(i => i, i => new ReportElementIdentityInfo(i, enabled))));
            }
        }

        public void RemoveElementsOfType(ReportElementType reportElementType)
        {
            if (reportElementType == null)
            {
                throw new ArgumentNullException("reportElementType");
            }

            // this will require that all items in this collection are removed.
            elementIdentities.Remove(reportElementType);
        }

        /// <summary>
        /// Adds all the elements that are in <paramref name="other"/> into this instance.
        /// </summary>
        internal void UnionWith(ReportElementSet other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (!IsSetCompatible(other))
            {
                return;
            }

            foreach (TypeElementSet otherTypeSet in other.elementIdentities)
            {
                TypeElementSet localTypeSet;
                // Local entries win. Only identities missing locally are copied, with a copy of
                // other's info. A type absent locally takes a copy of other's group.
                if (elementIdentities.TryGetItem(otherTypeSet.ElementType, out localTypeSet))
                {
                    foreach (var otherElementPair in otherTypeSet)
                    {
                        ReportElementIdentityInfo localElement;
                        if (!localTypeSet.TryGetValue(otherElementPair.Key, out localElement))
                        {
                            localTypeSet.Add(otherElementPair.Key, new ReportElementIdentityInfo(otherElementPair.Value.Identity, otherElementPair.Value.Enabled));
                        }
                    }
                }
                else
                {
                    elementIdentities.Add(otherTypeSet.DeepClone());
                }
            }
        }

        /// <summary>
        /// The result takes its adapter and instance from the first set and must match every set.
        /// For each type, only the first set with an enabled identity of that type contributes its
        /// group, copied with enabled flags kept and injected flags cleared. Groups with only
        /// disabled identities are dropped.
        /// </summary>
        internal static ReportElementSet Combine(IEnumerable<ReportElementSet> sets)
        {
            if (sets == null)
            {
                throw new ArgumentNullException("sets");
            }

            // An empty sequence throws here, since there is no adapter or instance to base the
            // result on.
            ReportElementSet first = sets.FirstOrDefault();
            if (first == null)
            {
                throw new ArgumentException("One or more sets must be specified.", "sets");
            }

            var combinedSet = new ReportElementSet(first.AdapterId, first.InstanceIdentity);
            foreach (var set in sets)
            {
                if (!set.IsSetCompatible(combinedSet))
                {
                    throw new InvalidOperationException(
                        "Only element sets with the same adapter ID and instance ID can be combined.");
                }

                foreach (var typeSet in set.elementIdentities)
                {
                    if (typeSet.HasEnabledIdentites && !combinedSet.elementIdentities.Contains(typeSet.ElementType))
                    {
                        combinedSet.elementIdentities.Add(new TypeElementSet(typeSet.ElementType, typeSet.ToDictionary(i => i.Key, i => new ReportElementIdentityInfo(i.Key, i.Value.Enabled))));
                    }
                }
            }

            return combinedSet;
        }
        #endregion

        #region IReportElementSetMember
        /// <summary>
        /// Changes the element identity provided into a new element identity always setting the <see cref="ReportElementIdentityInfo.Injected"/>
        /// flag to false. Note also that this method would preserve the <see cref="ReportElementIdentityInfo.Enabled"/> status of the replaced 
        /// blob identity.
        /// </summary>
        /// <param name="existingIdentities">The IMultidimensionalIdentities to be removed, these can also be multiple blob colAddresses. The enabled flag must be the same for every existing blob colAddresses</param>
        /// <param name="newIdentity">The new IMultidimensionalIdentities to replace the existing ones</param>
        /// <returns><see cref="ReplaceResult"/> flag indicating the result of the replacement</returns>
        internal ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            return Replace(existingIdentities, newIdentities, ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled);
        }

        /// <summary>
        /// Validates everything before it mutates anything. Every identity in existingIdentities
        /// must be present, or NoMatchFound is returned and the set is left unchanged. The
        /// single-per-type rule is also checked first, so a rejected replace never leaves the set
        /// half changed.
        /// </summary>
        private ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities, ReportElementFilterOptions options)
        {
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("The set can't be null or empty", "existingIdentities");
            }

            // Get all the IMultidimensionalIdentities from this set, including disabled ones.
            IEnumerable<ReportElementIdentity> currentElements = ElementIdentities(options);
            // options includes Enabled and Disabled but not the injected flags, so injected
            // identities are not available for removal here.
            if (!currentElements.Any())
            {
                return ReplaceResult.NoMatchFound;
            }

            HashSet<ReportElementIdentity> availableIdentities = new HashSet<ReportElementIdentity>(currentElements);

            // A null newIdentities is treated as empty, so Replace can act as a pure removal.
            if (null == newIdentities)
            {
                newIdentities = Enumerable.Empty<ReportElementIdentity>();
            }

            // At least one existing IMultidimensionalIdentity must exist within the set we're modifying.
            HashSet<ReportElementIdentity> elementsToRemove = new HashSet<ReportElementIdentity>(existingIdentities);

            // If any new IMultidimensionalIdentity prevents multiple same element type, then we need to know the types to
            //  be able to find and reject any existing IMultidimensionalIdentity of the same type. 
            HashSet<ReportElementType> preventMultipleTypes =
                            new HashSet<ReportElementType>(availableIdentities
                                                                .Where(identity => identity.ElementType.PreventMultiplePerCoordinate)
                                                                .Select(identity => identity.ElementType));

            foreach (var toRemove in elementsToRemove)
            {
                if (!availableIdentities.Contains(toRemove))
                {
                    return ReplaceResult.NoMatchFound;
                }

                if (preventMultipleTypes.Count > 0 && toRemove.ElementType.PreventMultiplePerCoordinate)
                {
                    preventMultipleTypes.Remove(toRemove.ElementType);
                }
            }

            // IF there are elements that restrict multiple same types, THEN validate restriction.
            if (preventMultipleTypes.Count > 0)
            {
                var groups = newIdentities.GroupBy(i => i.ElementType);
                // A new identity of a single-per-coordinate type is rejected in two cases. One is
                // when an identity of that type stays in the set. The other is when the new
                // identities hold two or more of that type. Example: replacing A with B1 and B2,
                // where the type prevents multiples, gives MultipleElementsOfSameTypeNotAllowed.
                if (groups.Where(type => type.Key.PreventMultiplePerCoordinate)
                          .Any(type => preventMultipleTypes.Contains(type.Key) || type.HasMoreThanOneItem()))
                {
                    return ReplaceResult.MultipleElementsOfSameTypeNotAllowed;
                }
            }

            foreach (var toRemove in elementsToRemove)
            {
                RemoveElementIdentity(toRemove);
            }

            // New identities are added through AddElementIdentity(identity), so they are always
            // enabled and never injected, whatever state the removed identities had.
            foreach (var toAdd in newIdentities)
            {
                AddElementIdentity(toAdd);
            }

            return ReplaceResult.Success;
        }
        #endregion IReportElementSetMember

        #region IXmlSerializable

        public void ReadXml(XmlReader reader)
        {
            XElement root = XNode.ReadFrom(reader) as XElement;
            if (root == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }

            // adapterId is read before anything else because the identity factory and the element
            // context both need it.
            this.AdapterId = root.GetAttributeValue<int>(AdapterIdAttributeName);
            var context = new ElementDeserializationContext(this.AdapterId);

            // read the associated instance identity
            XElement instance = root.GetElement(InstanceElementName);
            // The instance identity is taken from the first child of the instance element. If that
            // element has no child, InstanceIdentity stays unset.
            var instanceIdentityElement = instance.Elements().FirstOrDefault();
            if (instanceIdentityElement != null)
            {
                this.InstanceIdentity =
                    DataAdapter.CreateIdentity(this.AdapterId, instanceIdentityElement);
            }

            var elements = root.Element(ElementsElementName);

            if (elements != null)
            {
                foreach (var element in elements.Elements())
                {
                    AddIdentity(element, context, true);
                }
            }

            // Enabled elements are read before disabled ones. An identity listed in both ends up
            // disabled, because re-adding a non-injected identity only updates its state.
            var disabledElements = root.Element(DisabledElementsElementName);
            if (disabledElements == null)
            {
                return;
            }

            foreach (var element in disabledElements.Elements())
            {
                AddIdentity(element, context, false);
            }
        }

        void AddIdentity(XElement elementIdentity, ElementDeserializationContext context, bool enable)
        {
            // If the parsed entity is not a ReportElementIdentity, the cast gives null and
            // AddElementIdentity throws.
            AddElementIdentity(elementIdentity.ToEntityIdentity(context) as ReportElementIdentity, enable);
        }

        public void WriteXml(XmlWriter writer)
        {
            var root = new XElement(
                XmlElementName,
                new XAttribute(AdapterIdAttributeName, AdapterId),
                new XElement(InstanceElementName, InstanceIdentity.ToXml()));

            // Only non-injected identities are written, since the injected filter flags are not
            // requested. Empty sections are omitted, which ReadXml accepts.
            IEnumerable<ReportElementIdentity> enabledIdentities = ElementIdentities(ReportElementFilterOptions.Enabled);
            if (enabledIdentities.Any())
            {
                root.Add(new XElement(ElementsElementName, enabledIdentities.Select(id => id.ToXml())));
            }

            IEnumerable<ReportElementIdentity> disabledIdentities = ElementIdentities(ReportElementFilterOptions.Disabled);
            if (disabledIdentities.Any())
            {
                root.Add(new XElement(DisabledElementsElementName, disabledIdentities.Select(id => id.ToXml())));
            }

            root.WriteTo(writer);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion

        #region IDeepCloneable
        /// <summary>
        /// Creates a deep copy <see cref="ReportElementSet"/> from this instance.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        public ReportElementSet DeepClone()
        {
            // The comparer is copied so that type lookups in the clone behave as in the original.
            // InstanceIdentity is shared by reference, while each type group is cloned.
            var newSet = new ReportElementSet
            {
                AdapterId = this.AdapterId,
                InstanceIdentity = this.InstanceIdentity,
                elementIdentities = new TypeElementSetCollection(this.elementIdentities.Comparer)
            };

            foreach (var typeElementSet in elementIdentities)
            {
                newSet.elementIdentities.Add(typeElementSet.DeepClone());
            }

            return newSet;
        }

        #endregion IDeepCloneable

        #region Private methods
        /// <summary>
        /// Filter rules: None returns every element. Enabled/Disabled pick non-injected elements by
        /// state, and EnabledInjected/DisabledInjected pick injected ones. When Calendar or
        /// Standard flags are also set, the state result is replaced by a kind check. This happens
        /// only if the element already passed a state flag or no state flag was given. So
        /// Enabled|CalendarElements yields enabled, non-injected calendar identities, and
        /// CalendarElements alone yields every calendar identity.
        /// </summary>
        static IEnumerable<ReportElementIdentity> ElementIdentities(TypeElementSet set, ReportElementFilterOptions options)
        {
            bool includeAll = options == ReportElementFilterOptions.None;
            bool includeEnabled = includeAll || options.HasFlag(ReportElementFilterOptions.Enabled);
            bool includeDisabled = includeAll || options.HasFlag(ReportElementFilterOptions.Disabled);

            bool includeCalendarItems = includeAll || options.HasFlag(ReportElementFilterOptions.CalendarElements);
            bool includeStandardItems = includeAll || options.HasFlag(ReportElementFilterOptions.StandardElements);

            bool includeEnabledInjected = includeAll || options.HasFlag(ReportElementFilterOptions.EnabledInjected);
            bool includeDisabledInjected = includeAll || options.HasFlag(ReportElementFilterOptions.DisabledInjected);

            // True when only kind flags are set. The kind test then decides inclusion on its own,
            // whatever the enabled or injected state.
            bool noEnabledFilter = !includeEnabled && !includeDisabled && !includeEnabledInjected && !includeDisabledInjected;

            foreach (var element in set)
            {
                if (includeAll)
                {
                    yield return element.Key;
                    continue;
                }

                bool include = false;
                if (!element.Value.Injected)
                {
                    include = (element.Value.Enabled && includeEnabled) || (!element.Value.Enabled && includeDisabled);
                }
                else
                {
                    include = (element.Value.Enabled && includeEnabledInjected) || (!element.Value.Enabled && includeDisabledInjected);
                }

                // The kind test overwrites include rather than combining with it. That is safe
                // only because the guard lets through elements that already passed, or all
                // elements when no state flag was given.
                if ((includeStandardItems || includeCalendarItems) && (include || noEnabledFilter))
                {
                    bool isCalendarItem = element.Key is CalendarElementIdentity;
                    include = (includeCalendarItems && isCalendarItem) || (includeStandardItems && !isCalendarItem);
                }

                if (include)
                {
                    yield return element.Key;
                }
            }
        }

        bool TryGetReportElementIdentityInfo(ReportElementIdentity identity, out ReportElementIdentityInfo reportElementIdentityInfo)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            reportElementIdentityInfo = null;
            TypeElementSet typeElementIdentities;

            // reportElementIdentityInfo is cleared first so that it is defined when the type
            // lookup fails and short-circuits.
            return elementIdentities.TryGetItem(identity.ElementType, out typeElementIdentities) 
                && typeElementIdentities.TryGetValue(identity, out reportElementIdentityInfo);
        }

        #endregion Private methods
    }
}
