/*
 * Adds suppression locations to the report part anchored at an edit cell, creating the reporting
 * document, sheet and part when they are missing. The addresses of the part's current suppressions
 * that still resolve to a cell are collected, and the part's suppression list is emptied. Each
 * requested address then either reuses its existing location through a shared cache or is queued,
 * and all queued addresses are created in one batch call. The resulting list becomes the part's
 * suppressions, and a sheet-changed notification is raised when addresses were added or dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Tracker action for adding or updating suppression locations to a <see cref="ReportPart"/>.
    /// </summary>
    public class AddOrUpdatePartSuppressionLocationsAction : ReversibleAction
    {
        private readonly IWorkbookClient workbookClient;
        private readonly IWorksheetClient worksheetClient;

        private readonly DocumentManager documentManager;

        private readonly DateTime reportDate;
        private readonly int adapterId;
        private readonly IEnumerable<CellAddress> suppressionLocations;
        private readonly ILocationInfo editLocation;

        public AddOrUpdatePartSuppressionLocationsAction(IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            DocumentManager documentManager, DateTime reportDate, int adapterId,
            IEnumerable<CellAddress> suppressionLocations, ILocationInfo editLocation)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.reportDate = reportDate;
            this.adapterId = adapterId;
            this.suppressionLocations = suppressionLocations ??
                                        throw new ArgumentNullException(nameof(suppressionLocations));
            this.editLocation = editLocation ?? throw new ArgumentNullException(nameof(editLocation));
        }

        protected override ActionResult ExecuteInternal()
        {
            var locationManager = workbookClient.LocationManager;

            var document =
                documentManager.GetOrCreateReportingDocument(workbookClient, reportDate, adapterId);
            var sheet = document.GetOrCreateReportingSheet(worksheetClient, documentManager);
            var workBookName = workbookClient.FullName;
            var sheetId = sheet.Id;

            // Combines the workbook name and the reporting sheet id with the edit location and
            // resolves the full location, which identifies the part that GetOrCreateReportPart
            // returns or creates.
            var editLocationFull = locationManager.GetLocation(
                OfficeConnect.Spreadsheet.LocationHelper.GetLocationInfo(workBookName, sheet.Id,
                    editLocation), true);

            var part = sheet.GetOrCreateReportPart(editLocationFull);
            var locationCache = LocationManager.Instance.CreateCache();
            // RemoveOrphanedLocations is an iterator, so its body runs only while the HashSet
            // enumerates it here. When this line finishes, orphaned locations have been removed
            // and the part's suppression list has been cleared. The set holds the addresses that
            // survived, with duplicates collapsed.
            var remainingLocation =
                new HashSet<OfficeConnect.Common.CellAddress>(RemoveOrphanedLocations(part, locationCache));
            var newLocationArguments = new List<ILocationInfo>();
            var locations = new List<Location>();
            var documentChanged = false;

            foreach (var item in suppressionLocations)
            {
                OfficeConnect.Common.CellAddress address = item;
                // An address the part already had keeps its existing location, fetched through the
                // cache. A new address is only queued here, so that all new locations are created
                // together below.
                if (remainingLocation.Contains(address))
                {
                    locations.Add(LocationManager.Instance.GetLocation(
                        OfficeConnect.Spreadsheet.LocationHelper.GetLocationInfo(workBookName, sheetId,
                            address), locationCache));
                }
                else
                {
                    newLocationArguments.Add(OfficeConnect.Spreadsheet.LocationHelper.GetLocationInfo(workBookName,
                        sheetId, address));
                    documentChanged = true;
                }
            }

            // Skipped when every requested address was already present.
            if (newLocationArguments.Count > 0)
            {
                locations.AddRange(workbookClient.LocationManager.GetLocations(newLocationArguments, true));
            }

            // The list was cleared while the set above was built, so the part's suppressions now
            // hold exactly the requested addresses. Existing addresses that were not requested are
            // not added back.
            part.Suppressions.AddSuppressionLocations(locations);

            // The count check catches removals that come without additions. With surviving
            // addresses {A1, B2} and a request of {A1}, documentChanged stays false, but 2 differs
            // from 1, so the event is raised.
            if (documentChanged || remainingLocation.Count != locations.Count)
            {
                documentManager.OnSheetChanged(this,
                    new ReportDefinitionChangedEventArgs(sheet, document));
            }

            locationCache.Clear();

            return ActionResult.Success;
        }

        /// <summary>
        /// Remove locations that don't exist any more.
        /// </summary>
        private IEnumerable<OfficeConnect.Common.CellAddress> RemoveOrphanedLocations(
            ReportPart part, ILocationCache locationCache)
        {
            // When the part has no suppressions object or an empty list, no addresses are returned
            // and the part is left untouched.
            if (part.Suppressions?.SuppressionLocations?.Any() != true)
            {
                yield break;
            }

            var locationsToRemove = new List<Location>();
            var mustRemove = false;
            foreach (var location in part.Suppressions.SuppressionLocations)
            {
                var workingLocation = workbookClient.LocationManager.GetLocation(location.LocationInfo, locationCache);
                var address = workingLocation.GetCellAddress();
                // A location whose address resolves to CellAddress.Empty is treated as orphaned:
                // it is queued for removal from the location manager and is not yielded.
                if (address == CellAddress.Empty)
                {
                    locationsToRemove.Add(location);
                    mustRemove = true;
                    continue;
                }

                yield return address;
            }

            // Removal and the clear below run only after the loop, so the collection being
            // enumerated is not changed during iteration.
            if (mustRemove)
            {
                workbookClient.LocationManager.RemoveLocations(locationsToRemove);
            }

            part.Suppressions.ClearSuppressionLocations();
        }

        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }
    }
}
