using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Represents a report criteria, which corresponds to the query that needs to be executed.
    /// </summary>
    [XmlRoot("criteria")]
    [DebuggerDisplay("ElementSetCount:{elementSets.Count}")]
    public class ReportCriteria : IReportPartContent, IXmlSerializable, IDeepCloneable<IReportPartContent>
    {
        /// <summary>
        /// Holds at most one set per data instance when built through AddElementSet; ReadXml and
        /// Combine add without that check.
        /// </summary>
        private List<ReportElementSet> elementSets = new List<ReportElementSet>();

        #region Properties
        /// <summary>
        /// Gets the element name for the ReportPart.
        /// </summary>
        public string ElementName
        {
            get { return "criteria"; }
        }

        /// <summary>
        /// Gets the element sets that make this report criteria.
        /// </summary>
        public IEnumerable<ReportElementSet> ElementSets
        {
            // The wrapper is read-only, but the sets inside it are live and can change this
            // criteria.
            get { return elementSets.AsReadOnly(); }
        }

        /// <summary>
        /// Gets a value indicating whether this report criteria has element sets.
        /// </summary>
        public bool HasElementSets
        {
            get { return elementSets.Any(); }
        } 
        #endregion

        #region Methods
        #region Public Methods

        /// <summary>
        /// Gets the element identities for a given instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Returns the element identities for given instance.</returns>
        public IEnumerable<ReportElementIdentity> GetElementIdentities(DataInstance instance)
        {
            return GetElementIdentities(instance, ReportElementFilterOptions.AllEnabled);
        }

        /// <summary>
        /// Gets the element identities for a given instance applying the corresponding filter options.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="options">The filtering options for the operation.</param>
        /// <returns>The element identities that match the filtering options for the instance.</returns>
        public IEnumerable<ReportElementIdentity> GetElementIdentities(DataInstance instance, ReportElementFilterOptions options)
        {
            var set = GetElementSet(instance);
            // An instance without a set gives an empty sequence, never null.
            return set?.ElementIdentities(options) ?? Enumerable.Empty<ReportElementIdentity>();
        }

        /// <summary>
        /// Adds an element set to the criteria for a given instance. Corresponds to a ORE_set within a ORE_get.
        /// </summary>
        /// <param name="instance">The instance that this element set is being added for.</param>
        /// <returns>Returns the added element set.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="instance"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">
        /// An element set already exists with this adapter id and instance identity.
        /// </exception>
        public ReportElementSet AddElementSet(DataInstance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Uniqueness is by compatibility with the instance, the same test GetElementSet uses,
            // so a second compatible set can't be added.
            ReportElementSet elementSet = GetElementSet(instance);
            if (elementSet != null)
            {
                throw new InvalidOperationException("An element set already exists with this adapter id and instance identity.");
            }

            elementSet = new ReportElementSet(instance.DataAdapterId, instance.Id);
            elementSets.Add(elementSet);
            return elementSet;
        }

        /// <summary>
        /// Removes the given element set from the criteria.
        /// </summary>
        /// <param name="elementSet">The element set to remove.</param>
        public void RemoveElementSet(ReportElementSet elementSet)
        {
            if (elementSet == null)
            {
                throw new ArgumentNullException("elementSet");
            }

            // A set that isn't held here is ignored; no error.
            elementSets.Remove(elementSet);
        }

        /// <summary>
        /// Removes the element identities for the given instance.
        /// </summary>
        /// <param name="instance">The instance. </param>
        /// <param name="identity">The element identity to be removed.</param>
        /// <returns>True if the element identity was removed, otherwise false.</returns>
        public bool RemoveElementIdentity(DataInstance instance, ReportElementIdentity identity)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            var removed = false;
            var elementSet = GetElementSet(instance);

            if (elementSet != null)
            {
                // The removal result from the set is kept unless the set empties, in which case it
                // becomes the result of dropping the set.
                removed = elementSet.RemoveElementIdentity(identity);

                // Both enabled and disabled identities count, so a set holding only disabled
                // identities stays.
                if (!elementSet.ElementIdentities(ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled).Any())
                {
                    removed = elementSets.Remove(elementSet);
                }
            }

            return removed;
        }

        /// <summary>
        /// Returns a value that indicates whether this report criteria has types in common with another report criteria.
        /// </summary>
        /// <param name="other">The other criteria.</param>
        /// <returns>True if report criteria have types in common, otherwise false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
        public bool HasTypesInCommonWith(ReportCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Only sets with the same adapter id and instance identity on both sides are compared;
            // sets with no partner never count.
            return GetMatchingElementSets(other).Any(t => t.Item1.HasTypesInCommonWith(t.Item2));
        }

        /// <summary>
        /// Removes types in common between this report criteria and other.
        /// </summary>
        /// <param name="other">The other criteria.</param>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
        public void RemoveTypesInCommonWith(ReportCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            var matches = GetMatchingElementSets(other);
            foreach (var match in matches)
            {
                // Only this criteria changes; other is read only.
                match.Item1.RemoveTypesInCommonWith(match.Item2);
            }
        }

        /// <summary>
        /// Modifies this report criteria to include all the element identities in the other report criteria.
        /// </summary>
        /// <param name="other">The other criteria.</param>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
        public void UnionWith(ReportCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            var matches = GetMatchingElementSets(other);
            foreach (var match in matches)
            {
                // Sets in other with no matching set here are not added, so the union never brings
                // in new data instances.
                match.Item1.UnionWith(match.Item2);
            }
        }

        /// <summary>
        /// Combines the ReportCriteria's.
        /// </summary>
        /// <param name="criteriaSets">The ReportCriteria's to be combined.</param>
        /// <returns>Returns the combined Report Criteria.</returns>
        public static ReportCriteria Combine(params ReportCriteria[] criteriaSets)
        {
            // Null entries inside a non-empty array are allowed and skipped below; a null or empty
            // array throws.
            if (criteriaSets.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "criteriaSets");
            }

            var overallCriteria = new ReportCriteria();

            // Group each ReportElementSet by AdapteId and InstanceIdentity and then combine them each into one ReportElementSet.
            // Each combined ReportElementSet will use the same AdapteId and InstanceIdentity from its group.
            var elementSets = from criteria in criteriaSets where criteria != null select criteria.ElementSets;
            var flattenedsets = elementSets.SelectMany(es => es);
            // Grouping is by adapter id and instance identity, so sets from different criteria for
            // one instance merge into one. For example, two criteria each holding a set for the
            // same instance give one combined set.
            var groupedSets = flattenedsets.GroupBy(es => new { es.AdapterId, es.InstanceIdentity });
            foreach (var sets in groupedSets)
            {
                overallCriteria.elementSets.Add(ReportElementSet.Combine(sets));
            }

            return overallCriteria;
        }

        /// <summary>
        /// Returns the element set of this ReportCriteria that is compatibe with the specified DataInstance.
        /// </summary>
        /// <param name="instance">The instance corresponding to the element set being looked for.</param>
        /// <returns>An existing ReportElementSet is found that is compatible with the given DataInstance, it is returned; otherwise NULL.</returns>
        public ReportElementSet GetElementSet(DataInstance instance)
        {
            // The first compatible set in list order wins.
            return ElementSets.FirstOrDefault(es => es.IsInstanceCompatible(instance));
        }

        /// <summary>
        /// Finds all matching element sets between two reports.
        /// </summary>
        /// <param name="other">The other ReportCriteria to search.</param>
        /// <returns>An enumeration of all matching reports</returns>
        private IEnumerable<Tuple<ReportElementSet, ReportElementSet>> GetMatchingElementSets(ReportCriteria other)
        {
            // A join, so if either side holds two sets with the same key, each pairing shows up.
            return from elementSet in ElementSets
                   join otherElementSet in other.ElementSets
                    on new { elementSet.AdapterId, elementSet.InstanceIdentity } equals new { otherElementSet.AdapterId, otherElementSet.InstanceIdentity }
                   select new Tuple<ReportElementSet, ReportElementSet>(elementSet, otherElementSet);
        }

        /// <summary>
        /// Performs a replace operation, modifying all element identities that are equal to the existing identities in the specified element set
        /// to the new identities specified.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="existingIdentities">The existing identities.</param>
        /// <param name="newIdentities">The new identities.</param>
        /// <returns>Returns a <see cref="ReplaceResult"/> indicating the result of the replace operation.</returns>
        public ReplaceResult Replace(DataInstance instance, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            // Only existingIdentities is checked here; instance and newIdentities pass straight
            // through.
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("The set can't be null or empty", "existingIdentities");
            }

            var elementSet = GetElementSet(instance);
            if (elementSet == null)
            {
                return ReplaceResult.NoMatchFound;
            }

            var result = elementSet.Replace(existingIdentities, newIdentities);
            // The set is dropped only after a successful replace that left it with neither enabled
            // nor disabled identities.
            if (result == ReplaceResult.Success && !elementSet.ElementIdentities(ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled).Any())
            {
                elementSets.Remove(elementSet);
            }

            return result;
        }
        #endregion Public Methods

        #region IXmlSerializable Implementation
        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // An empty criteria element is consumed whole and leaves the sets as they were.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            if (reader.NodeType == XmlNodeType.Element)
            {
                // Child elements other than elementSet stop the loop; the reader then leaves them
                // unread.
                reader.ReadStartElement();

                while (reader.MoveToContent() == XmlNodeType.Element && string.CompareOrdinal(reader.Name, "elementSet") == 0)
                {
                    var elementSet = new ReportElementSet();
                    // Each ReportElementSet.ReadXml must move past its own element, or this loop
                    // never ends.
                    elementSet.ReadXml(reader);
                    elementSets.Add(elementSet);
                }
            }

            // Moves past the closing criteria tag so the caller's reader continues after this
            // element.
            reader.Read();
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Only the children are written; the wrapping criteria element is left to the caller,
            // matching what ReadXml expects.
            foreach (var elementSet in elementSets)
            {
                elementSet.WriteXml(writer);
            }
        }

        /// <summary>
        /// Must return null. This represents the underlying schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Returns a deep copy of this report criteria.
        /// </summary>
        public IReportPartContent DeepClone()
        {
            var clone = new ReportCriteria();
            // Each set is cloned, so changes to the clone never reach this criteria's sets.
            clone.elementSets = new List<ReportElementSet>(elementSets.Select(es => es.DeepClone()));
            return clone;
        }
        #endregion
    }
}
