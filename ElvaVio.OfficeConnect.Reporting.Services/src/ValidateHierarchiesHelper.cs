using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    internal static class ValidateHierarchiesHelper {
        /// <summary>
        /// Finds invalid hierarchies so that we can add validation markers on errors 
        /// when adding to Report Scope
        /// </summary>
        /// <param name="reportSheetDefinition"></param>
        /// <param name="locations"></param>
        /// <returns>List of disjoint hierarchies</returns>
        public static IEnumerable<Location> GetInvalidHierarchies(ReportSheetDefinition reportSheetDefinition, IEnumerable<Location> locations) {

            if(reportSheetDefinition == null) {
                throw new ArgumentNullException(nameof(reportSheetDefinition));
            }

            if(locations == null) {
                throw new ArgumentNullException(nameof(locations));
            }

            // A sheet with no hierarchies gives an empty result without looking at the locations.
            if(!reportSheetDefinition.HasHierarchies) {
                return Enumerable.Empty<Location>();
            }

            //Get list of hierarchy top parents to be sure not to include same parent for more configured child
            var hierarchyTopParents = new HashSet<Location>();
            foreach (var location in locations) {
                var top = reportSheetDefinition.GetRoot(location)?.Location;
                if (top!=null) {
                    hierarchyTopParents.Add(top);
                }
            }

            // Traverse all tree parts in the hierarchies configured and make a list of them in order expanding on top and bottom
            var hierarchies = new List<Location>();
            foreach (var hierarchyParent in hierarchyTopParents) {
                // Builds the layout order of the whole tree as a linked list, so each child can be
                // inserted right beside its parent.
                var hierarchyParts = new LinkedList<Location>();
                var hierarchyTopPart = new LinkedListNode<Location>(hierarchyParent);
                hierarchyParts.AddFirst(hierarchyTopPart);

                BuildHierarchyList(reportSheetDefinition, hierarchyTopPart, new Dictionary<Location, LinkedListNode<Location>>(), hierarchyParts);

                // Find the breaking locations which are not contiguous
                LinkedListNode<Location> prevNode = null;
                // Compares each part with the one before it; the first gap reports the root once
                // and stops checking that tree.
                for (var currentNode = hierarchyParts.First; currentNode != null; currentNode = currentNode.Next) {
                    if (prevNode != null) {
                        var prevCellAddress = LocationHelper.GetCellAddress(prevNode.Value);
                        var currentCellAddress = LocationHelper.GetCellAddress(currentNode.Value);
                        if (!prevCellAddress.IsContiguous(currentCellAddress)) {
                            // The result lists hierarchy roots, not the exact parts where the
                            // break occurs.
                            hierarchies.Add(hierarchyParent);
                            break;
                        }
                    }
                    prevNode = currentNode;
                }
            }
            return hierarchies;
        }

        /// <summary>
        /// Traverse the tree structure of hierarchies and find out order of locations
        /// </summary>
        /// <param name="reportSheetDefinition"></param>
        /// <param name="currentNode"></param>
        /// <param name="hierarchyNodes"></param>
        /// <param name="resultList"></param>
        private static void BuildHierarchyList(ReportSheetDefinition reportSheetDefinition, LinkedListNode<Location> currentNode, Dictionary<Location, LinkedListNode<Location>> hierarchyNodes, LinkedList<Location> resultList) {
            // Children are placed after the parent when ExpandAfter is set, otherwise before it.
            // The ordering then recurses into each child.
            var parent = currentNode.Value;
            var childLocations = reportSheetDefinition.GetChildParts(parent).Select(x => x.Location);

            // Options can be inherited from the nearest ancestor that defines them; if no ancestor
            // does, an exception is thrown.
            var options = GetHierarchyOptions(reportSheetDefinition, parent);
            if (options == null) {
                throw new InvalidOperationException("Can't update locations of a hierarchy with no HierarchyOptions.");
            }

            // In first loop, add all child parts in sequential order
            foreach (var childLocation in childLocations) {
                // currentNode moves to each newly added node, so the children keep their source
                // order on either side of the parent. For example, with ExpandAfter, P then A then
                // B gives P, A, B; without it, you get A, B, P.
                var addedNode = options.ExpandAfter ? resultList.AddAfter(currentNode, childLocation)
                                                    : resultList.AddBefore(currentNode, childLocation);
                currentNode = addedNode;
                // Children are all placed before recursing, so each subtree expands next to its
                // own child node. A location that appears twice would make Add throw.
                hierarchyNodes.Add(childLocation, addedNode);
            }

            // In second loop traverse different branches
            foreach (var childLocation in childLocations) {
                var addedNode = hierarchyNodes[childLocation];
                BuildHierarchyList(reportSheetDefinition, addedNode, hierarchyNodes, resultList);
            }
        }

        /// <summary>
        /// Walks up through the parents until some level defines options; the result is null only
        /// when no ancestor defines any.
        /// </summary>
        private static HierarchyOptions GetHierarchyOptions(ReportSheetDefinition sheetDefintion, Location location) {
            var option = sheetDefintion.GetHierarchyOptions(location);
            if (option == null) {
                var parent = sheetDefintion.GetParent(location);
                if (parent != null) {
                    option = GetHierarchyOptions(sheetDefintion, parent.Location);
                }
            }
            return option;
        }
    }
}
