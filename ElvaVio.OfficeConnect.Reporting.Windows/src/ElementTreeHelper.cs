/*
 * Builds the display tree of report elements from a build info's element trees, filtering nodes
 * and applying selection and expansion state taken from ElementTreeHelperOptions. The public
 * CreateTree checks its input and starts a counter at zero. It then calls the private recursive
 * CreateTree, which walks the nodes depth first. For each kept node it creates an item through
 * CreateElement, decorates it, and recurses into the node's children with that item as parent. The
 * options class holds the identity sets that the walk checks by membership.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    public static class ElementTreeHelper
    {
        /// <summary>
        /// A null build info throws, while null options are replaced by a default object with
        /// default property values and empty identity sets.
        /// </summary>
        public static Collection<ITreeItem> CreateTree(ElementTreeBuildInfo treeBuildInfo,
            ElementTreeHelperOptions options)
        {
            if(treeBuildInfo == null)
            {
                throw new ArgumentNullException(nameof(treeBuildInfo));
            }

            if(options == null)
            {
                options = new ElementTreeHelperOptions();
            }

            // Shared by ref through the whole walk, so items are numbered in creation order across
            // all levels: for roots A (with child B) and C, A gets 1, B gets 2 and C gets 3.
            var counter = 0;

            return CreateTree<EntityIdentity>(treeBuildInfo, treeBuildInfo.ElementResult.ElementTrees, options, ref counter, new Collection<ITreeItem>(), null);
        }

        private static Collection<ITreeItem> CreateTree<TValue>(ElementTreeBuildInfo treeBuildInfo,
            IEnumerable<ReportElementNode> nodes, ElementTreeHelperOptions options, ref int counter,
            ICollection<ITreeItem> collection = null, ITreeItem parent = null) where TValue : class
        {
            // Under a parent, new items go into that parent's Children and that collection is
            // returned; at the top level a fresh collection gathers the roots.
            var rootElements = parent?.Children ?? new Collection<ITreeItem>();

            foreach(ReportElementNode elementNode in nodes)
            {
                // Skipping here also drops the node's whole subtree, because recursion happens
                // only for nodes that are kept.
                if(elementNode.Value.NotForDisplay)
                {
                    continue;
                }

                var isTypeGroup = elementNode.Value is ReportElementTypeGroup;

                // The metadata and excluded-type filters apply only to type groups; other nodes
                // are never removed by them.
                if(isTypeGroup)
                {
                    // GetElementType may yield null, in which case the null-conditional comparison
                    // is false and the group is kept.
                    if(options.TreeOptions.HasFlag(ElementTreeContentOptions.ExcludeMetadataElements) &&
                       treeBuildInfo.ElementResult.GetElementType(elementNode.Value.Id)?.KnownElementType ==
                       KnownElementType.Metadata)
                    {
                        continue;
                    }

                    if(options.ExcludedTypeIdentities.Contains(elementNode.Value.Id))
                    {
                        continue;
                    }
                }

                // The item is created before its children, so it takes the lower counter number
                // and can act as their parent.
                var treeItem = CreateElement<TValue>(elementNode.Value, ref counter, options, parent);

                var childNodeCollection = elementNode.Children;

                if(isTypeGroup)
                {
                    // For a calendar group, the optional relative-time and date-part nodes are
                    // placed ahead of the real children, relative first. A null date-part node is
                    // left out, and a type group with no calendar id keeps its children unchanged.
                    var calendarId = (elementNode.Value as ReportElementCalendarGroup)?.CalendarId;

                    var calendarSpecialCaseNodes = new List<ReportElementNode>(2);

                    if(calendarId != null)
                    {
                        if(options.TreeOptions.HasFlag(ElementTreeContentOptions.IncludeRelativeDateRanges))
                        {
                            var relativeNode = treeBuildInfo.CalendarManager.CreateRelativeTimeElementNode(
                                elementNode, calendarId, Strings.RelativeTimeElementNodeName,
                                treeBuildInfo.DefaultReportDate);

                            calendarSpecialCaseNodes.Add(relativeNode);
                        }

                        if(options.TreeOptions.HasFlag(ElementTreeContentOptions.IncludeCalendarDateParts))
                        {
                            var datePartNode = treeBuildInfo.CalendarManager.CreateDatePartElementNode(calendarId,
                                Strings.DatePartElementNodeName);

                            if(datePartNode != null)
                            {
                                calendarSpecialCaseNodes.Add(datePartNode);
                            }
                        }

                        childNodeCollection = calendarSpecialCaseNodes.Concat(elementNode.Children);
                    }
                }

                // Selection and expansion follow exact identity matches only, so identities in
                // these sets that do not appear in the tree have no effect.
                if(options.SelectedIdentities.Contains(elementNode.Value.Id))
                {
                    SetSelection<TValue>(treeItem, options.SelectionType);
                }

                // This only ever sets Expanded to true, so a root already expanded through
                // ExpandRootNodes stays expanded.
                if(options.ExpandedNodeIdentities.Contains(elementNode.Value.Id))
                {
                    treeItem.Expanded = true;
                }

                var reportElementId = elementNode.Value.Id as ReportElementIdentity;

                // Only nodes with a report element identity become selectable items, with the
                // element type's one-per-coordinate rule carried over. Every other node is a
                // selectable group only when it is a ReportElementGroup with CanAddToTheReport
                // set, and is not one otherwise.
                if(reportElementId != null)
                {
                    treeItem.Selectable = true;
                    treeItem.AllowOnlySingleSelection = reportElementId.ElementType.PreventMultiplePerCoordinate;

                    var element = elementNode.Value as ReportElement;

                    if(element != null)
                    {
                        treeItem.Description = element.DisplayName;
                    }
                }
                else
                {
                    treeItem.SelectableGroup = (elementNode.Value as ReportElementGroup)?.CanAddToTheReport ?? false;
                }

                // The item enters the flat collection before any of its descendants, so that
                // collection ends up in pre-order.
                collection?.Add(treeItem);

                CreateTree<TValue>(treeBuildInfo, childNodeCollection, options, ref counter, collection, treeItem);
                // The children are built before this item is added to the returned collection.
                rootElements.Add(treeItem);
            }

            return rootElements;
        }

        /// <summary>
        /// Selected sets the plain selection flag and ToggledOn sets the toggle state; any other
        /// selection type leaves the item unchanged, as does a null item.
        /// </summary>
        private static void SetSelection<TValue>(ITreeItem item, ElementTreeSelectionType selectionType)
            where TValue : class
        {
            if(item == null)
            {
                return;
            }

            switch(selectionType)
            {
                case ElementTreeSelectionType.Selected:
                    item.Selected = true;
                    break;
                case ElementTreeSelectionType.ToggledOn:
                    item.ToggleState = ToggleState.On;
                    break;
            }
        }

        private static ITreeItem CreateElement<TValue>(
            IReportElement<EntityIdentity> node,
            ref int counter,
            ElementTreeHelperOptions options, ITreeItem parent = null) where TValue : class
        {
            // The counter is pre-incremented, so the first item created gets 1. The parent reaches
            // the constructor through an as cast to EntityIdentityTreeItem.
            var treeItem = parent != null
                ? new EntityIdentityTreeItem(node.Name, ++counter, parent as EntityIdentityTreeItem, node.Id)
                : new EntityIdentityTreeItem(node.Name, ++counter, node.Id);

            if(options != null)
            {
                ApplyOptions(treeItem, options, parent);
            }

            return treeItem;
        }

        private static void ApplyOptions(ITreeItem item, ElementTreeHelperOptions options, ITreeItem parent)
        {
            // Only top-level items, those with a null parent, are expanded here, and only when
            // ExpandRootNodes is set.
            if(parent == null && options.ExpandRootNodes)
            {
                item.Expanded = true;
            }
        }
    }

    /// <summary>
    /// Settings for one tree build. The three identity sets are getter-only and never replaced,
    /// only filled or emptied. The Add methods use set union, so duplicate identities collapse into
    /// one entry.
    /// </summary>
    public class ElementTreeHelperOptions
    {
        public ElementTreeContentOptions TreeOptions { get; set; }

        public ElementTreeSelectionType SelectionType { get; set; }

        public bool ExpandRootNodes { get; set; }

        public HashSet<EntityIdentity> SelectedIdentities { get; } = new HashSet<EntityIdentity>();

        public HashSet<EntityIdentity> ExcludedTypeIdentities { get; } = new HashSet<EntityIdentity>();

        public HashSet<EntityIdentity> ExpandedNodeIdentities { get; } = new HashSet<EntityIdentity>();

        public void AddSelectedIdentities(IEnumerable<EntityIdentity> identities)
        {
            // HashSet.UnionWith throws ArgumentNullException on a null sequence; the same holds
            // for the other Add methods.
            SelectedIdentities.UnionWith(identities);
        }

        public void ClearSelectedIdentities()
        {
            SelectedIdentities.Clear();
        }

        public void AddExcludedTypeIdentities(IEnumerable<EntityIdentity> typeIdentities)
        {
            ExcludedTypeIdentities.UnionWith(typeIdentities);
        }

        public void ClearExcludedTypeIdentities()
        {
            ExcludedTypeIdentities.Clear();
        }

        public void AddExpandedNodeIdentities(IEnumerable<EntityIdentity> identities)
        {
            ExpandedNodeIdentities.UnionWith(identities);
        }

        public void ClearExpandedNodeIdentities()
        {
            ExpandedNodeIdentities.Clear();
        }
    }
}
