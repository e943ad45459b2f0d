/*
 * Keeps the hidden locations (suppression category) on a sheet's report definition in step with
 * the workbook's location manager. AddHiddenLocations saves a copy of the current list and
 * unregisters its cell-reference entries. It then stores the requested locations, as
 * manager-created ones or as locally built cell locations depending on an app setting.
 * RemoveHiddenLocations() reverses this by unregistering the current entries and re-creating the
 * saved copy through the manager, so it relies on AddHiddenLocations having run first on the same
 * instance. The overload that takes locations only filters the definition by cell address.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class HiddenLocationsHelper
    {
        // The AppSetting value controls whether hidden locations are created through the location manager.
        private const string StoreHiddenLocationsFlagName = "StoreHiddenLocations";

        private readonly IWorkbookClient workbookClient;
        private readonly Sheet sheet;
        private readonly ReportSheetDefinition reportSheetDefinition;
        /// <summary>
        /// Null when the two-argument constructor is used; AddHiddenLocations then sets the
        /// definition's list to null rather than to an empty list.
        /// </summary>
        private readonly IEnumerable<ILocationInfo> hiddenLocations;
        /// <summary>
        /// Copy of the definition's list taken by AddHiddenLocations; stays null until that method
        /// runs, which sends RemoveHiddenLocations() to its else branch.
        /// </summary>
        private IEnumerable<Location> existingHiddenLocations;

        internal HiddenLocationsHelper(IWorkbookClient workbookClient, Sheet sheet)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            // Every method reads or writes this definition, so a sheet without one is rejected up
            // front.
            this.reportSheetDefinition = this.sheet.GetDefinition<ReportSheetDefinition>() ??
                throw new InvalidOperationException("The sheet must contain a report sheet definition.");
        }

        internal HiddenLocationsHelper(IWorkbookClient workbookClient, Sheet sheet, IEnumerable<ILocationInfo> hiddenLocations)
            : this(workbookClient, sheet)
        {
            this.hiddenLocations = hiddenLocations ?? throw new ArgumentNullException(nameof(hiddenLocations));
        }

        public void AddHiddenLocations()
        {
            // Taken before anything is removed so that a later RemoveHiddenLocations() can
            // re-create exactly this set.
            this.existingHiddenLocations = this.reportSheetDefinition.HiddenLocations;

            RemoveExistingHiddenLocations();

            // Both a null and an empty request take the else branch.
            if (this.hiddenLocations?.Any() == true)
            {
                string bookName = this.workbookClient.FullName;

                SheetInfo sheetInfo = new SheetInfo(this.sheet.Id);

                // Store the hidden locations into the map
                IEnumerable<Location> locations;
                // A missing, unparsable or false setting selects the local branch; only the text
                // "true" (any case) uses the location manager.
                if (bool.TryParse(ConfigurationManager.AppSettings[StoreHiddenLocationsFlagName], out bool storeHiddenLocations) && storeHiddenLocations)
                {
                    var locationInfos = this.hiddenLocations.Select(l => LocationHelper.GetLocationInfo(bookName, sheetInfo, LocationHelper.GetCellAddress(l), LocationInfo.SuppressionCategory));
                    var createdLocations = this.workbookClient.LocationManager.CreateLocations(locationInfos.Select(l => new CreateLocationArguments(l)));
                    locations = createdLocations.Select(r => r.Location);
                }
                else
                {
                    // Built without calling the location manager.
                    locations = this.hiddenLocations.Select(i => new CellLocation(new CellLocationInfo(LocationHelper.GetCellAddress(i), sheetInfo, bookName, LocationInfo.SuppressionCategory)));
                }

                this.reportSheetDefinition.HiddenLocations = locations;
            }
            else
            {
                // A null request stores null and an empty one stores an empty list, so callers can
                // tell "never set" from "set to nothing".
                this.reportSheetDefinition.HiddenLocations = this.hiddenLocations == null ? null : Enumerable.Empty<Location>();
            }
        }

        public void RemoveHiddenLocations(IEnumerable<Location> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (this.reportSheetDefinition.HiddenLocations != null)
            {
                // Matching is by cell address only: with hidden A1 and B2, passing a location at
                // B2 leaves just A1.
                var locationAddresses = new HashSet<CellAddress>(locations.Select(l => LocationHelper.GetCellAddress(l)));
                // Only the definition changes here; nothing is unregistered from the location
                // manager.
                this.reportSheetDefinition.HiddenLocations = this.reportSheetDefinition.HiddenLocations.Where(l => !locationAddresses.Contains(LocationHelper.GetCellAddress(l)));
            }
        }

        public void RemoveHiddenLocations()
        {
            RemoveExistingHiddenLocations();

            if (this.existingHiddenLocations?.Any() == true)
            {
                // Re-registers each saved location on this sheet and stores the manager's results.
                this.reportSheetDefinition.HiddenLocations = this.workbookClient.LocationManager
                        .CreateLocations(this.existingHiddenLocations.Select(l => new CreateLocationArguments(l.LocationInfo, this.sheet.Id)))
                        .Select(r => r.Location);
            }
            else
            {
                this.reportSheetDefinition.HiddenLocations = this.hiddenLocations == null ? null : Enumerable.Empty<Location>();
            }
        }

        private void RemoveExistingHiddenLocations()
        {
            // Only cell-reference entries are handed to the manager; other location types stay
            // untouched.
            var existingCellReferenceLocations = this.reportSheetDefinition.HiddenLocations?.OfType<CellReferenceLocation>();
            if (!existingCellReferenceLocations.IsNullOrEmpty())
            {
                this.workbookClient.LocationManager.RemoveLocations(GetLocationsWithCurrentBookName(existingCellReferenceLocations));
            }
        }

        private IEnumerable<Location> GetLocationsWithCurrentBookName(IEnumerable<CellReferenceLocation> cellReferenceLocations)
        {
            string bookName = this.workbookClient.FullName;

            // Each location is rebuilt with the workbook's current full name and the sheet key
            // from its own info before removal.
            return cellReferenceLocations
                .Select(l => LocationHelper.GetLocationInfo(bookName, LocationHelper.GetSheetInfo(l.LocationInfo).SheetKey, l.LocationInfo))
                .Select(li => LocationHelper.CreateLocation(li, false));
        }
    }
}
