/*
 * Replaces one set of report element identities with another in the criteria of report parts,
 * handled sheet by sheet. One public constructor takes explicit parts on a single sheet; the other
 * looks up parts at locations across sheets through GetReportPartsAtLocations. ExecuteInternal
 * walks each sheet's parts and skips hierarchy parts that hold the old identities. For each
 * remaining matching part it lets an optional ICriteriaUpdater adjust the criteria, calls Replace
 * and records a ReportPartReplaceResult. It raises one Updated notification per sheet on which at
 * least one replacement succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ReplaceReportElementsAction : ReversibleAction
    {
        private readonly DataInstance dataInstance;
        private readonly IEnumerable<ReportElementIdentity> existingIdentities;
        private readonly IEnumerable<ReportElementIdentity> newIdentities;
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly ICriteriaUpdater criteriaUpdater;
        /// <summary>
        /// Each entry pairs a sheet with its parts keyed by location; set once by a constructor and
        /// read by ExecuteInternal.
        /// </summary>
        private readonly IEnumerable<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>> reportPartsBySheet;

        /// <summary>
        /// Holds every handled part's outcome, including failures and hierarchy skips, not only
        /// successes.
        /// </summary>
        private readonly List<ReportPartReplaceResult> reportPartReplaceResults = new List<ReportPartReplaceResult>();
        public IEnumerable<ReportPartReplaceResult> ReplaceResults { get { return reportPartReplaceResults; } }

        /// <summary>
        /// Shared checks for both public constructors. An empty identity list throws
        /// ArgumentNullException just as a null one does, while criteriaUpdater may be null.
        /// </summary>
        private ReplaceReportElementsAction(DocumentManager documentManager, Document document, DataInstance dataInstance, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities, ICriteriaUpdater criteriaUpdater)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.existingIdentities = existingIdentities.IsNullOrEmpty() ? throw new ArgumentNullException(nameof(existingIdentities)) : existingIdentities;
            this.newIdentities = newIdentities.IsNullOrEmpty() ? throw new ArgumentNullException(nameof(newIdentities)) : newIdentities;
            this.criteriaUpdater = criteriaUpdater;
        }

        public ReplaceReportElementsAction(
            string workbookName,
            DocumentManager documentManager,
            Document document,
            Sheet sheet,
            IEnumerable<ReportPart> reportParts,
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities,
            ICriteriaUpdater criteriaUpdater = null) :
            this(documentManager, document, dataInstance, existingIdentities, newIdentities, criteriaUpdater)
        {
            if (string.IsNullOrWhiteSpace(workbookName)) throw new ArgumentException("Value can't be null or empty.", nameof(workbookName));
            if (sheet == null) throw new ArgumentNullException(nameof(sheet));
            if (reportParts.IsNullOrEmpty()) throw new ArgumentNullException(nameof(reportParts));

            // If every element of reportParts is null, the action is built with no parts;
            // ExecuteInternal then returns Canceled instead of throwing.
            if (!reportParts.Any(rp => rp != null))
            {
                reportPartsBySheet = Enumerable.Empty<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>>();
                return;
            }

            // Each non-null part's location is rebased onto workbookName and the given sheet's id.
            // The Select is deferred, so these locations are computed when ExecuteInternal
            // enumerates the parts.
            reportPartsBySheet = new List<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>>
            {
                new KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>(
                    sheet,
                    reportParts.Where(rp => rp != null).Select(rp => new KeyValuePair<Locations.Location, ReportPart>(LocationHelper.GetLocation(workbookName, sheet.Id, rp.Location.LocationInfo), rp)))
            };
        }

        public ReplaceReportElementsAction(
            DocumentManager documentManager,
            Document document,
            IEnumerable<Locations.Location> locations,
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities,
            ICriteriaUpdater criteriaUpdater = null) :
            this(documentManager, document, dataInstance, existingIdentities, newIdentities, criteriaUpdater)
        {
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            // Locations on sheets without a definition, or without a part, are dropped here, so
            // the result may hold no sheets at all.
            reportPartsBySheet = GetReportPartsAtLocations(locations);
        }

        protected override ActionResult ExecuteInternal()
        {
            // Canceled when construction found nothing to work on, for example when all input
            // parts were null or no location resolved to a sheet with a ReportSheetDefinition.
            if (reportPartsBySheet is null || reportPartsBySheet.IsNullOrEmpty())
            {
                return ActionResult.Canceled;
            }

            TimingEventSource.Log.EventStarted(EventType.ReplaceReportElementsAction, string.Empty);
            foreach (var sheetParts in reportPartsBySheet)
            {
                // Both are kept per sheet, so a sheet's notification carries only its own
                // locations and fires only when one of its parts was replaced.
                var locationsToReport = new List<Locations.Location>();
                bool reportPartReplaced = false;
                Sheet sheet = sheetParts.Key;
                ReportSheetDefinition definition = sheet.GetDefinition<ReportSheetDefinition>();

                // Read once per sheet; the per-location hierarchy test below runs only when the
                // definition has any hierarchy.
                var hasHierarchies = definition.HasHierarchies;
                var parts = sheetParts.Value;
                
                // GetReportPartsAtLocations still adds a sheet whose locations matched no part;
                // such an entry is skipped here, and the action can return Success with nothing
                // replaced.
                if (parts.IsNullOrEmpty())
                {
                    continue;
                }

                foreach (var location in parts)
                {
                    if (hasHierarchies)
                    {
                        // A blocked hierarchy part gets a result entry but is not added to
                        // locationsToReport and cannot trigger the sheet notification.
                        if (definition.IsPartInHierarchy(location.Key) && location.Value?.ContainsElements(dataInstance, existingIdentities, ReportElementFilterOptions.AllEnabled) == true)
                        {
                            reportPartReplaceResults.Add(new ReportPartReplaceResult(ReplaceResult.NoReplacementMadeBecauseOfHierarchy, location.Key));
                            continue;
                        }
                    }

                    // Null parts, and parts that do not contain the old identities with all filter
                    // options enabled, produce no result entry at all.
                    if (location.Value?.ContainsElements(dataInstance, existingIdentities, ReportElementFilterOptions.AllEnabled) == true)
                    {
                        // The updater adjusts the criteria before Replace runs; without one the
                        // criteria are replaced as they stand.
                        if (criteriaUpdater != null)
                        {
                            CriteriaOperationInfo info = criteriaUpdater.GetOperationInfo(CriteriaProviderOptions.None, location.Value.Criteria);
                            criteriaUpdater.UpdateCriteria(location.Value?.Criteria, info);
                        }

                        // Any outcome is recorded and its location reported, but only Success
                        // marks the sheet as changed. For example, if part A returns Success and
                        // part B another result, the sheet notifies with both A and B.
                        var result = location.Value.Replace(dataInstance, existingIdentities, newIdentities);
                        if (!reportPartReplaced && result == ReplaceResult.Success)
                        {
                            reportPartReplaced = true;
                        }

                        reportPartReplaceResults.Add(new ReportPartReplaceResult(result, location.Key));
                        locationsToReport.Add(location.Key);
                    }
                }

                if (reportPartReplaced)
                {
                    documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheetParts.Key, document, ReportDefinitionChangeType.Updated, locationsToReport));
                }
            }
            // Completed is logged only on this path; the Canceled return above happens before
            // Started is logged.
            TimingEventSource.Log.EventCompleted(EventType.ReplaceReportElementsAction, string.Empty);

            // Success is returned even when no part matched or no Replace succeeded; callers read
            // ReplaceResults for per-part outcomes.
            return ActionResult.Success;
        }

        /// <summary>
        /// Groups locations by sheet key, resolves each sheet's ReportSheetDefinition and collects
        /// the parts found at those locations. A sheet that cannot be found or has no definition is
        /// dropped, while a sheet with a definition but no matching parts is still added with an
        /// empty list. Example: locations on sheets S1 and S2, where S2 lacks a definition, yield
        /// one entry for S1.
        /// </summary>
        private IEnumerable<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>> GetReportPartsAtLocations(IEnumerable<Locations.Location> locations)
        {
            List<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>> parts = new List<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>>();

            foreach (var group in locations.GroupBy(l => LocationHelper.GetSheetInfo(l.LocationInfo).SheetKey))
            {
                Sheet internalSheet = document.GetSheet(group.Key);
                ReportSheetDefinition definition = internalSheet?.GetDefinition<ReportSheetDefinition>();
                if (definition !=null)
                {
                    List<KeyValuePair<Locations.Location, ReportPart>> foo = new List<KeyValuePair<Locations.Location, ReportPart>>(); 
                    foreach (var location in group)
                    {
                        // Locations without a part are skipped, so they never appear in
                        // ReplaceResults.
                        ReportPart part = definition.GetPart(location);
                        if (part != null)
                        {
                            foo.Add(new KeyValuePair<Locations.Location, ReportPart>(location, part));
                        }
                    }
                    parts.Add(new KeyValuePair<Sheet, IEnumerable<KeyValuePair<Locations.Location, ReportPart>>>(internalSheet, foo));
                }
            }

            return parts;
        }
    }
}
