/*
 * Connects tree-item actions to the active workbook: applying report elements to the selected
 * cells, dragging them onto a cell, opening find, and applying siblings or immediate children as a
 * group. Tree items are turned into an ordered list of entity identities, expanding selectable
 * groups recursively. That list goes to a criteria or group apply service built over the data
 * session of the active workbook. Drag-drop keeps state in fields: OnBeginDragDrop captures
 * identities, locations and the workbook name, and OnDragDrop reads them back, so it relies on
 * OnBeginDragDrop having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ElementTreeActionsManager : ITreeActionsManager
    {
        private readonly DocumentManager documentManager;
        private readonly ILocationProvider locationProvider;
        private readonly IFindReplaceClient findReplaceClient;
        private readonly ApplicationSession applicationSession;

        /// <summary>
        /// Created once in the constructor, so the selection stored at drag start is the one
        /// restored or cleared later by the same instance.
        /// </summary>
        private readonly ISelectionManager selectionManager;
        /// <summary>
        /// Set by OnBeginDragDrop, then replaced in OnDragDrop by the drop target that
        /// GetDropTarget computes.
        /// </summary>
        private IEnumerable<ILocationInfo> sourceLocations;
        private IEnumerable<EntityIdentity> sourceIdentities;
        /// <summary>
        /// Full name of the workbook where the drag began; a drop into a workbook with another name
        /// applies nothing.
        /// </summary>
        private string sourceWorkbook;
        private readonly ISpreadsheetApplicationClient applicationClient;

        /// <summary>
        /// The &amp;&amp; short-circuits, so the active workbook client is only requested when a
        /// workbook is active.
        /// </summary>
        public bool CanFind => this.applicationClient.HasActiveWorkbook &&
                               this.applicationClient.GetActiveWorkbookClient().IsReportingWorkbook;

        public ElementTreeActionsManager(
            ApplicationSession applicationSession,
            ISpreadsheetApplicationClient client,
            DocumentManager documentManager,
            ILocationProvider locationProvider,
            IFindReplaceClient findReplaceClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = client ?? throw new ArgumentNullException(nameof(client));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationProvider = locationProvider ?? throw new ArgumentNullException(nameof(locationProvider));
            this.findReplaceClient = findReplaceClient ?? throw new ArgumentNullException(nameof(findReplaceClient));
            this.selectionManager = this.applicationClient.CreateLocationStateManager();
        }

        public void Apply(IEnumerable<ITreeItem> items)
        {
            // Every non-null item must be an EntityIdentityTreeItem, because GetEntitiesToApply
            // casts each one explicitly.
            var entitiesToApply = this.GetEntitiesToApply(items);

            // The data session is looked up by the identity of the workbook that is active at the
            // time of the call.
            var dataSession = this.applicationSession.GetDataSession(this.applicationClient.GetActiveWorkbookClient().Identity);
            var applyService = new ApplyReportCriteriaService(
                     this.applicationClient,
                     this.documentManager,
                     new ApplyUserClient(),
                     this.applicationSession,
                     new ReportElementResultProvider(dataSession));

            applyService.Apply(this.locationProvider.GetSelectedLocations(), entitiesToApply);
            // Ribbon controls are invalidated after the apply so they can be redrawn against the
            // new workbook state.
            this.applicationClient.RibbonClient.InvalidateAllControls();
        }

        public void OnBeginDragDrop(IEnumerable<ITreeItem> items)
        {
            this.sourceIdentities = this.GetEntitiesToApply(items);
            // ToList snapshots the selection at drag start, so the stored collection is a list
            // rather than a deferred query.
            this.sourceLocations = this.locationProvider.GetSelectedLocations().ToList();
            this.sourceWorkbook = this.applicationClient.GetActiveWorkbookClient().FullName;
            // The selection is stored before the drag starts so OnDragDrop can restore it after
            // applying.
            this.selectionManager.StoreLocationSelection();
            this.applicationClient.StartDragDrop();
        }

        public void OnDragDrop()
        {
            // Drag mode is stopped before anything else, so it ends even when the checks below
            // skip the apply.
            this.applicationClient.StopDragDrop();
            string destWorkbook = this.applicationClient.GetActiveWorkbookClient().FullName;
            // sourceLocations is overwritten here: it becomes either the single cell under the
            // drop or, on overlap, the original source locations.
            this.sourceLocations = this.GetDropTarget();

            // Applies only when OnBeginDragDrop captured identities and the drop happened in the
            // same workbook the drag began in.
            if (this.sourceLocations != null && this.sourceIdentities != null && destWorkbook == this.sourceWorkbook)
            {
                var dataSession = this.applicationSession.GetDataSession(this.applicationClient.GetActiveWorkbookClient().Identity);
                var applyService = new ApplyReportCriteriaService(
                    this.applicationClient,
                    this.documentManager,
                    new ApplyUserClient(),
                    this.applicationSession,
                    new ReportElementResultProvider(dataSession));

                applyService.Apply(this.sourceLocations, this.sourceIdentities);
                // The stored selection is restored first and then cleared, so the clear leaves no
                // stored state for the next drag.
                this.selectionManager.RestoreLocationSelection();
                this.selectionManager.ClearSelection();
                this.applicationClient.RibbonClient.InvalidateAllControls();
            }
        }

        public void CancelDragDrop()
        {
            // Nothing is applied; the captured source fields keep their values until the next
            // OnBeginDragDrop overwrites them.
            this.applicationClient.StopDragDrop();
            this.selectionManager.ClearSelection();
        }

        public bool CanApply(IEnumerable<ITreeItem> items)
        {
            try
            {
                // The finally block logs completion on every exit path, including the early false
                // returns.
                TimingEventSource.Log.EventStarted(EventType.CanApply, string.Empty);

                // A null or empty item list returns false before any workbook or session lookup.
                if (items.IsNullOrEmpty())
                {
                    return false;
                }

                var workbookClient = this.applicationClient.GetActiveWorkbookClient();

                if (workbookClient is null)
                {
                    return false;
                }

                var groupItems = this.GetEntitiesToApply(items);

                var dataSession = this.applicationSession.GetDataSession(workbookClient.Identity);
                if (dataSession is null)
                {
                    return false;
                }

                var applyService = new ApplyReportCriteriaService(
                    this.applicationClient,
                    this.documentManager,
                    new ApplyUserClient(),
                    this.applicationSession,
                    new ReportElementResultProvider(dataSession));

                var selectedLocations = this.locationProvider.GetSelectedLocations();
                // The result depends on both the current cell selection and the flattened,
                // expanded identities.
                return applyService.IsApplyAllowed(selectedLocations, groupItems);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.CanApply, string.Empty);
            }
        }

        public void Find(IEnumerable<ITreeItem> itemsToFind)
        {
            // Unlike CanApply, an empty request here is an error rather than a false result.
            if (itemsToFind.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(itemsToFind));
            }

            // Items are cast to EntityIdentityTreeItem; a value that is not a
            // ReportElementIdentity becomes null through the as operator.
            this.findReplaceClient.ShowDialog(
                this.applicationClient.GetActiveWorkbookClient().Identity,
                FindReplaceViewMode.Identity,
                itemsToFind.Cast<EntityIdentityTreeItem>().Select(
                    i => i.Value as ReportElementIdentity));
        }

        /// <summary>
        /// Picks the drop target. Example: a source cell at row 3, column 5 dropped on row 3,
        /// column 5 overlaps, so the original sources are returned. A source at row 0, column 4
        /// dropped on row 10, column 4 overlaps because the columns match. Otherwise the single
        /// selected cell is returned.
        /// </summary>
        private IEnumerable<ILocationInfo> GetDropTarget()
        {
            var overlap = false;
            // Only one location is requested; First throws if the provider returns an empty
            // sequence, and a null result counts as overlap.
            var currentLocation = this.locationProvider.GetSelectedLocations(1)?.First();

            if (currentLocation == null)
            {
                overlap = true;
            }
            else
            {
                var currentLocationAddress = LocationHelper.GetCellAddress(currentLocation);

                // Each stored location is cast to LocationInfo by the foreach.
                foreach (LocationInfo sourceLocation in this.sourceLocations)
                {
                    var sourceLocationAddress = LocationHelper.GetCellAddress(sourceLocation);
                    if (sourceLocationAddress != CellAddress.Empty)
                    {
                        // A source with row 0 or column 0 overlaps any drop cell that shares its
                        // column or its row.
                        if (sourceLocationAddress.Row == 0 || sourceLocationAddress.Column == 0)
                        {
                            if (currentLocationAddress.Column == sourceLocationAddress.Column ||
                                currentLocationAddress.Row == sourceLocationAddress.Row)
                            {
                                overlap = true;
                                break;
                            }
                        }
                    }
                    // The exact row-and-column match is checked for every source, including those
                    // whose address is CellAddress.Empty.
                    if (currentLocationAddress.Row == sourceLocationAddress.Row &&
                        currentLocationAddress.Column == sourceLocationAddress.Column)
                    {
                        overlap = true;
                        break;
                    }
                }
            }

            // The selection is requested again here rather than reusing currentLocation.
            return !overlap ? this.locationProvider.GetSelectedLocations(1) : this.sourceLocations;
        }

        public bool CanApplySiblingsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return this.CanApplyGroupInternal(items, ReportGroupApplyType.Siblings);
        }

        public void ApplySiblingsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            this.ApplyGroupInternal(items, ReportGroupApplyType.Siblings);
        }

        public void ApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            this.ApplyGroupInternal(items, ReportGroupApplyType.ImmediateChildren);
        }

        public bool CanApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return this.CanApplyGroupInternal(items, ReportGroupApplyType.ImmediateChildren);
        }

        private bool CanApplyGroupInternal(IEnumerable<ITreeItem> items, ReportGroupApplyType reportGroupApplyType)
        {
            var workbookClient = this.applicationClient.GetActiveWorkbookClient();

            if (workbookClient is null)
            {
                return false;
            }

            var dataSession = this.applicationSession.GetDataSession(workbookClient.Identity);

            if (dataSession is null)
            {
                return false;
            }

            // OfType skips items that are not EntityIdentityTreeItem, and groups are not expanded
            // here, unlike GetEntitiesToApply.
            var elementIdentities = items.OfType<EntityIdentityTreeItem>().Select(i => i.Value);

            var applyService = this.CreateApplyReportGroupService(dataSession);

            var locations = this.locationProvider.GetSelectedLocations();
            // Both the service and the input receive the same selected locations.
            var input = new ReportGroupApplyInput(reportGroupApplyType, string.Empty, locations, elementIdentities);

            return applyService.CanApply(locations, input);
        }

        private void ApplyGroupInternal(IEnumerable<ITreeItem> items, ReportGroupApplyType reportGroupApplyType)
        {
            // A missing data session makes the apply a silent no-op.
            var dataSession = this.applicationSession.GetDataSession(this.applicationClient.GetActiveWorkbookClient().Identity);

            if (dataSession is null)
            {
                return;
            }

            var elementIdentities = items.OfType<EntityIdentityTreeItem>().Select(i => i.Value);

            var applyService = this.CreateApplyReportGroupService(dataSession);

            var locations = this.locationProvider.GetSelectedLocations();
            var input = new ReportGroupApplyInput(reportGroupApplyType, string.Empty, locations, elementIdentities);

            applyService.Apply(locations, input);
        }

        /// <summary>
        /// Shared by both group paths, so checking and applying use an identically built service.
        /// </summary>
        private ApplyReportGroupService CreateApplyReportGroupService(DataSession dataSession)
        {
            return new ApplyReportGroupService(
                    this.applicationClient,
                    this.documentManager,
                    new ApplyUserClient(),
                    this.applicationSession,
                    new ReportElementResultProvider(dataSession));
        }

        /// <summary>
        /// Pre-order walk: the root comes first, then each child's whole subtree; every child must
        /// be an EntityIdentityTreeItem.
        /// </summary>
        private List<EntityIdentityTreeItem> GetRecursively(EntityIdentityTreeItem root)
        {
            var res = new List<EntityIdentityTreeItem> { root };
            foreach (var node in root.Children)
            {
                var child = (EntityIdentityTreeItem)node;
                res.AddRange(this.GetRecursively(child));
            }
            return res;
        }

        /// <summary>
        /// Null items are skipped. A selectable group contributes itself and all its descendants,
        /// and any other item contributes only itself. Duplicates are kept, so a child that is
        /// selected along with its selectable group appears twice.
        /// </summary>
        private List<EntityIdentity> GetEntitiesToApply(IEnumerable<ITreeItem> items)
        {
            var res = new List<EntityIdentityTreeItem>();
            foreach (var node in items.Where(i => i != null))
            {
                var item = (EntityIdentityTreeItem)node;
                if (item.SelectableGroup)
                {
                    res.AddRange(this.GetRecursively(item));
                }
                else
                {
                    res.Add(item);
                }
            }
            // Sorted by Id before the values are taken, e.g. item Id 7 and group Id 2 with child
            // Id 5 give the order 2, 5, 7.
            return res.OrderBy(i => i.Id).Select(t => t.Value).ToList();
        }
    }
}
