/*
 * Builds the selectable tree for a report part from the elements that the criteria resolve to in
 * the session's data instance. GetTreeItems creates a root labelled for the row or column
 * location, one elements header beneath it, and one child node per element. Elements that appear
 * in the caller's ordered selection list come first, in that list's order. Nodes whose element is
 * already in the criteria's element set are also returned as selected. AddTreeItem links each node
 * to its previous sibling and assigns indexes from a counter held on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.TaskPane;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    internal class ReportCriteriaTreeItemHelper
    {
        private readonly DataSession dataSession;
        private readonly ElementInfoHelper elementInfoHelper;
        /// <summary>
        /// The counter is never reset, so a second GetTreeItems call on the same helper continues
        /// numbering from where the first call stopped instead of starting again at 0.
        /// </summary>
        private int currentItemIndex;
        private readonly LocationInfoIdentity locationInfoIdentity;
        /// <summary>
        /// Maps each previously selected entity to its position in the caller's ordered list.
        /// MoveSelectedElementsToTop uses this map both to test membership and to sort.
        /// </summary>
        private readonly Dictionary<EntityIdentity, int> selectedEntititesIndexLookup;

        /// <summary>
        /// The root label is the row label or the column label when the identity equals one of
        /// those two known identities. Any other identity yields null, which leaves the root node
        /// without text.
        /// </summary>
        private string RowColumnNodeText
        {
            get
            {
                if (this.locationInfoIdentity != null)
                {
                    switch (this.locationInfoIdentity)
                    {
                        case LocationInfoIdentity _ when this.locationInfoIdentity == LocationInfo.RowLocationInfoIdentity:
                            return Strings.ReviewRowNodeName;

                        case LocationInfoIdentity _ when this.locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity:
                            return Strings.ReviewColumnNodeName;
                    }
                }

                return null;
            }
        }

        public ReportCriteriaTreeItemHelper(DataSession session, IReportElementResultProvider reportElementResultProvider, DateTime reportDate, LocationInfoIdentity locationInfoIdentity, IEnumerable<EntityIdentity> orderedSelectedEntities)
        {
            this.dataSession = session ?? throw new ArgumentNullException(nameof(session));

            if (reportElementResultProvider == null)
            {
                throw new ArgumentNullException(nameof(reportElementResultProvider));
            }

            if (orderedSelectedEntities == null)
            {
                throw new ArgumentNullException(nameof(orderedSelectedEntities));
            }

            // ToDictionary throws an ArgumentException if the same entity appears twice, so the
            // ordered selection must hold distinct entities.
            this.selectedEntititesIndexLookup = orderedSelectedEntities.Select((item, index) => new { item, index }).ToDictionary(k => k.item, v => v.index);
            this.locationInfoIdentity = locationInfoIdentity ?? throw new ArgumentNullException(nameof(locationInfoIdentity));
            this.elementInfoHelper = new ElementInfoHelper(this.dataSession, reportElementResultProvider, reportDate);
        }

        public ReportCriteriaTreeResult GetTreeItems(ReportCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            var reportElementSet = criteria.GetElementSet(this.dataSession.DataInstance);
            // A hash set turns each per-element membership check in the loop below into a
            // constant-time lookup.
            var selectedElements = new HashSet<ReportElementIdentity>(reportElementSet.ElementIdentities());
            var items = new List<TreeItem>();
            var selectedItems = new List<TreeItem>();

            // The two header nodes cannot be highlighted. They take indexes 0 and 1 on a fresh
            // helper, so the element nodes start at 2.
            var rowColumnNode = new TreeItem(this.RowColumnNodeText) { IsHighlightable = false };
            this.AddTreeItem(items, rowColumnNode);
            var elementsNode = new TreeItem(Strings.ReviewElementsNodeName, rowColumnNode) { IsHighlightable = false };
            this.AddTreeItem(rowColumnNode.Children, elementsNode);

            var reportElementsInfo = this.elementInfoHelper.GetReportElementsInfo(criteria,
                true, null, true);
            // Every element node is created under the elements header, whatever its position after
            // reordering.
            foreach (var elementInfo in this.MoveSelectedElementsToTop(reportElementsInfo))
            {
                var elementNode = new TreeItem(elementInfo.Name, elementInfo.Id, elementsNode)
                {
                    Description = elementInfo.Description
                };

                if (selectedElements.Contains(elementInfo.Id))
                {
                    selectedItems.Add(elementNode);
                }

                this.AddTreeItem(elementsNode.Children, elementNode);
            }

            // Items holds only the root, because the whole tree is reached through its children.
            // SelectableItems is the header's child list, so it contains the element nodes alone.
            return new ReportCriteriaTreeResult(items, selectedItems, elementsNode.Children);
        }

        /// <summary>
        /// If the ordered selection is [C, A] and the elements arrive as [A, B, C, D], the result
        /// is [C, A, B, D]. Selected elements follow the lookup order, and the rest keep their
        /// incoming order. The input is enumerated twice.
        /// </summary>
        private IEnumerable<ElementInfo> MoveSelectedElementsToTop(IEnumerable<ElementInfo> elementInfos)
        {
            var orderedElementInfos = new List<ElementInfo>();
            orderedElementInfos.AddRange(elementInfos.Where(i => this.selectedEntititesIndexLookup.ContainsKey(i.Id)).OrderBy(i => this.selectedEntititesIndexLookup[i.Id]));
            orderedElementInfos.AddRange(elementInfos.Where(i => !this.selectedEntititesIndexLookup.ContainsKey(i.Id)));
            return orderedElementInfos;
        }

        /// <summary>
        /// Appends a child to the given list and links it both ways to the list's current last
        /// item. An empty list gets no sibling links. The child's Index is taken from the shared
        /// counter before the counter increments.
        /// </summary>
        private void AddTreeItem(IList<TreeItem> items, TreeItem child)
        {
            if (items.Count > 0)
            {
                var previousSibling = items[items.Count - 1];

                child.PreviousSibling = previousSibling;
                previousSibling.NextSibling = child;
            }

            child.Index = this.currentItemIndex++;
            items.Add(child);
        }
    }
}
