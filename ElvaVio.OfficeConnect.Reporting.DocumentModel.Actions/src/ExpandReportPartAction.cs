/*
 * Expands one row or column report part into its child hierarchy in the worksheet. ExecuteInternal
 * reads the sheet's ReportSheetDefinition and passes it to the static Expand, keeps the results,
 * and raises a sheet-changed notification only when new locations were created. Expand runs in
 * this order: it checks the sheet size limits, collapses the existing hierarchy, and inserts rows
 * or columns. It then orders the new child addresses with a stack-based walk, creates the
 * locations and report parts, and builds the hierarchies recursively. Indent levels are gathered
 * in the static indentAddresses dictionary and applied in bulk, and the original part's cell
 * content is copied into the new locations last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Reversible action for a single location. Its outcome is readable through CreatedLocations
    /// and ExceedsSheetLimits once ExecuteInternal has run.
    /// </summary>
    public class ExpandReportPartAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly ILocationManager locationManager;
        private readonly IWorkbookClient workbookClient;
        private readonly Document document;
        private readonly Sheet sheet;
        private readonly IWorksheetClient worksheetClient;
        private readonly DataInstance instance;
        private readonly PartExpansionInfo expansionInfo;
        private readonly Location location;
        private readonly string bookName;

        /// <summary>
        /// Stays null until ExecuteInternal assigns it. CreatedLocations checks for null, but
        /// ExceedsSheetLimits does not, so read ExceedsSheetLimits only after execution.
        /// </summary>
        private ExpandReportPartResults results;

        /// <summary>
        /// Maps an indent level to the cell addresses that receive it. The field is static and
        /// shared by every instance. Expand reassigns it before calling CreateHierarchies, which
        /// fills it, so CreateHierarchies depends on that order.
        /// </summary>
        private static Dictionary<int, List<CellAddress>> indentAddresses;

        public IEnumerable<Location> CreatedLocations => results != null ? results.NewLocations : Enumerable.Empty<Location>();

        public bool ExceedsSheetLimits => results.ExceedsSheetLimits;

        public ExpandReportPartAction(
            DocumentManager documentManager,
            ILocationManager locationManager,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            Sheet sheet,
            DataInstance instance,
            Location location,
            PartExpansionInfo expansionInfo)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
            this.location = location ?? throw new ArgumentNullException(nameof(location));
            this.expansionInfo = expansionInfo ?? throw new ArgumentNullException(nameof(expansionInfo));
            // The workbook name is read once at construction, and Expand rejects it if it is null
            // or empty.
            bookName = this.workbookClient.FullName;
        }

        /// <summary>
        /// Succeeds only when at least one new location was produced. Every early exit in Expand,
        /// including the size-limit case, returns no locations and so reports Failed; callers tell
        /// the cases apart through ExceedsSheetLimits.
        /// </summary>
        protected override ActionResult ExecuteInternal()
        {
            var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            results = Expand(locationManager, document, bookName, worksheetClient, reportSheetDefinition, location, instance, expansionInfo);
            if (results?.NewLocations.Any() == true)
            {
                documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));

                return ActionResult.Success;
            }

            return ActionResult.Failed;
        }

        /// <summary>
        /// Validates every argument first and throws on null, or on an empty bookName. It then
        /// returns an ExpandReportPartResults holding the created locations, or an empty set when
        /// any step stops the expansion.
        /// </summary>
        internal static ExpandReportPartResults Expand(
            ILocationManager locationManager,
            Document document,
            string bookName,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition sheetDefinition,
            Location location,
            DataInstance instance,
            PartExpansionInfo expansionInfo)
        {
            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (String.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (expansionInfo == null)
            {
                throw new ArgumentNullException(nameof(expansionInfo));
            }

            // Total rows or columns the whole new subtree needs. It is used for the limit check,
            // as the number of rows or columns to insert, and as the offset of the label when
            // expanding before.
            var newDescendantsCount = expansionInfo.GetDescendantsCount();
            if (!IsExpansionSizeWithinLimits(worksheetClient, sheetDefinition, location, newDescendantsCount))
            {
                return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: true);
            }

            // Capture existing part, so we can copy content from it later.
            var existingPart = sheetDefinition?.GetPart(location);
            if (existingPart == null)
            {
                return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
            }

            // Collapse existing hierarchy - for now at least.
            if (CollapseReportPartAction.Execute(locationManager, bookName, sheetDefinition, worksheetClient, location, triggerLocationsChange: true))
            {
                if (!RefreshLocation())
                {
                    return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
                }
            }

            IEnumerable<ReportPart> existingContent = sheetDefinition.GetCellParts(location);

            // Get new cell address for the label and insert new rows/columns for child content.
            var cellAddress = LocationHelper.GetCellAddress(location);
            if (!expansionInfo.HierarchyOptions.ExpandAfter)
            {
                // Content location will change when expanding before.
                // Copy existing cell information to be restored after insertion where it's needed.
                existingContent = existingContent.ToList();
                // When expanding before, location will be the row/column after the inserted ones.
                cellAddress = IncrementAddress(cellAddress, newDescendantsCount);
            }

            // Thanks to short-circuiting, RefreshLocation runs only if the insertion succeeded.
            if (!InsertLocations(worksheetClient, location.LocationInfo, expansionInfo.HierarchyOptions.ExpandAfter, newDescendantsCount) || !RefreshLocation())
            {
                return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
            }

            // Starting point for the address walk in GetPartsCreationInfo: the label's position
            // after insertion, with the original location identity.
            var locationInfo = LocationHelper.GetLocationInfo(bookName,
                new SheetInfo(worksheetClient.GetSheetId()),
                cellAddress,
                location.LocationInfo.Identity);

            var childrenInfo = GetPartsCreationInfo(bookName, worksheetClient, locationInfo, expansionInfo);
            var criterias = childrenInfo.Criterias;
            var locationsToCreate = childrenInfo.LocationsToCreate;

            // GetPartsCreationInfo returns (null, null) when there are no children, which ends the
            // expansion here with no new locations.
            if (criterias.IsNullOrEmpty() || locationsToCreate.IsNullOrEmpty())
            {
                return new ExpandReportPartResults(Enumerable.Empty<Location>(), exceedsSheetLimits: false);
            }

            // Keyed by each node's CorrelationId so CreateHierarchies can look up the location
            // created for a node. Add throws if two nodes share an id.
            var newLocations = new Dictionary<long, Location>();
            var criteriaIndex = 0;
            // Created locations are paired with criterias by position, so CreateLocations must
            // yield them in the order of locationsToCreate.
            foreach (var result in locationManager.CreateLocations(locationsToCreate))
            {
                var criteria = criterias[criteriaIndex++];
                var newReportPart = sheetDefinition.AddPart(result.Location, criteria.Criteria);

                // Match table's selection properties.
                CopySelectionProperties(newReportPart, existingPart);

                newLocations.Add(criteria.CorrelationId, result.Location);
            }

            indentAddresses = new Dictionary<int, List<CellAddress>>();
            int? indentLevel = null;
            // Indentation applies only to row locations, and indentLevel stays null for columns,
            // so CreateHierarchies collects nothing for them. Example: a parent at indent 2 gives
            // its children level 3 and their children level 4.
            if (location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                indentLevel = worksheetClient.GetIndentLevel(PartDescription.GetCellAddress(cellAddress));
            }

            // Update the criteria for each new location.
            CreateHierarchies(sheetDefinition, location, expansionInfo, newLocations, indentLevel);
            if (indentLevel.HasValue)
            {
                // Apply the indentation levels to all the cells we collected
                foreach (var indent in indentAddresses)
                {
                    // One call per level, covering every address collected for that level.
                    worksheetClient.SetIndentLevel(indent.Value, indent.Key);
                }
            }

            // Copies the original part's cell content into the new locations. For an expand-before
            // this uses the list captured before insertion.
            if (existingContent.Any() && newLocations.Count > 0)
            {
                var copier = new CopyCellPartsHelper(locationManager, bookName);
                copier.CopyCellParts(worksheetClient.GetSheetId(), sheetDefinition, newLocations.Values, existingContent);
            }

            return new ExpandReportPartResults(newLocations.Values, exceedsSheetLimits: false);
            
            // Reassigns the captured location parameter, so every later step of Expand sees the
            // refreshed location.
            bool RefreshLocation()
            {
                location = locationManager.GetLocation(location.LocationInfo);
                // Since there's a chance the previous action(s) removed existing rows/columns, we
                // need to ensure the location is still valid (i.e. the row/column is still there)
                return !LocationHelper.GetCellAddress(location).IsEmpty;
            }
        }

        /// <summary>
        /// Estimates whether the sheet can hold the expansion. The collapse removes the existing
        /// descendants, so only the difference is added to the last used row or column. Example:
        /// 600 new descendants and 200 existing give 400. With LastUsedRow 1,048,300 the total is
        /// 1,048,700, which exceeds a maximum of 1,048,576, so the method returns false. A location
        /// whose address has column 0 counts as a row.
        /// </summary>
        private static bool IsExpansionSizeWithinLimits(
            IWorksheetClient worksheetClient,
            ReportSheetDefinition sheetDefinition,
            Location location,
            int newDescendantsCount)
        {
            // First count how many cells we need to represent the descendants of the
            // expanding row/column.
            var existingDescendentsCount = sheetDefinition.GetDescendantPartsCount(location);

            // Now calculate the number of cells we will need to insert as a result of the expansion.
            var proposedInsertionSize = newDescendantsCount - existingDescendentsCount;

            // Determine the number of rows and columns in the excel sheet.
            var isRow = LocationHelper.GetCellAddress(location).Column == 0;
            
            var maxNumberOfRowsOrColumns = isRow ? worksheetClient.MaximumNumberOfRows : worksheetClient.MaximumNumberOfColumns;
            var numberOfUsedRowsOrColumns = isRow ? worksheetClient.LastUsedRow : worksheetClient.LastUsedColumn;

            // Finally estimate the number of cells we need to occupy in the final state and compare with the determined size of the sheet.
            return numberOfUsedRowsOrColumns + proposedInsertionSize <= maxNumberOfRowsOrColumns;
        }

        /// <summary>
        /// Returns two parallel lists, nodes and target addresses, in sheet order, walking the tree
        /// depth-first without recursion. Each AddItem moves currentLocation one step by increment
        /// from the label. Example, expanding after from row 10 with children A (expanded, A1 and
        /// A2) and B: A goes to 11, A1 to 12, A2 to 13, B to 14. Expanding before reverses the
        /// enumeration and steps upward, placing the children above the label.
        /// </summary>
        private static (List<HierarchyNode> Criterias, List<CreateLocationArguments> LocationsToCreate) GetPartsCreationInfo(
            string bookName,
            IWorksheetClient worksheetClient,
            ILocationInfo locationInfo,
            PartExpansionInfo expansionInfo)
        {
            if (expansionInfo.ChildrenCount == 0)
            {
                return (null, null);
            }

            var criterias = new List<HierarchyNode>();
            var locationsToCreate = new List<CreateLocationArguments>();
            var sheetId = worksheetClient.GetSheetId();
            var currentLocation = locationInfo;
            var reverse = !expansionInfo.HierarchyOptions.ExpandAfter;
            var increment = reverse ? -1 : 1;

            HierarchyEnumerationInfo GetChildrenEnumerationInfo(PartExpansionInfo e)
            {
                return new HierarchyEnumerationInfo(reverse
                        ? e.Children.AsEnumerable().Reverse().GetEnumerator()
                        : e.Children.GetEnumerator(),
                    e);
            }

            // Use a simple stack to imitate recursive iteration. A problem with trying to enumerate recursively is
            // having to track current indexes for each child collection (column/row) and adjust when inserting new
            // locations which would offset existing ones.
            var stack = new Stack<HierarchyEnumerationInfo>();
            var enumerationInfo = GetChildrenEnumerationInfo(expansionInfo);
            while (true)
            {
                if (enumerationInfo.Enumerator.MoveNext())
                {
                    var node = enumerationInfo.Enumerator.Current;

                    // Local function to capture variables
                    void AddItem()
                    {
                        criterias.Add(node);
                        currentLocation = GetNextRowOrColumn(bookName, sheetId, currentLocation, increment);
                        locationsToCreate.Add(new CreateLocationArguments(currentLocation));
                    }

                    // IsParentOnly frames yield a node whose children are already being handled,
                    // so that node is only added and not descended into again.
                    if (node.IsExpanded && !enumerationInfo.IsParentOnly)
                    {
                        // We need to track back to the next sibling. Store the next enumeration on the stack and update
                        // the current enumeration to the current node's children.
                        stack.Push(enumerationInfo);
                        // If this node has the same "expand after" behaviour as its parent, then it needs to be
                        // inserted _before_ it's children.
                        if (node.ExpansionInfo.HierarchyOptions.ExpandAfter == expansionInfo.HierarchyOptions.ExpandAfter)
                        {
                            AddItem();
                        }
                        else
                        {
                            // Otherwise we can add a little helper to add it to the stack. When it gets popped we'll
                            // add it to the list of IDs before we proceed on to enumerate the children.
                            stack.Push(new HierarchyEnumerationInfo(node));
                        }

                        enumerationInfo = GetChildrenEnumerationInfo(node.ExpansionInfo);
                    }
                    else
                    {
                        AddItem();
                    }
                }
                else if (stack.Count > 0)
                {
                    // Disposes the finished enumerator before resuming the outer frame.
                    enumerationInfo.Enumerator.Dispose();
                    enumerationInfo = stack.Pop();
                }
                else
                {
                    break;
                }
            }

            return (criterias, locationsToCreate);
        }

        /// <summary>
        /// Steps along whichever coordinate is non-zero and leaves a zero coordinate at zero.
        /// Example: (10,0) with increment -1 gives (9,0).
        /// </summary>
        private static ILocationInfo GetNextRowOrColumn(string bookName, Guid sheetId, ILocationInfo location, int increment)
        {
            var address = LocationHelper.GetCellAddress(location);
            var newAddress = new CellAddress(
                address.Row == 0 ? 0 : address.Row + increment,
                address.Column == 0 ? 0 : address.Column + increment);

            return LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheetId), newAddress, location.Identity);
        }

        /// <summary>
        /// Inserts count rows or columns after the location when expandAfter is true, otherwise at
        /// the location. Formulas are filled, and the client's success flag is returned.
        /// </summary>
        private static bool InsertLocations(
            IWorksheetClient worksheetClient,
            ILocationInfo locationInfo,
            bool expandAfter,
            int count)
        {
            return expandAfter
                ? worksheetClient.InsertRowsOrColumnsAfter(locationInfo, count, fillFormulas: true)
                : worksheetClient.InsertRowsOrColumns(locationInfo, count, fillFormulas: true);
        }

        /// <summary>
        /// Recursively registers each parent's direct children with the sheet definition. Every
        /// child node must have an entry in locationLookup, otherwise the indexer throws. The
        /// children's order follows this level's own ExpandAfter. Hierarchy options are passed
        /// explicitly only when the level does not inherit them.
        /// </summary>
        private static void CreateHierarchies(ReportSheetDefinition sheetDefinition,
            Location parentLocation,
            PartExpansionInfo expansionInfo,
            Dictionary<long, Location> locationLookup,
            int? parentIndent = null)
        {
            var childLocations = new List<Location>();
            int? indent = null;
            List<CellAddress> indentCells = null;
            // All children at the same depth share one list in indentAddresses, so siblings from
            // different parents accumulate together.
            if (parentIndent.HasValue)
            {
                indent = parentIndent + 1;
                if (!indentAddresses.TryGetValue(parentIndent.Value + 1, out indentCells))
                {
                    indentCells = new List<CellAddress>();
                    indentAddresses[indent.Value] = indentCells;
                }
            }
            foreach (var node in expansionInfo.HierarchyOptions.ExpandAfter
                ? expansionInfo.Children
                : expansionInfo.Children.AsEnumerable().Reverse())
            {
                var childLocation = locationLookup[node.CorrelationId];
                childLocations.Add(childLocation);
                if (indent.HasValue)
                {
                    // Stored in the form returned by PartDescription.GetCellAddress, the same
                    // conversion Expand uses when reading the parent's indent.
                    indentCells.Add(PartDescription.GetCellAddress(LocationHelper.GetCellAddress(childLocation)));
                }

                if (node.IsExpanded)
                {
                    CreateHierarchies(sheetDefinition, childLocation, node.ExpansionInfo, locationLookup, indent);
                }
            }

            if (expansionInfo.InheritsHierarchyOptions)
            {
                sheetDefinition.CreateHierarchy(parentLocation, expansionInfo.ExpandEntities, childLocations);
            }
            else
            {
                sheetDefinition.CreateHierarchy(parentLocation, expansionInfo.ExpandEntities, childLocations, expansionInfo.HierarchyOptions);
            }
        }

        /// <summary>
        /// Copies the three suppression flags only when the source has selection properties;
        /// otherwise the target keeps its own values.
        /// </summary>
        private static void CopySelectionProperties(ReportPart target, ReportPart source)
        {
            if (!source.Suppressions.HasSelectionProperties)
            {
                return;
            }

            target.Suppressions.SuppressNull = source.Suppressions.SuppressNull;
            target.Suppressions.SuppressZero = source.Suppressions.SuppressZero;
            target.Suppressions.SuppressRounding = source.Suppressions.SuppressRounding;
        }

        /// <summary>
        /// A zero row means a column location. Example: (0,4) with 2 inserts gives (0,6), and
        /// (10,0) with 3 gives (13,0).
        /// </summary>
        private static CellAddress IncrementAddress(CellAddress address, int insertCount)
        {
            if (address.Row == 0)
            {
                // It's a column location, so need to increment column
                return new CellAddress(0, address.Column + insertCount);
            }

            return new CellAddress(address.Row + insertCount, 0);
        }

        /// <summary>
        /// One frame of the walk in GetPartsCreationInfo: either an enumerator over a node's
        /// children, or a single-node helper.
        /// </summary>
        private class HierarchyEnumerationInfo
        {
            public IEnumerator<HierarchyNode> Enumerator { get; }

            public HierarchyEnumerationInfo(IEnumerator<HierarchyNode> enumerator, PartExpansionInfo parent)
            {
                Enumerator = enumerator;
                ParentExpansionInfo = parent;
            }

            /// <summary>
            /// Helper frame that yields only parentNode, marked IsParentOnly so the walk adds it
            /// without descending into its children again.
            /// </summary>
            public HierarchyEnumerationInfo(HierarchyNode parentNode)
            {
                Enumerator = parentNode.SingleItemAsEnumerable().GetEnumerator();
                ParentExpansionInfo = parentNode.ExpansionInfo;
                IsParentOnly = true;
            }

            public PartExpansionInfo ParentExpansionInfo { get; }
            public bool IsParentOnly { get; }
        }
    }
}
