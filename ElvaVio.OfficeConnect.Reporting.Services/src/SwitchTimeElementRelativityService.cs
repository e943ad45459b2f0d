using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Switches time elements at the selected location between relative (to the report date) and
    /// fixed periods, by replacing each element with its counterpart at the report date.
    /// </summary>
    public class SwitchTimeElementRelativityService : ISwitchTimeElementRelativityService
    {
        private readonly IEnumerable<CalendarElementIdentity> identities;
        private readonly ILocationInfo selectedLocation;
        private readonly bool toRelative;
        private readonly DocumentManager documentManager;
        private readonly DataSession dataSession;
        private readonly Document document;
        private readonly IWorkbookClient workbookClient;

        public SwitchTimeElementRelativityService(IEnumerable<CalendarElementIdentity> identities, ILocationInfo selectedLocation, bool toRelative,
            DocumentManager documentManager, DataSession dataSession, Document document, IWorkbookClient workbookClient)
        {
            // The identities are copied once into a list. A null selected location is allowed, and
            // then every call reports NotFound.
            this.identities = identities?.ToList() ?? throw new ArgumentNullException(nameof(identities));
            this.selectedLocation = selectedLocation;
            this.toRelative = toRelative;
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }

        public CanSwitchTimeElementRelativityResult CanSwitchTimeElementRelativity()
        {
            var location = GetLocation();
            // NotFound also covers a selection with nothing to switch and an element without a
            // counterpart.
            if (location == null || !TryGetSwitch(out _, out _))
            {
                return CanSwitchTimeElementRelativityResult.NotFound;
            }

            var groupInfo = ReportGroupInfo.GetReportGroupInfo(this.document, location);
            if (!groupInfo.HasReportGroup)
            {
                return CanSwitchTimeElementRelativityResult.Allowed;
            }

            // A primary member defines the group's columns or rows and is never swapped.
            return IsPrimaryMember(groupInfo.Group)
                ? CanSwitchTimeElementRelativityResult.CannotReplaceGroupPrimaryMember
                : CanSwitchTimeElementRelativityResult.MustPromptForBreakOrKeep;
        }

        /// <summary>
        /// In a group, Break dissolves the group and switches the selected cell only, Keep switches
        /// every part of the group; any other answer switches nothing.
        /// </summary>
        public SwitchTimeElementRelativityResult SwitchTimeElements(BreakGroupPromptResponse groupBehavior)
        {
            var location = GetLocation();
            if (location == null || !TryGetSwitch(out var existingIdentities, out var newIdentities))
            {
                return SwitchTimeElementRelativityResult.NotFound;
            }

            var bookName = this.workbookClient.FullName;
            ReplaceReportElementsAction action;
            var groupInfo = ReportGroupInfo.GetReportGroupInfo(this.document, location);
            if (groupInfo.HasReportGroup)
            {
                // The primary-member check comes before the prompt answer is read, so no answer
                // can switch a primary member.
                if (IsPrimaryMember(groupInfo.Group))
                {
                    return SwitchTimeElementRelativityResult.NoReplacementMadeBecauseOfGroup;
                }

                switch (groupBehavior)
                {
                    case BreakGroupPromptResponse.Break:
                        // The group is removed before the action is built. If no part is found at
                        // the location, NotFound is returned with the group already gone.
                        new RemoveReportGroupsAction(this.documentManager, this.document, new[] { groupInfo }).Execute();
                        action = CreateAction(location, existingIdentities, newIdentities);
                        break;
                    case BreakGroupPromptResponse.Keep:
                        // Every part of the group is replaced, not only the part at the selected
                        // location.
                        action = new ReplaceReportElementsAction(bookName, this.documentManager, this.document, groupInfo.Sheet,
                            groupInfo.Group.Parts.Select(p => p as ReportPart), this.dataSession.DataInstance, existingIdentities, newIdentities);
                        break;
                    default:
                        return SwitchTimeElementRelativityResult.Canceled;
                }
            }
            else
            {
                action = CreateAction(location, existingIdentities, newIdentities);
            }

            if (action == null)
            {
                return SwitchTimeElementRelativityResult.NotFound;
            }

            action.Execute();
            var results = action.ReplaceResults.Select(r => r.ReplaceResult).ToList();
            // One successful part is enough to report Success, even when the other parts failed.
            if (results.Contains(ReplaceResult.Success))
            {
                return SwitchTimeElementRelativityResult.Success;
            }

            // Otherwise only the first result is mapped. Later results do not change the outcome.
            switch (results.FirstOrDefault())
            {
                case ReplaceResult.NoMatchFound:
                    return SwitchTimeElementRelativityResult.NotFound;
                case ReplaceResult.Canceled:
                    return SwitchTimeElementRelativityResult.Canceled;
                case ReplaceResult.NoReplacementMadeBecauseOfGroup:
                    return SwitchTimeElementRelativityResult.NoReplacementMadeBecauseOfGroup;
                default:
                    // An empty result list means nothing was replaced, and it is reported as
                    // NotFound.
                    return results.Any() ? SwitchTimeElementRelativityResult.Failed : SwitchTimeElementRelativityResult.NotFound;
            }
        }

        private Location GetLocation()
        {
            return this.selectedLocation == null ? null : this.workbookClient.LocationManager.GetLocation(this.selectedLocation);
        }

        private ReplaceReportElementsAction CreateAction(Location location, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            // A missing sheet, a sheet without a report definition or no part at the location
            // gives null, which callers report as NotFound.
            var sheet = this.document.GetSheet(LocationHelper.GetSheetInfo(location).SheetKey);
            var part = sheet?.GetDefinition<ReportSheetDefinition>()?.GetPart(location);
            return part == null
                ? null
                : new ReplaceReportElementsAction(this.workbookClient.FullName, this.documentManager, this.document, sheet, new[] { part },
                    this.dataSession.DataInstance, existingIdentities, newIdentities);
        }

        private bool IsPrimaryMember(ReportGroup group)
        {
            // The group counts as primary if any selected identity is in any of its primary
            // element sets.
            return group.PrimaryElementSets.Any(s => this.identities.Any(s.Contains));
        }

        /// <summary>
        /// Pairs each element that is not yet of the wanted kind with its counterpart at the report
        /// date. Fails when there is none to switch or one has no counterpart in the calendar.
        /// </summary>
        private bool TryGetSwitch(out IList<ReportElementIdentity> existingIdentities, out IList<ReportElementIdentity> newIdentities)
        {
            existingIdentities = new List<ReportElementIdentity>();
            newIdentities = new List<ReportElementIdentity>();
            var calendarManager = this.dataSession.CalendarManager;
            // Without a report date in the document, today is used, so the counterparts depend on
            // the day this runs.
            var reportDate = this.document.GetDefinition<ReportDocumentDefinition>()?.ReportDate ?? DateTime.Today;

            // Identities that are already of the wanted kind are skipped. If all of them are, the
            // count stays 0 and the method returns false.
            foreach (var identity in this.identities.Where(i => IsRelative(i) != this.toRelative))
            {
                // Without a calendar manager, element is null and the switch fails.
                var element = calendarManager?.GetElement(identity, reportDate);
                var counterpart = element == null
                    ? null
                    : this.toRelative ? calendarManager.GetRelativeElementIdentity(element, reportDate) : element.Id;
                if (counterpart == null)
                {
                    // One missing counterpart fails the whole switch. The lists may then be partly
                    // filled.
                    return false;
                }

                existingIdentities.Add(identity);
                newIdentities.Add(counterpart);
            }

            return existingIdentities.Count > 0;
        }

        private static bool IsRelative(CalendarElementIdentity identity)
        {
            // Only reporting calendar identities can be relative. Any other identity counts as
            // fixed.
            return identity is ReportingCalendarElementIdentity reportingIdentity && reportingIdentity.IsRelative;
        }
    }
}
