/*
 * Records how a part was expanded, as a tree. Each instance holds the entities it was expanded
 * for, its child nodes in insertion order, and a map from each child's correlation id to that
 * child's expansion info, or null when the child was not expanded. Callers build the tree with
 * AddNonExpandedChild and AddExpandedChild. They then query it through TryGetChildExpansionInfo,
 * GetDescendantsCriteria and GetDescendantsCount. A node without its own hierarchy options
 * inherits them from the nearest ancestor that has them, through a parent link that
 * AddExpandedChild sets.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Provides information about how the part was expanded for the purpose of building
    /// the report. Enables the client to query the hierarchy as it was when the report
    /// was built.
    /// </summary>
    public class PartExpansionInfo
    {
        /// <summary>
        /// Keyed by correlation id. Dictionary.Add throws ArgumentException when a second child has
        /// the same id. A null value marks a child that was not expanded.
        /// </summary>
        private readonly Dictionary<long, PartExpansionInfo> childrenInfo = new Dictionary<long, PartExpansionInfo>();
        private readonly List<HierarchyNode> children = new List<HierarchyNode>();
        private readonly HierarchyOptions hierarchyOptions;
        /// <summary>
        /// Set only by AddExpandedChild, and only on children without their own options. It is used
        /// solely for the upward walk to inherited options.
        /// </summary>
        private PartExpansionInfo parent;
        /// <summary>
        /// Counts AddExpandedChild calls only; non-expanded children are not counted.
        /// </summary>
        private int expandedChildrenCount;

        public IEnumerable<EntityIdentity> ExpandEntities { get; }

        internal IEnumerable<HierarchyNode> Children => children.AsReadOnly();

        /// <summary>
        /// Resolved on each read, so the order in which the parent links are added does not matter.
        /// Example: the root has options O, child A has none, and grandchild B under A has none. B
        /// walks to A, which has none, then to the root, and returns O. The result is null if no
        /// ancestor has options.
        /// </summary>
        public HierarchyOptions HierarchyOptions => hierarchyOptions ?? GetNearestAncestorHierarchyOptions();

        public bool HasExpandedChildren => expandedChildrenCount > 0;

        public int ChildrenCount => children.Count;

        public bool InheritsHierarchyOptions => hierarchyOptions == null;

        public PartExpansionInfo(IEnumerable<EntityIdentity> entityIdentities)
        {
            if(entityIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(entityIdentities));
            }

            // Stored as given, without copying, so later changes to the source sequence show
            // through ExpandEntities.
            ExpandEntities = entityIdentities;
        }

        public PartExpansionInfo(IEnumerable<EntityIdentity> entityIdentities, HierarchyOptions hierarchyOptions)
            : this(entityIdentities) => this.hierarchyOptions = hierarchyOptions ?? throw new ArgumentNullException(nameof(hierarchyOptions));

        public void AddNonExpandedChild(ReportCriteria childCriteria, DataInstance dataInstance)
        {
            if (childCriteria == null)
            {
                throw new ArgumentNullException(nameof(childCriteria));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            var childNode = new HierarchyNode(dataInstance, childCriteria);
            children.Add(childNode);
            // A null entry means the child exists but was not expanded. TryGetChildExpansionInfo
            // then returns true with a null result.
            childrenInfo.Add(childNode.CorrelationId, null);
        }

        public void AddExpandedChild(ReportCriteria childCriteria, DataInstance dataInstance, PartExpansionInfo childExpansionInfo)
        {
            if (childCriteria == null)
            {
                throw new ArgumentNullException(nameof(childCriteria));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            if (childExpansionInfo == null)
            {
                throw new ArgumentNullException(nameof(childExpansionInfo));
            }

            var childNode = new HierarchyNode(dataInstance, childCriteria, childExpansionInfo);
            children.Add(childNode);
            // Only a child lacking its own options needs a link upward, because one with options
            // never searches its ancestors.
            if (childExpansionInfo.hierarchyOptions == null)
            {
                childExpansionInfo.parent = this;
            }
            childrenInfo.Add(childNode.CorrelationId, childExpansionInfo);
            ++expandedChildrenCount;
        }

        public bool TryGetChildExpansionInfo(ReportElementCriteria childCriteria, out PartExpansionInfo expansionInfo)
        {
            if (childCriteria == null)
            {
                throw new ArgumentNullException(nameof(childCriteria));
            }

            // Returns false for an unknown id, and true with null for a child that was not
            // expanded, so callers must check both.
            return childrenInfo.TryGetValue(childCriteria.CorrelationId, out expansionInfo);
        }

        public IEnumerable<ReportCriteria> GetDescendantsCriteria(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // The check sits outside the iterator so that a null argument throws at call time
            // rather than on first enumeration.
            return EnumerateDescendantsCriteria(dataInstance);
        }

        /// <summary>
        /// Depth-first pre-order: a child's criteria, then all of its descendants, before the next
        /// sibling. The data instance is only passed down, never read.
        /// </summary>
        private IEnumerable<ReportCriteria> EnumerateDescendantsCriteria(DataInstance dataInstance)
        {
            foreach (var hierarchyNode in Children)
            {
                yield return hierarchyNode.Criteria;
                if (hierarchyNode.IsExpanded)
                {
                    foreach (var childCriteria in
                        hierarchyNode.ExpansionInfo.GetDescendantsCriteria(dataInstance))
                    {
                        yield return childCriteria;
                    }
                }
            }
        }

        /// <summary>
        /// Get a count of the descendants attached to the part
        /// </summary>
        /// <returns>A count of all the descendant parts</returns>
        public int GetDescendantsCount()
        {
            // Example: three children, one of them expanded with two non-expanded children of its
            // own, gives 3 + 2 = 5. Non-expanded children have null entries and add nothing beyond
            // themselves.
            var count = ChildrenCount;
            foreach (var hierarchyNode in Children)
            {
                if (childrenInfo.TryGetValue(hierarchyNode.CorrelationId, out var childExpansionInfo))
                {
                    if (childExpansionInfo != null)
                    {
                        count += childExpansionInfo.GetDescendantsCount();
                    }
                }
            }

            return count;
        }

        private HierarchyOptions GetNearestAncestorHierarchyOptions()
        {
            // Stops at the first ancestor with its own options; a node that has no parent link
            // yields null.
            for (var ancestor = parent; ancestor != null; ancestor = ancestor.parent)
            {
                if (ancestor.hierarchyOptions != null)
                {
                    return ancestor.hierarchyOptions;
                }
            }
            return null;
        }
    }
}
