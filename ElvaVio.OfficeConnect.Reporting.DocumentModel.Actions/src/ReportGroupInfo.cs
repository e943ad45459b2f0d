/*
 * Finds which report groups apply to sheets, locations or a report scope in a document. Each group
 * is wrapped with its sheet, sheet definition and document definition. The public static overloads
 * turn their inputs (location infos, sheet ids, scopes) into locations or sheets and pass them to
 * a few private workers. Those workers check that the document and sheet definitions have groups
 * before asking the sheet definition for a group. Single lookups that find nothing return a shared
 * instance with no group, and list lookups return empty sequences. Each instance also carries the
 * user's answer to the break-group prompt, which ApplyToGroup reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    [DebuggerDisplay("{Group.Id}:{Sheet.Id}")]
    public class ReportGroupInfo
    {
        /// <summary>
        /// Returned by single lookups when the document, sheet or location is missing or has no
        /// groups; all of its properties are null.
        /// </summary>
        private static readonly ReportGroupInfo emptyReportGroupInfo = new ReportGroupInfo();
        public ReportGroup Group { get; private set; }
        public ReportDocumentDefinition DocumentDefinition { get; private set; }
        public ReportSheetDefinition SheetDefinition { get; private set; }
        public Sheet Sheet { get; private set; }
        public bool HasReportGroup => Group != null;
        /// <summary>
        /// Only the public constructor sets this to Unknown. Instances from the static factories
        /// keep the enum's default value until a caller assigns one.
        /// </summary>
        public BreakGroupPromptResponse BreakGroupPromptResponse { get; set; }

        private ReportGroupInfo()
        {
        }

        public ReportGroupInfo(ReportGroup group, ReportDocumentDefinition documentDefinition,
            ReportSheetDefinition sheetDefinition,
            Sheet sheet)
        {
            // A null group returns before the other arguments are checked. The result has
            // HasReportGroup false and all other properties null.
            if (group == null)
                return;
            Group = group;
            DocumentDefinition = documentDefinition ?? throw new ArgumentNullException(nameof(documentDefinition));
            SheetDefinition = sheetDefinition ?? throw new ArgumentNullException(nameof(sheetDefinition));
            Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            BreakGroupPromptResponse = BreakGroupPromptResponse.Unknown;
        }

        /// <summary>
        /// True only when there is a group and the user chose to keep it (Continue). Unknown, or any
        /// other answer, keeps the change local.
        /// </summary>
        public bool ApplyToGroup => HasReportGroup && BreakGroupPromptResponse == BreakGroupPromptResponse.Continue;

        public static ReportGroupInfo GetReportGroupInfo(Document document, ILocationInfo locationInfo)
        {
            var location = LocationManager.Instance.GetLocation(locationInfo, false);
            return GetReportGroupInfo(document, GetSheet(document, locationInfo), location);
        }

        public static ReportGroupInfo GetReportGroupInfo(string bookName, Document document, Guid sheetId,
            ILocationInfo locationInfo)
        {
            // An empty sheet id skips the location lookup and returns the shared empty instance.
            if (sheetId == Guid.Empty)
                return emptyReportGroupInfo;
            var location = LocationHelper.GetLocation(bookName, sheetId, locationInfo);
            // A null document, or a sheet id the document lacks, reaches the private overload as
            // null and yields the shared empty instance.
            return GetReportGroupInfo(document, document?.GetSheet(sheetId), location);
        }

        public static ReportGroupInfo GetReportGroupInfo(Document document, Location location)
        {
            return GetReportGroupInfo(document, GetSheet(document, location), location);
        }

        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document,
            IEnumerable<ILocationInfo> locationInfos)
        {
            var locations = LocationManager.Instance.GetLocations(locationInfos);
            return GetReportGroups(document, locations);
        }

        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document, IEnumerable<Location> locations)
        {
            return GetReportGroups(document, locations);
        }

        /// <summary>
        ///     Gets the report group information for the locations in the specified sheet.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sheetId">The sheet id.</param>
        /// <param name="locations">The locations in the sheet.</param>
        /// <param name="onlyFullyContained">
        ///     Only include groups where all group parts are included in the specified location
        ///     list.
        /// </param>
        /// <returns>The report group infos for the specified sheet and locations.</returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document, Guid sheetId,
            IEnumerable<Location> locations, bool onlyFullyContained)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (locations == null)
                throw new ArgumentNullException(nameof(locations));
            // The document definition is not checked here; the worker handles the case where the
            // sheet definition has no groups.
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            return GetReportGroupInfosForSheet(document, documentDefinition, sheetId, locations, onlyFullyContained);
        }

        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document, string bookName,
            ReportScope reportScope, ILocationManager locationManager)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (bookName == null)
                throw new ArgumentNullException(nameof(bookName));
            if (reportScope == null)
                throw new ArgumentNullException(nameof(reportScope));
            if (locationManager == null)
                throw new ArgumentNullException(nameof(locationManager));

            IEnumerable<ReportGroupInfo> retVal;
            if (reportScope.IsPartialScope)
            {
                // Sheet ids that the document cannot resolve are dropped. All-sheets scope uses
                // every sheet's id.
                var sheetsToCheck = reportScope.IsAllSheets
                    ? document.Sheets.Select(s => s.Id)
                    : reportScope.SheetIds.Where(s => document.GetSheet(s) != null);
                // Each selected row r becomes CellAddress(r, 0) and each column c becomes
                // CellAddress(0, c). Example: rows {5} and columns {2} give (5, 0) and (0, 2).
                var selectedAddresses = new List<CellAddress>();
                if (reportScope.Rows != null)
                    foreach (var row in reportScope.Rows)
                        selectedAddresses.Add(new CellAddress(row, 0));
                if (reportScope.Columns != null)
                    foreach (var col in reportScope.Columns)
                        selectedAddresses.Add(new CellAddress(0, col));

                // Lazy: the location lookups run each time the result is enumerated. Per sheet,
                // only groups whose parts all lie among the resolved locations are kept.
                retVal = sheetsToCheck.SelectMany(s =>
                {
                    var locations = locationManager.GetLocations(
                        selectedAddresses.Select(a => LocationHelper.GetLocationInfo(bookName, s, a)));
                    return GetReportGroupInfos(document, s, locations, true);
                });
            }
            else if (reportScope.IsAllSheets)
            {
                // A full scope over all sheets returns every group on every sheet, without regard
                // to location.
                retVal = GetReportGroupInfos(document);
            }
            else
            {
                // A full scope over listed sheets skips ids the document does not contain.
                retVal = GetReportGroupInfosForSheets(document,
                    reportScope.SheetIds.Select(si => document.GetSheet(si)).Where(s => s != null));
            }

            return retVal;
        }

        /// <summary>
        ///     Gets the report group infos the given document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>
        ///     The report group infos associate with the document.
        /// </returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            // A null definition is treated the same as one without groups.
            if (!(documentDefinition?.HasGroups == true))
                return Enumerable.Empty<ReportGroupInfo>();
            return GetReportGroupInfosForSheets(document, document.Sheets);
        }

        public static IEnumerable<ReportGroupInfo> GetReportGroupInfosForSheets(Document document,
            IEnumerable<Sheet> sheets)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (sheets == null)
                throw new ArgumentNullException(nameof(sheets));
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (!(documentDefinition?.HasGroups == true))
                return Enumerable.Empty<ReportGroupInfo>();

            var result = new List<ReportGroupInfo>();
            foreach (var sheet in sheets)
            {
                var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                // Sheets without a report definition or without groups add nothing. Every group on
                // the remaining sheets is returned.
                if (sheetDefinition?.HasGroups != true)
                    continue;
                result.AddRange(sheetDefinition.Groups.Select(reportGroup => new ReportGroupInfo
                {
                    Group = reportGroup,
                    Sheet = sheet,
                    SheetDefinition = sheetDefinition,
                    DocumentDefinition = documentDefinition
                }));
            }

            return result;
        }

        public static IDictionary<Location, ReportGroupInfo> GetLocationReportGroupInfos(Document document,
            IEnumerable<Location> locations)
        {
            return GetReportGroupsByLocation(document, locations);
        }

        private static ReportGroupInfo GetReportGroupInfo(Document document, Sheet sheet, Location location)
        {
            // These checks let the public single lookups pass a missing document or sheet and
            // still get the shared empty instance.
            if (document == null || sheet == null || location == null)
                return emptyReportGroupInfo;
            var documentDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            if (!(documentDefinition?.HasGroups == true))
                return emptyReportGroupInfo;

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (!(sheetDefinition?.HasGroups == true))
                return emptyReportGroupInfo;

            // GetGroup may return null for a location outside every group. That gives a new
            // instance with HasReportGroup false rather than the shared one.
            return new ReportGroupInfo
            {
                Group = sheetDefinition.GetGroup(location),
                Sheet = sheet,
                SheetDefinition = sheetDefinition,
                DocumentDefinition = documentDefinition
            };
        }

        private static IEnumerable<ReportGroupInfo> GetReportGroups(Document document, IEnumerable<Location> locations)
        {
            var documentDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            if (!(documentDefinition?.HasGroups == true) || locations.IsNullOrEmpty())
                return Enumerable.Empty<ReportGroupInfo>();
            var retVal = new List<ReportGroupInfo>();
            // Grouping by sheet key means each sheet and its definition are resolved once per
            // batch of locations.
            var grouped = locations.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey);
            foreach (var sheetGroup in grouped)
                retVal.AddRange(GetReportGroupInfosForSheet(document, documentDefinition, sheetGroup.Key, sheetGroup,
                    false));

            return retVal;
        }

        private static IEnumerable<ReportGroupInfo> GetReportGroupInfosForSheet(Document document,
            ReportDocumentDefinition documentDefinition,
            Guid sheetKey, IEnumerable<Location> sheetLocations, bool onlyFullyContained)
        {
            // The locations are enumerated up to three times (here, for the set, and in the loop),
            // so the sequence must be safe to enumerate repeatedly.
            if (!sheetLocations.Any())
                return Enumerable.Empty<ReportGroupInfo>();
            var sheet = document.GetSheet(sheetKey);
            var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
            if (!(sheetDefinition?.HasGroups == true))
                return Enumerable.Empty<ReportGroupInfo>();
            var result = new List<ReportGroupInfo>();
            // Records each group id on first sight. Several locations in one group produce a
            // single entry. Example: locations in G, G and H give [G, H] in first-seen order.
            var groupsAdded = new HashSet<Guid>();
            var selectedLocations = new HashSet<Location>(sheetLocations);
            foreach (var location in sheetLocations)
            {
                if (location == null)
                    continue;
                var group = sheetDefinition.GetGroup(location);
                // The id is recorded before the containment test, so a rejected group is not
                // tested again; the selected set is fixed, so the answer would not change.
                if (group == null || !groupsAdded.Add(group.Id))
                    continue;
                if (onlyFullyContained && !GroupIsFullyContained(group, selectedLocations))
                    continue;
                var groupInfo = new ReportGroupInfo
                {
                    Group = group, Sheet = sheet, SheetDefinition = sheetDefinition,
                    DocumentDefinition = documentDefinition
                };
                result.Add(groupInfo);
            }

            return result;
        }

        private static bool GroupIsFullyContained(ReportGroup group, HashSet<Location> selectedLocations)
        {
            // Example: a group with parts at L1 and L2 is kept for selections {L1, L2, L3} and
            // dropped for {L1}.
            return selectedLocations.IsSupersetOf(group.Parts.Select(p => p.Location));
        }

        private static Dictionary<Location, ReportGroupInfo> GetReportGroupsByLocation(Document document,
            IEnumerable<Location> locations)
        {
            // Unlike the list workers, this one keeps one entry per location. That includes
            // locations outside any group, whose entry has a null Group.
            var retVal = new Dictionary<Location, ReportGroupInfo>();
            if (locations.IsNullOrEmpty())
                return retVal;
            var documentDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            if (!(documentDefinition?.HasGroups == true))
                return retVal;
            var grouped = locations.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey);
            foreach (var sheetGroup in grouped)
            {
                var sheet = document.GetSheet(sheetGroup.Key);
                var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
                // Locations on sheets without a definition or without groups get no entry at all.
                if (sheetDefinition?.HasGroups != true)
                    continue;
                foreach (var location in sheetGroup)
                {
                    if (location == null)
                        continue;
                    var group = sheetDefinition.GetGroup(location);
                    var result = new ReportGroupInfo
                    {
                        Group = group, Sheet = sheet, SheetDefinition = sheetDefinition,
                        DocumentDefinition = documentDefinition
                    };
                    // The indexer overwrites, so a repeated location keeps the info from its last
                    // occurrence instead of throwing.
                    retVal[location] = result;
                }
            }

            return retVal;
        }

        private static Sheet GetSheet(Document document, ILocationInfo locationInfo)
        {
            return GetSheet(document, LocationHelper.GetSheetInfo(locationInfo));
        }

        private static Sheet GetSheet(Document document, Location location)
        {
            return GetSheet(document, LocationHelper.GetSheetInfo(location));
        }

        private static Sheet GetSheet(Document document, SheetInfo sheetInfo)
        {
            // Looks the sheet up by key; a null document yields null.
            return document?.GetSheet(sheetInfo.SheetKey);
        }
    }
}
