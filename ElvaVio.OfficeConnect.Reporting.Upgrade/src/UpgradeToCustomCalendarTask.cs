/*
 * Rewrites the calendar and context element identities held in a legacy Excel report document's
 * criteria so they refer to elements of the session's planning calendar; it is exported as an
 * upgrade task for document version 11. Update runs only for data adapter id 2 and for documents
 * newer than the version UpgradeCalendarToElementsTask applies to. It builds lookups from the
 * session's first calendar, then processes each design sheet's criteria for enabled and disabled
 * identities, and each nugget's criteria for enabled identities. Time identities are mapped by
 * legacy id, and relative and date-part identities get new duration ids. Context identities with
 * no related duration get standard identities. Time ids without a match become warning results,
 * which are all that Update returns.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Reporting.DataAdapter.AP;

    using AMD = Jalvono.MAX.Crossfire.Data.Document;

    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeToCustomCalendarTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion {

        /// <summary>
        /// These are the former numeric context ids, matched in GetNewContextId against the parsed
        /// Id of a context identity.
        /// </summary>
        private const int previousBeginningBalanceContextId = 1;
        private const int previousQtdContextId = 2;
        private const int previousQtdBeginningBalanceContextId = 3;
        private const int previousYtdContextId = 4;
        private const int previousYtdBeginningBalanceContextId = 5;

        /// <summary>
        /// Maps a calendar element's LegacyId to its current identity. CreateLookups fills it,
        /// leaving out empty ids and "0".
        /// </summary>
        private readonly Dictionary<string, PlanningCalendarElementIdentity> legacyIdLookup = new Dictionary<string, PlanningCalendarElementIdentity>();
        /// <summary>
        /// Holds the ids of the current calendar elements. It is created and consulted only when
        /// isLaterVersion is set.
        /// </summary>
        private HashSet<string> timeIdLookup;
        /// <summary>
        /// Set in Update when the document's CurrentVersion is above 11. It controls whether
        /// timeIdLookup is built and used to skip ids that already exist.
        /// </summary>
        private bool isLaterVersion;


        public int AppliesToVersion {
            get { return 11; }
        }


        public int? AppliesToRevision => null;


        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession) {
            if (document == null) {
                throw new ArgumentNullException("document");
            }

            if (dataSession == null) {
                throw new ArgumentNullException("dataSession");
            }

            if (dataSession.DataInstance.DataAdapterId != 2) {
                return Enumerable.Empty<UpgradeResult>();
            }

            AMD.ExcelDocumentData documentData = document as AMD.ExcelDocumentData;

            if (documentData == null) {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            // Documents at or below the version handled by UpgradeCalendarToElementsTask are
            // skipped entirely. A new instance of that task is created only to read its version.
            if (documentData.CurrentVersion <= (new UpgradeCalendarToElementsTask()).AppliesToVersion) {
                return Enumerable.Empty<UpgradeResult>();
            }

            if (documentData.CurrentVersion > AppliesToVersion) {
                this.isLaterVersion = true;
            }

            // The lookups must be built before any identity is processed, because
            // UpgradeIdentities reads both fields.
            this.CreateLookups(dataSession);

            var results = new List<UpgradeResult>();

            foreach (AMD.WorksheetInfo sheetInfo in documentData.DesignSheets) {
                // Sheet criteria are processed twice, once for enabled and once for disabled
                // identities. Nugget criteria below are processed only for enabled identities.
                ReportElementSet elementSet = sheetInfo.Criteria?.GetElementSet(dataSession.DataInstance);
                if (elementSet != null) {
                    this.UpgradeIdentities(results, sheetInfo, null, elementSet);
                    this.UpgradeIdentities(results, sheetInfo, null, elementSet, false);
                }

                foreach (var nugget in sheetInfo.GetAllNfcs()) {
                    elementSet = nugget.MyCategoryNuggetContainer?.NuggetData?.Criteria?.GetElementSet(dataSession.DataInstance);
                    if (elementSet != null) {
                        this.UpgradeIdentities(results, sheetInfo, nugget, elementSet);
                    }
                }
            }

            return results;
        }


        private void CreateLookups(DataSession session) {
            // Only the first calendar is used. First throws InvalidOperationException if the
            // session has no calendars.
            SourceCalendar calendar = session.CalendarManager.Calendars.First();

            // Collects the Id of every element of every duration type. Cast throws
            // InvalidCastException during the loop below if an id is not a
            // PlanningCalendarElementIdentity.
            var ids = calendar.DurationTypes.SelectMany(d => calendar.Elements(d).Select(e => e.Id).Cast<PlanningCalendarElementIdentity>());

            if (this.isLaterVersion) {
                this.timeIdLookup = new HashSet<string>();
            }

            foreach (PlanningCalendarElementIdentity identity in ids) {
                if (!string.IsNullOrEmpty(identity.LegacyId) && identity.LegacyId != "0") {
                    // Dictionary.Add throws ArgumentException if two elements share the same
                    // LegacyId.
                    this.legacyIdLookup.Add(identity.LegacyId, identity);
                }

                if (this.isLaterVersion) {
                    this.timeIdLookup.Add(identity.Id);
                }
            }
        }


        /// <summary>
        /// Rewrites one element set in place and appends warnings to results.
        /// processEnabledElements chooses whether enabled or disabled identities are read, and it
        /// is also the enabled flag given to each replacement. The identities are copied with
        /// ToArray before the loop because the loop removes and adds identities in the same set.
        /// </summary>
        private void UpgradeIdentities(List<UpgradeResult> results, Jalvono.MAX.Crossfire.Data.ClientDesignSheetInfo sheet, Jalvono.MAX.Common.Data.NuggetFolioCache nugget, ReportElementSet elementSet, bool processEnabledElements = true) {

            // Re-write identities
            foreach (var item in elementSet.ElementIdentities(processEnabledElements ? ReportElementFilterOptions.Enabled : ReportElementFilterOptions.Disabled).ToArray()) {
                var id = item as PlanningCalendarElementIdentity;
                if (id != null) {
                    PlanningCalendarElementIdentity newIdentity = null;
                    // For a newer document, an id that already exists among the calendar's current
                    // ids is kept unchanged.
                    if (this.isLaterVersion && this.timeIdLookup.Contains(id.Id)) {
                        continue;
                    }

                    // When the calendar has legacy ids, a time id with no match yields a warning
                    // at the nugget's row and column (0,0 for sheet criteria) and the identity is
                    // kept. When the lookup is empty, TryGetValue is not called, newIdentity stays
                    // null and nothing changes.
                    if (this.legacyIdLookup.Count > 0 && !this.legacyIdLookup.TryGetValue(id.Id, out newIdentity)) {
                        var result = new UpgradeResult(sheet.SheetKey, nugget?.Row ?? 0, nugget?.Column ?? 0);
                        result.Add(string.Format(CultureInfo.CurrentCulture, Strings.TimeIdUpgradeNoMatchFound, id.Id), ResultMessageType.Warning);
                        results.Add(result);
                    }
                    else if (newIdentity != null) {
                        elementSet.RemoveElementIdentity(id);
                        elementSet.AddElementIdentity(newIdentity, processEnabledElements);
                    }
                }
                else {
                    RelativeCalendarElementIdentity replacedRelativeElementId = null;
                    var relativeId = item as RelativeCalendarElementIdentity;
                    // The three kinds are tried in turn, each only while no replacement has been
                    // found, so an item gets at most one replacement. Relative and date-part ids
                    // are converted only for duration types below FirstCustomDurationTypeId.
                    if (relativeId != null && StringExtensions.ParseAsInt(relativeId.DurationTypeId) < CalendarDurationType.FirstCustomDurationTypeId) {
                        replacedRelativeElementId = GetNewRelativeElementId(relativeId);
                    }

                    if (replacedRelativeElementId == null) {
                        var datePartId = item as DatePartCalendarElementIdentity;
                        if (datePartId != null && StringExtensions.ParseAsInt(datePartId.DurationTypeId) < CalendarDurationType.FirstCustomDurationTypeId) {
                            replacedRelativeElementId = GetNewDatePartElementId(datePartId);
                        }
                    }

                    if (replacedRelativeElementId == null) {
                        var contextId = item as PlanningContextElementIdentity;
                        if (contextId != null) {
                            // Only context ids whose related duration type is empty or "0" are
                            // mapped. GetNewContextId returns null for any id other than 1 to 5,
                            // and such ids are left unchanged.
                            if (string.IsNullOrEmpty(contextId.RelatedDurationTypeId) || contextId.RelatedDurationTypeId.EqualsInvariant("0")) {
                                replacedRelativeElementId = GetNewContextId(contextId);
                            }
                        }
                    }

                    if (replacedRelativeElementId != null) {
                        elementSet.RemoveElementIdentity(item);
                        // This add call gives the enabled flag, like the mapped time ids above.
                        elementSet.AddElementIdentity(replacedRelativeElementId, processEnabledElements);
                    }
                }
            }
        }


        /// <summary>
        /// Keeps the element type, calendar and offset, and replaces only the duration type id.
        /// </summary>
        private static RelativeCalendarElementIdentity GetNewRelativeElementId(RelativeCalendarElementIdentity identity) {
            return new RelativeCalendarElementIdentity(
                    identity.ElementType,
                    identity.CalendarId,
                    GetNewDurationId(identity.DurationTypeId),
                    identity.Offset);
        }


        /// <summary>
        /// Maps the numeric ids 1, 2 and 4 to the planning year, quarter and month ids and keeps 0
        /// as "0". For example, "2" becomes PlanningQuarter's id. Any other value throws
        /// ArgumentException, which aborts Update.
        /// </summary>
        private static string GetNewDurationId(string durationId) {
            switch (durationId.ParseAsInt()) {
                case 1:
                    return PlanningCalendarDurationType.PlanningYear.Id;
                case 2:
                    return PlanningCalendarDurationType.PlanningQuarter.Id;
                case 4:
                    return PlanningCalendarDurationType.PlanningMonth.Id;
                case 0:
                    return "0";
                default:
                    throw new ArgumentException("Unexpected value.", "durationId");
            }
        }


        /// <summary>
        /// Relative date parts pass their Offset and absolute ones their Ordinal in the same first
        /// argument. If the element type is not a WrappedReportElementType, the as cast yields null
        /// and reading WrappedTypeId throws NullReferenceException. Both duration ids go through
        /// GetNewDurationId.
        /// </summary>
        private static DatePartCalendarElementIdentity GetNewDatePartElementId(DatePartCalendarElementIdentity identity) {
            return new DatePartCalendarElementIdentity(
                    identity.IsRelative ? identity.Offset : identity.Ordinal,
                    identity.IsRelative,
                    (identity.ElementType as WrappedReportElementType).WrappedTypeId,
                    identity.CalendarId,
                    GetNewDurationId(identity.DurationTypeId),
                    GetNewDurationId(identity.ParentDurationTypeId));
        }


        /// <summary>
        /// For example, Id "4" parses to previousYtdContextId and maps to StandardYtd. Any id not
        /// listed returns null.
        /// </summary>
        private static PlanningContextElementIdentity GetNewContextId(PlanningContextElementIdentity contextIdentity) {
            PlanningContextElementIdentity replacedElementId = null;
            switch (contextIdentity.Id.ParseAsInt()) {
                case previousBeginningBalanceContextId:
                    replacedElementId = PlanningContextElementIdentity.StandardBeginningBalance;
                    break;

                case previousQtdContextId:
                    replacedElementId = PlanningContextElementIdentity.StandardQtd;
                    break;

                case previousQtdBeginningBalanceContextId:
                    replacedElementId = PlanningContextElementIdentity.StandardQtdBeginningBalance;
                    break;

                case previousYtdContextId:
                    replacedElementId = PlanningContextElementIdentity.StandardYtd;
                    break;

                case previousYtdBeginningBalanceContextId:
                    replacedElementId = PlanningContextElementIdentity.StandardYtdBeginningBalance;
                    break;
            }
            return replacedElementId;
        }
    }
}
