/*
 * Copies or moves report sheets into a target document and rebinds their report parts to locations
 * in the target workbook. A copy deep-clones each source sheet under a required new name, while a
 * move shallow-clones it into the target and removes the original from the source document. A move
 * within the same document does nothing. For each new sheet, the target worksheet gets the sheet
 * id, locations are recreated, and the data instance and dirty state are optionally changed.
 * Change events are raised once per affected document.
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
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class CopyMoveSheetAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;

        private readonly ISpreadsheetApplicationClient applicationClient;

        private readonly ILocationManager locationManager;

        private readonly IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo;

        private readonly Document sourceDocument;

        private readonly Document targetDocument;

        private readonly bool createCopy;

        private readonly Identity targetInstance;
        private readonly Identity sourceInstance;

        private readonly bool markSheetsAsDirty;

        /// <summary>
        /// Leaves the data instance and dirty state of the sheets unchanged: there is no target
        /// instance and markSheetsAsDirty is false.
        /// </summary>
        public CopyMoveSheetAction(ISpreadsheetApplicationClient applicationClient, DocumentManager documentManager,
            ILocationManager locationManager, IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo, Document sourceDocument,
            Document targetDocument, bool createCopy)
            : this(applicationClient, documentManager, locationManager, copyMoveSheetInfo, sourceDocument,
                targetDocument, createCopy, null, null, false)
        {
        }

        public CopyMoveSheetAction(ISpreadsheetApplicationClient applicationClient, DocumentManager documentManager,
            ILocationManager locationManager, IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo, Document sourceDocument,
            Document targetDocument, bool createCopy, Identity sourceInstance, Identity targetInstance,
            bool markSheetsAsDirty)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));

            if (copyMoveSheetInfo.IsNullOrEmpty())
            {
                throw new ArgumentException(@"Value can't be null or empty.", nameof(copyMoveSheetInfo));
            }

            this.copyMoveSheetInfo = copyMoveSheetInfo ?? throw new ArgumentNullException(nameof(copyMoveSheetInfo));
            this.sourceDocument = sourceDocument ?? throw new ArgumentNullException(nameof(sourceDocument));
            this.targetDocument = targetDocument ?? throw new ArgumentNullException(nameof(targetDocument));
            this.createCopy = createCopy;
            // Without an explicit source instance, the source document's first data instance
            // identity is used. ChangeInstance compares against it so that a switch to the same
            // instance is skipped.
            this.sourceInstance = sourceInstance ?? this.sourceDocument.GetFirstDataInstanceIdentity();
            // Null means the data instance of the sheets is left as it is.
            this.targetInstance = targetInstance;
            this.markSheetsAsDirty = markSheetsAsDirty;
        }

        protected override ActionResult ExecuteInternal()
        {
            if (createCopy)
            {
                Copy();
            }
            else
            {
                // Within one document a move does nothing: no sheet is touched and no event is
                // raised.
                if (sourceDocument != targetDocument)
                {
                    Move();
                }
            }

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }

        private void Copy()
        {
            var bookClient = applicationClient.GetContainerClient(targetDocument.Id);
            var workBookName = bookClient.FullName;

            var copiedSheets = new List<Sheet>();
            foreach (var item in this.copyMoveSheetInfo)
            {
                // Only the two-argument CopyMoveSheetInfo constructor sets a target name. Sheets
                // copied for earlier items stay in the target document, and no event is raised for
                // them.
                if (item.TargetSheetName == null)
                {
                    throw new InvalidOperationException("Target sheet name can't be null when copying a sheet.");
                }

                var newSheet = item.SourceSheet.DeepClone();
                // The clone is renamed before the worksheet lookup below, which finds the workbook
                // sheet by this name.
                newSheet.Name = item.TargetSheetName;
                this.targetDocument.AddSheet(newSheet);

                bookClient.GetWorksheetClient(newSheet.Name).SetSheetId(newSheet.Id);

                // Recreates the part and suppression locations in the target workbook under the
                // new sheet's id.
                this.UpdatePartLocations(newSheet, workBookName);
                this.ChangeInstance(newSheet);
                this.SetDirtyState(newSheet);
                DisableReportHighlighting(newSheet);

                copiedSheets.Add(newSheet);
            }

            if (copiedSheets.Count > 0)
            {
                // One event covers all copied sheets.
                this.documentManager.OnDocumentChanged(this,
                    new DocumentChangedEventArgs(targetDocument, copiedSheets, DocumentChangeType.SheetsAdded));
            }
        }

        private void Move()
        {
            var bookClient = applicationClient.GetContainerClient(targetDocument.Id);
            var workBookName = bookClient.FullName;

            var movedSheets = new List<Sheet>();
            var newSheets = new List<Sheet>();
            foreach (var item in copyMoveSheetInfo)
            {
                // A move does not check TargetSheetName; the worksheet client is looked up with
                // the name as given.
                var newSheet = item.SourceSheet.ShallowClone();
                bookClient.GetWorksheetClient(item.TargetSheetName).SetSheetId(newSheet.Id);

                this.targetDocument.AddSheet(newSheet);
                newSheets.Add(newSheet);

                // The original sheet, not the clone, is removed from the source document and is
                // reported in the removal event.
                this.sourceDocument.RemoveSheet(item.SourceSheet);
                movedSheets.Add(item.SourceSheet);

                this.UpdatePartLocations(newSheet, workBookName);
                this.ChangeInstance(newSheet);
                // Moved sheets keep their report highlighting setting; only copies have it turned
                // off.
                this.SetDirtyState(newSheet);
            }

            // The removal event for the source document is raised before the addition event for
            // the target document.
            if (movedSheets.Count > 0)
            {
                this.documentManager.OnDocumentChanged(this,
                    new DocumentChangedEventArgs(sourceDocument, movedSheets, DocumentChangeType.SheetsRemoved));
            }

            if (newSheets.Count > 0)
            {
                this.documentManager.OnDocumentChanged(this,
                    new DocumentChangedEventArgs(targetDocument, newSheets, DocumentChangeType.SheetsAdded));
            }
        }

        private void UpdatePartLocations(Sheet sheet, string bookName)
        {
            var definition = sheet.GetDefinition<ReportSheetDefinition>();
            // Sheets without a report definition or without parts are left as they are.
            if (definition == null || !definition.HasParts)
            {
                return;
            }

            // Maps each distinct cell address to the correlation id of its location request, so a
            // part and its suppressions on the same cell share one new location.
            var locationMap = new Dictionary<CellAddress, Guid>();
            var args = new List<CreateLocationArguments>();
            var partsWithValidLocations = new List<ReportPart>();

            foreach (var part in definition.GetParts())
            {
                var cellAddress = part.Location.GetCellAddress();
                // A part whose location has no cell address is logged and left out of
                // partsWithValidLocations, so it is dropped when all parts are removed below.
                if (cellAddress.IsEmpty)
                {
                    Logger.WriteWarning("A part with an empty address skipped during copy/move sheet.");
                    continue;
                }

                partsWithValidLocations.Add(part);
                // A part's own cell uses the part id as its correlation id, and suppression cells
                // get a fresh GUID.
                AddLocation(cellAddress, part.Id);

                foreach (var supLocation in part.Suppressions.SuppressionLocations)
                {
                    cellAddress = supLocation.GetCellAddress();
                    if (cellAddress.IsEmpty)
                    {
                        Logger.WriteWarning(
                            "A suppression location with an empty address skipped during copy/move sheet.");
                        continue;
                    }

                    AddLocation(cellAddress, null);
                }
            }

            // All locations are created in one call and indexed by correlation id. With part P at
            // A1 and suppressions at A1 and B2, the map holds A1→P.Id and B2→new GUID, and two
            // requests are sent. The A1 suppression then receives the same new location as the
            // part.
            var resultLookup = locationManager
                .CreateLocations(args)
                .ToDictionary(r => r.CorrelationId, r => r.Location);

            // All parts are removed, and only the valid ones are added back after each has
            // received its new location.
            definition.RemoveAllParts();
            foreach (var part in partsWithValidLocations)
            {
                part.UpdateLocation(GetNewLocation(part.Location));
                var suppressionLocations = new List<Location>();
                foreach (var supLocation in part.Suppressions.SuppressionLocations)
                {
                    var newLocation = GetNewLocation(supLocation);
                    // A suppression without a new location, such as one skipped for an empty
                    // address, keeps its old location.
                    suppressionLocations.Add(newLocation ?? supLocation);
                }

                part.Suppressions.ClearSuppressionLocations();
                part.Suppressions.AddSuppressionLocations(suppressionLocations);

                definition.AddPart(part);
            }

            // Groups are synchronized once, after every valid part is back in the definition.
            definition.SyncGroups();

            void AddLocation(CellAddress address, Guid? guid)
            {
                // The first request for an address is kept. If a suppression cell is seen before a
                // later part on the same cell, that part's id is not used as the correlation id.
                if (locationMap.ContainsKey(address))
                {
                    return;
                }

                guid = guid ?? Guid.NewGuid();
                locationMap.Add(address, guid.Value);
                args.Add(new CreateLocationArguments(
                    OfficeConnect.Spreadsheet.LocationHelper.GetLocationInfo(bookName, sheet.Id, address),
                    guid.Value));
            }

            Location GetNewLocation(Location location)
            {
                // Returns null when the address was never requested or when the location manager
                // returned no result for its id.
                if (!locationMap.TryGetValue(location.GetCellAddress(), out var guid))
                {
                    return null;
                }

                if (!resultLookup.TryGetValue(guid, out var loc))
                {
                    return null;
                }

                return loc;
            }
        }

        private void ChangeInstance(Sheet sheet)
        {
            if (targetInstance == null)
            {
                return;
            }

            // There is no switch when the target equals the source instance, which defaults to the
            // source document's first data instance.
            if (targetInstance.Equals(sourceInstance))
            {
                return;
            }

            sheet.UpdateDataInstanceIdentity(targetInstance);
        }

        private void SetDirtyState(Sheet sheet)
        {
            if (!markSheetsAsDirty)
            {
                return;
            }

            var definition = sheet.GetDefinition<ReportSheetDefinition>();
            if (definition == null)
            {
                return;
            }

            definition.HasChanges = true;
            // The last refresh time is reset to default(DateTime) together with HasChanges, which
            // marks the sheet as changed and not yet refreshed.
            definition.LastRefreshTime = default(DateTime);
        }

        /// <summary>
        /// Disable report highlighting of new sheets.
        /// </summary>
        private static void DisableReportHighlighting(Sheet sheet)
        {
            // Called only for copied sheets.
            var definition = sheet.GetDefinition<ReportSheetDefinition>();
            if (definition == null)
            {
                return;
            }

            definition.ShowContentIntersections = false;
        }
    }
}
