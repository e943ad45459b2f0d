/*
 * Finds, replaces and removes report elements in the report parts of a spreadsheet workbook, over
 * either all visible sheets or the selected sheets. GetParts yields each part that has criteria,
 * with a location built from the current book name and sheet; FindAll and the cached FindNext
 * sequence filter those parts by the sought identities and order them by location. Replace and
 * Remove act on the single selected cell, while ReplaceAll and RemoveAll act on every FindAll
 * match. When the report definition has groups, each target is first checked against group rules
 * and user prompts, which can break the group, widen the target to the whole group, or drop it
 * with a result. Every public method first refreshes the book name and report definition, which
 * the private helpers then read, and change events mark the FindNext cache stale so the next call
 * rebuilds it.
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
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Holds FindNext state between calls, so one instance serves a run of find-next requests
    /// against a single document and workbook.
    /// </summary>
    public class FindReplaceService : IFindReplaceService
    {
        private readonly Document document;
        /// <summary>
        /// Re-read from the document at the start of each public method; the private helpers test
        /// its HasGroups, so they rely on that refresh having happened first.
        /// </summary>
        private ReportDocumentDefinition documentDefinition;
        private readonly ILocationProvider locationProvider;
        private readonly DataSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IWorkbookClient workbookClient;
        private readonly IReplaceUserClient userClient;
        private readonly IReportElementResultProvider reportElementResultProvider;
        /// <summary>
        /// Taken in the constructor and refreshed from workbookClient.FullName at the start of each
        /// public method; GetParts, the public Remove and GetReplaceAction build locations and
        /// actions with it.
        /// </summary>
        private string bookName;
        private readonly IComparer<Location> locationComparer;
        private readonly DocumentManager documentManager;
        /// <summary>
        /// Identity set of the last FindNext search; null before the first search and after a
        /// rebuilt search finds nothing, which makes the next FindNext rebuild.
        /// </summary>
        private HashSet<ReportElementIdentity> findIdentities;
        /// <summary>
        /// Scope of the last FindNext search; null until the first call, so that first call always
        /// rebuilds.
        /// </summary>
        private FindReplaceScope? scope;
        /// <summary>
        /// Set by the change event handlers and cleared by UpdateFindNextResults; while true the
        /// next FindNext rebuilds its results even if scope and identities are unchanged.
        /// </summary>
        private bool partsOrLocationsHaveChanged;
        /// <summary>
        /// Cursor into findNextResults kept between FindNext calls; its Current is the last match
        /// returned, which FindNext compares with the selection to decide whether to restart.
        /// </summary>
        private IEnumerator<ReportPart> enumerator;
        /// <summary>
        /// Lazy ordered query; each GetEnumerator call re-runs GetParts and the filter against the
        /// workbook as it is at that moment.
        /// </summary>
        private IEnumerable<ReportPart> findNextResults;
        private readonly ICriteriaUpdater criteriaUpdater;

        /// <summary>
        /// Every dependency is required and checked for null; the three event subscriptions are
        /// what set partsOrLocationsHaveChanged, so without them FindNext would keep serving
        /// matches from before later edits.
        /// </summary>
        public FindReplaceService(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, IReplaceUserClient userClient, DataSession session, Document document, ILocationProvider locationProvider, IComparer<Location> locationComparer, DocumentManager documentManager, IReportElementResultProvider reportElementResultProvider, ICriteriaUpdater criteriaUpdater)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException("applicationClient");
            this.session = session ?? throw new ArgumentNullException("session");
            this.document = document ?? throw new ArgumentNullException("document");
            this.locationProvider = locationProvider ?? throw new ArgumentNullException("locationProvider");
            this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
            this.userClient = userClient ?? throw new ArgumentNullException("userClient");
            this.bookName = workbookClient.FullName;
            this.locationComparer = locationComparer ?? throw new ArgumentNullException("locationComparer");
            this.documentManager = documentManager ?? throw new ArgumentNullException("documentManager");
            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException("reportElementResultProvider");
            this.criteriaUpdater = criteriaUpdater ?? throw new ArgumentNullException("criteriaUpdater");
            documentManager.DocumentChanged += DocumentManager_DocumentChanged;
            documentManager.SheetChanged += DocumentManager_SheetChanged;
            workbookClient.LocationManager.LocationsChanged += LocationsChanged;
        }

        /// <summary>
        /// Returns the location of the next matching part after the selected cell, wrapping to the
        /// first match after the last. Example with matches at A1, B5 and C10: a selection on B5
        /// returns C10, on C10 wraps to A1, and on B2 returns B5, the first match that compares
        /// greater than the selection.
        /// </summary>
        public Location FindNext(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities)
        {
            bookName = workbookClient.FullName;
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (identities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "identities");
            }

            var identitiesToFind = new HashSet<ReportElementIdentity>(identities);

            // The HasValue test makes the first call count as modified; afterwards the comparison
            // is true only when the stored scope differs from the one passed.
            bool isScopeModified = !this.scope.HasValue || this.scope != scope;

            // SetEquals ignores order and duplicates, so passing the same identities in another
            // order or with repeats does not trigger a rebuild.
            bool isIdentitiesModified = findIdentities == null || !identitiesToFind.SetEquals(findIdentities);

            bool isUpdate = isIdentitiesModified || isScopeModified || partsOrLocationsHaveChanged;

            if (isUpdate)
            {
                UpdateFindNextResults(scope, identitiesToFind);
            }

            // Only the first selected location is used; with no selection the location stays null
            // and the cursor simply advances from where the last call left it.
            var selectedLocation = locationProvider.GetSelectedLocations(1).FirstOrDefault();

            var location = selectedLocation == null ? null : workbookClient.LocationManager.CreateLocation(selectedLocation, false);
            // If the cursor's last match is not at the selected cell, the selection has moved, so
            // the scan restarts from the beginning of the ordered results to find the match after
            // the new position.
            if (location != null && enumerator?.Current != null && locationComparer.Compare(enumerator.Current.Location, location) != 0)
            {
                enumerator = findNextResults.GetEnumerator();
            }
            if (enumerator != null && location != null)
            {
                // Walks forward until a part is at or after the selection: equal means the
                // selection sits on a match and the following match is returned, greater means the
                // selection lies between matches and this one is returned.
                while (enumerator.MoveNext())
                {
                    int result = locationComparer.Compare(enumerator.Current.Location, location);
                    if (result == 0)
                    {
                        if (enumerator.MoveNext())
                        {
                            return enumerator.Current.Location;
                        }
                        else
                        {
                            // The selected match was the last one, so the search wraps around to
                            // the first match.
                            enumerator = findNextResults.GetEnumerator();
                            enumerator.MoveNext();
                            return enumerator.Current.Location;
                        }
                    }
                    else if (result > 0)
                    {
                        return enumerator.Current.Location;
                    }
                }

                // Every match lies before the selection, so the cursor is reset and the first
                // match is returned below, wrapping around.
                enumerator = findNextResults.GetEnumerator();
            }

            if (enumerator == null)
            {
                return null;
            }

            if (enumerator.MoveNext())
            {
                return enumerator.Current.Location;
            }

            // A freshly rebuilt search with no matches clears findIdentities, so the next call
            // counts the identities as modified and rebuilds again rather than reusing the empty
            // result.
            if (isUpdate)
            {
                findIdentities = null;
                return null;
            }

            // Reached when a cached search has run off its end; it restarts from the first match.
            findIdentities = identitiesToFind;
            enumerator = findNextResults.GetEnumerator();
            enumerator.MoveNext();
            return enumerator.Current.Location;
        }

        /// <summary>
        /// Deferred query: matching and ordering run when the caller enumerates it, and again on
        /// each enumeration. A part matches when every sought identity is among its criteria
        /// identities, ignoring injected ones; seeking {X, Y} matches a part with {X, Y, Z} but not
        /// one with only {X}.
        /// </summary>
        public IEnumerable<Location> FindAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities)
        {
            bookName = workbookClient.FullName;
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (identities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "identities");
            }
            var identitiesToFind = new HashSet<ReportElementIdentity>(identities);
            var matchingParts = GetParts(scope)
                .Where(r => identitiesToFind.IsSubsetOf(
                    r.Criteria.GetElementIdentities(session.DataInstance)
                        .Where(i => !(i is InjectedElementIdentity))))
                .OrderBy(p => p.Location);

            return matchingParts.Select(p => p.Location);
        }

        /// <summary>
        /// Replaces identities in the part at the selected cell only. Checks run in order: the
        /// differing-entities rule, the selection, the hierarchy prompt, then the group-aware
        /// choice in GetReplaceAction; any failing check returns Canceled or NoMatchFound before
        /// anything is changed.
        /// </summary>
        public ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            bookName = workbookClient.FullName;
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "existingIdentities");
            }
            if (newIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "newIdentities");
            }

            // Checks that the existing and new identity sets differ; on failure the rule's message
            // is shown to the user and the call is canceled.
            var businessRule = new FindAndReplaceEntitiesDifferRule(existingIdentities, newIdentities);
            if (!EvaluateBusinessRules(new List<FindAndReplaceEntitiesDifferRule> { businessRule }, true))
            {
                return ReplaceResult.Canceled;
            }

            var location = workbookClient.LocationManager.GetLocation(locationProvider.GetSelectedLocations(1).FirstOrDefault());
            // An empty cell address means the selection does not resolve to a cell, so there is
            // nothing to replace.
            if (location == null || location.LocationInfo.GetCellAddress() == CellAddress.Empty)
            {
                return ReplaceResult.NoMatchFound;
            }

            var activeWorksheetClient = workbookClient.GetActiveWorksheetClient();
            // A false return means the user declined the hierarchy prompt, so nothing is replaced.
            if (!ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(workbookClient, activeWorksheetClient, workbookClient.DialogClient,
                                           new ReportHierarchyService(documentManager, workbookClient.LocationManager), LocationHelper.GetLocationInfo(workbookClient.FullName, LocationHelper.GetSheetInfo(location.LocationInfo), location.LocationInfo), document, existingIdentities, session.DataInstance))
            {
                return ReplaceResult.Canceled;
            }

            var (action, result) = GetReplaceAction(location, existingIdentities, newIdentities);
            if (action == null)
            {
                return result;
            }
            action.Execute();

            // The action reports per-part results; only the first is returned, and an empty result
            // list counts as no match.
            var replaceResult = action.ReplaceResults.FirstOrDefault()?.ReplaceResult ?? ReplaceResult.NoMatchFound;

            return replaceResult;
        }

        /// <summary>
        /// Shared empty result returned by ReplaceAll and RemoveAll when there is nothing to do.
        /// </summary>
        private static readonly IEnumerable<ReportPartReplaceResult> emptyReportPartReplaceResults = Enumerable.Empty<ReportPartReplaceResult>();

        /// <summary>
        /// Replaces identities in every FindAll match within the scope. Group rules are evaluated
        /// without messages, so grouped locations that fail get NoReplacementMadeBecauseOfGroup
        /// results instead of prompts; those are merged with the action's results and ordered by
        /// location.
        /// </summary>
        public IEnumerable<ReportPartReplaceResult> ReplaceAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities)
        {
            bookName = workbookClient.FullName;
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "existingIdentities");
            }
            if (newIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "newIdentities");
            }

            var businessRule = new FindAndReplaceEntitiesDifferRule(existingIdentities, newIdentities);
            if (!EvaluateBusinessRules(new List<FindAndReplaceEntitiesDifferRule> { businessRule }, true))
            {
                // A rule failure is reported as a single Canceled result with no location.
                return new[] { new ReportPartReplaceResult(ReplaceResult.Canceled, null) };
            }

            var locations = FindAll(scope, existingIdentities);
            if (locations.IsNullOrEmpty())
            {
                return emptyReportPartReplaceResults;
            }

            var locationsToReplaceWithout = locations;
            var result = emptyReportPartReplaceResults;
            // Without groups every match is replaced and result stays empty.
            if (documentDefinition.HasGroups)
            {
                (locationsToReplaceWithout, result) = ValidateReplaceAllLocations(existingIdentities, newIdentities, locations);
            }

            // Every match was rejected by the group rules, so only the rejection results are
            // returned.
            if (locationsToReplaceWithout.IsNullOrEmpty())
            {
                return result;
            }

            var action = new ReplaceReportElementsAction(documentManager, document, locationsToReplaceWithout, session.DataInstance, existingIdentities, newIdentities, criteriaUpdater);
            action.Execute();

            return action.ReplaceResults.Concat(result).OrderBy(r => r.Location);
        }

        /// <summary>
        /// Removes identities from the part at the selected cell, going through the shared removal
        /// path with hierarchy prompting on.
        /// </summary>
        public ReplaceResult Remove(IEnumerable<ReportElementIdentity> existingIdentities)
        {
            bookName = workbookClient.FullName;
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "existingIdentities");
            }

            var selectedLocation = locationProvider.GetSelectedLocations(1).FirstOrDefault();
            if (selectedLocation == null)
            {
                return ReplaceResult.NoMatchFound;
            }

            // Builds a full location from the stored book name, the selection's sheet and the
            // selection itself, and wraps it as a one-item list.
            var result = Remove(existingIdentities, new[] { LocationManager.Instance.GetLocation(LocationHelper.GetLocationInfo(bookName, LocationHelper.GetSheetInfo(selectedLocation), selectedLocation)) });
            var replaceResult = result?.FirstOrDefault();
            // A null or empty result set maps to NoMatchFound.
            return replaceResult?.ReplaceResult ?? ReplaceResult.NoMatchFound;
        }

        /// <summary>
        /// Removes identities from every FindAll match; passing removeAll as true skips the
        /// hierarchy prompt, and grouped matches whose primary elements share an identity with
        /// those removed are left in place with a NoReplacementMadeBecauseOfGroup result.
        /// </summary>
        public IEnumerable<ReportPartReplaceResult> RemoveAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities)
        {
            bookName = workbookClient.FullName;
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException(Strings.ParameterNullOrEmptyMessage, "existingIdentities");
            }

            var locations = FindAll(scope, existingIdentities);
            if (locations.IsNullOrEmpty())
            {
                return emptyReportPartReplaceResults;
            }
            return Remove(existingIdentities, locations, true);
        }

        /// <summary>
        /// Must run before the cursor is used: it records scope and identities, rebuilds the lazy
        /// match query, clears the stale flag and starts a fresh cursor. Unlike FindAll, it filters
        /// with ReportElementFilterOptions.AllEnabled and does not exclude injected identities.
        /// </summary>
        private void UpdateFindNextResults(FindReplaceScope scope, HashSet<ReportElementIdentity> identities)
        {
            this.scope = scope;
            findIdentities = identities;
            findNextResults = GetParts(scope)
                 .Where(r => r != null && identities.IsSubsetOf(r.Criteria.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.AllEnabled)))
                 .OrderBy(p => p.Location);
            partsOrLocationsHaveChanged = false;
            enumerator = findNextResults.GetEnumerator();
        }

        /// <summary>
        /// Picks the parts to replace for one selected location. Inside a report group it follows
        /// ValidateReplaceWithinGroup: null gives NoMatchFound, false gives Canceled, true with
        /// locations builds an action over those group parts. Outside a group the sheet's part at
        /// the location is used, and a sheet without a report definition gives NoMatchFound.
        /// </summary>
        private (ReplaceReportElementsAction action, ReplaceResult result) GetReplaceAction(Location location, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            ReplaceReportElementsAction action = null;

            if (documentDefinition.HasGroups)
            {
                var groupInfo = ReportGroupInfo.GetReportGroupInfo(document, location);
                if (groupInfo.HasReportGroup)
                {
                    (bool? canReplace, IEnumerable<Location> updatedLocationsToReplace) = ValidateReplaceWithinGroup(location, groupInfo, existingIdentities, newIdentities);
                    if (canReplace.HasValue && canReplace.Value)
                    {
                        // A true result with no locations falls through to NoMatchFound.
                        if (updatedLocationsToReplace?.Any() ?? false)
                        {
                            // Keeps the group's parts whose location is in the chosen list: only
                            // the selected part after the group is broken, or all parts when it is
                            // kept.
                            var representationsToReplace = groupInfo.Group.Parts.Where(p => updatedLocationsToReplace.Contains(p.Location)).Select(p => p as ReportPart);
                            action = new ReplaceReportElementsAction(bookName, documentManager, document, groupInfo.Sheet, representationsToReplace, session.DataInstance, existingIdentities, newIdentities, criteriaUpdater);
                            return (action, ReplaceResult.Success);
                        }
                    }
                    if (canReplace.HasValue && !canReplace.Value)
                    {
                        return (null, ReplaceResult.Canceled);
                    }
                    return (null, ReplaceResult.NoMatchFound);
                }
            }

            // Reached only when there are no groups or the location is outside any group, since
            // the group branch always returns.
            if (action == null)
            {
                var sheet = document.GetSheet(location.GetSheetInfo().SheetKey);
                var def = sheet?.GetDefinition<ReportSheetDefinition>();
                if (def != null)
                {
                    var part = new[] { def.GetPart(location) };
                    action = new ReplaceReportElementsAction(bookName, documentManager, document, sheet, part, session.DataInstance, existingIdentities, newIdentities, criteriaUpdater);
                }
            }
            return (action, action != null ? ReplaceResult.Success : ReplaceResult.NoMatchFound);
        }

        /// <summary>
        /// Removal path with hierarchy prompting enabled.
        /// </summary>
        private IEnumerable<ReportPartReplaceResult> Remove(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<Location> locations)
        {
            return Remove(existingIdentities, locations, false);
        }

        /// <summary>
        /// Shared removal path. Results come from three sources: a Canceled entry if the hierarchy
        /// prompt is declined, the group validation results, and the action's per-element results;
        /// all are merged and ordered by location.
        /// </summary>
        private IEnumerable<ReportPartReplaceResult> Remove(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<Location> locations, bool removeAll)
        {
            IEnumerable<ReportPartReplaceResult> result = Enumerable.Empty<ReportPartReplaceResult>();
            var locationsToRemove = locations;

            // If selecting via 'Replace All' skip hierarchy validation
            if (!removeAll)
            {
                var activeSheet = workbookClient.GetActiveWorksheetClient();
                // Only the first location is used for the hierarchy prompt.
                var location = locations.First();
                if (!ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(workbookClient, activeSheet, workbookClient.DialogClient,
                                             new ReportHierarchyService(documentManager, workbookClient.LocationManager), LocationHelper.GetLocationInfo(workbookClient.FullName, LocationHelper.GetSheetInfo(location.LocationInfo), location.LocationInfo), document,
                                             existingIdentities, session.DataInstance))
                {
                    result = result.Concat(new[] { new ReportPartReplaceResult(ReplaceResult.Canceled, locations.First()) });
                    // Declining empties the list, so group validation and the action have nothing
                    // to remove and only the Canceled result is returned.
                    locationsToRemove = Enumerable.Empty<Location>();
                }
            }

            var tuple = ValidateRemoveLocations(existingIdentities, locationsToRemove, removeAll);
            result = result.Concat(tuple.ReportPartReplaceResults);
            locationsToRemove = tuple.ValidLocationsToRemove;

            if (!locationsToRemove.Any())
            {
                return result;
            }

            var action = new RemoveReportElementAction(documentManager, document, workbookClient.LocationManager,
                locationsToRemove, session.DataInstance, existingIdentities, workbookClient);
            action.Execute();
            // After the action runs, the cells of removed parts are cleared on each affected sheet
            // for which a worksheet client is found.
            foreach (var sheetId in action.AffectedSheets)
            {
                var removedLocations = action.GetRemovedLocations(sheetId);
                if (removedLocations.Any())
                {
                    var workbook = workbookClient.GetWorksheetClient(sheetId);
                    if (workbook != null)
                    {
                        ClearContentHelper.ClearContent(applicationClient, workbookClient, workbook, document,
                            removedLocations, documentManager);
                    }
                }
            }

            var replacedResult = action.ElementRemoveResults.Concat(result);
            return replacedResult.OrderBy(l => l.Location);
        }

        /// <summary>
        /// Evaluates the within-group rules for each grouped location without showing messages;
        /// passing locations are kept and failing ones become NoReplacementMadeBecauseOfGroup
        /// results. Ungrouped locations are always kept, and the rule input is built anew for each
        /// grouped location.
        /// </summary>
        private (IEnumerable<Location> locations, IEnumerable<ReportPartReplaceResult> reportPartReplaceResults) ValidateReplaceAllLocations(
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities,
            IEnumerable<Location> locations)
        {
            if (!documentDefinition.HasGroups)
            {
                return (locations, Enumerable.Empty<ReportPartReplaceResult>());
            }

            var reportPartReplaceResults = new List<ReportPartReplaceResult>();
            var newLocations = new List<Location>();

            foreach (var location in locations)
            {
                var canReplace = true;
                var groupInfo = ReportGroupInfo.GetReportGroupInfo(document, location);
                if (groupInfo.HasReportGroup)
                {
                    var group = groupInfo.Group;
                    var input = new ReplaceActionInput(existingIdentities, newIdentities, reportElementResultProvider, session.DataInstance);
                    canReplace = EvaluateBusinessRules(RetrieveReplaceWithinGroupRules(input, group), false);
                }

                if (canReplace)
                {
                    newLocations.Add(location);
                }
                else
                {
                    reportPartReplaceResults.Add(new ReportPartReplaceResult(ReplaceResult.NoReplacementMadeBecauseOfGroup, location));
                }
            }

            return (newLocations, reportPartReplaceResults);
        }

        /// <summary>
        /// Decides a replace at a selected cell inside a group. Returns null when no part at that
        /// cell contains the sought elements, false when a rule fails (its message shown) or the
        /// prompt is not answered Yes or No, and true with either the selected location alone after
        /// breaking the group or every part location of the group.
        /// </summary>
        private (bool? canReplace, IEnumerable<Location> updatedLocationsToReplace) ValidateReplaceWithinGroup(Location selectedLocation, ReportGroupInfo groupInfo, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            ReportGroup group = groupInfo.Group;
            if (!SelectedLocationContainsFindElement(selectedLocation, group, existingIdentities))
            {
                return (null, Enumerable.Empty<Location>());
            }

            var input = new ReplaceActionInput(existingIdentities, newIdentities, reportElementResultProvider, session.DataInstance);
            var businessRules = RetrieveReplaceWithinGroupRules(input, group);
            if (!EvaluateBusinessRules(businessRules, true))
            {
                return (canReplace: false, updatedLocationsToReplace: Enumerable.Empty<Location>());
            }

            var breakGroupResponse = userClient.PromptToReplaceSecondaryElementFromReportGroup();
            switch (breakGroupResponse)
            {
                case BreakGroupPromptResponse.Yes:
                    //Break report group and replace only selected area
                    new RemoveReportGroupsAction(documentManager, document, new[] { groupInfo }).Execute();
                    return (canReplace: true, updatedLocationsToReplace: new[] { selectedLocation });
                case BreakGroupPromptResponse.No:
                    // Proceed with replace all
                    var allPartsLocations = groupInfo.Group.Parts.Select(p => p.Location);
                    return (canReplace: true, updatedLocationsToReplace: allPartsLocations);
                // Any other answer to the prompt stops the replace.
                default:
                    return (canReplace: false, updatedLocationsToReplace: Enumerable.Empty<Location>());
            }
        }

        /// <summary>
        /// Filters removal targets against report groups; without groups all locations pass
        /// unchanged. For a single grouped location the user is prompted, and the group may be
        /// broken or all its parts added; for several, a grouped location whose primary sets share
        /// an identity with those removed is rejected. Example: L1 in a group with primary {X} and
        /// L2 ungrouped, removing {X}: L1 gets NoReplacementMadeBecauseOfGroup and only L2 is
        /// removed.
        /// </summary>
        private (IEnumerable<Location> ValidLocationsToRemove, IEnumerable<ReportPartReplaceResult> ReportPartReplaceResults) ValidateRemoveLocations(IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<Location> locations, bool removeAll)
        {
            if (!documentDefinition.HasGroups)
            {
                return (locations, Enumerable.Empty<ReportPartReplaceResult>());
            }

            var reportPartReplaceResults = new List<ReportPartReplaceResult>();
            var locationsToRemove = new List<Location>();

            // Declared outside the loop, so values set for one location carry into the decisions
            // for later ones; they are assigned only in the single-location branch.
            bool isPrimaryRemove = false;
            bool locationHasMember = false;
            var locationsCount = locations.Count();
            foreach (var location in locations)
            {
                var addToLocations = true;
                if (document.HasReportGroups())
                {
                    var groupInfo = ReportGroupInfo.GetReportGroupInfo(document, location);
                    if (groupInfo.HasReportGroup)
                    {
                        var reportIdentities = new HashSet<ReportElementIdentity>(groupInfo.Group.PrimaryElementSets.SelectMany(s => s));

                        // Overlaps is true when any one of the sought identities is a primary
                        // element identity of the group, not only when all are.
                        var containsAllReplaceIdentitiesInPrimaryIdentities = reportIdentities.Overlaps(existingIdentities);

                        if (removeAll && containsAllReplaceIdentitiesInPrimaryIdentities)
                        {
                            addToLocations = false;
                        }
                        else if (locationsCount == 1)
                        {
                            // For a lone selection, a grouped cell without a sought element ends
                            // validation with nothing to remove and no results.
                            if (!SelectedLocationContainsFindElement(location, groupInfo.Group, existingIdentities))
                            {
                                return (locationsToRemove, reportPartReplaceResults);
                            }
                            (addToLocations, locationHasMember, isPrimaryRemove) = ProcessSingleRemoveWithinGroup(groupInfo, containsAllReplaceIdentitiesInPrimaryIdentities);
                        }
                        else if (locationsCount > 1 && containsAllReplaceIdentitiesInPrimaryIdentities)
                        {
                            addToLocations = false;
                        }
                    }

                    // Decision order: with locationHasMember set the removal widens to every part
                    // of the group, otherwise an accepted location is added alone, a declined
                    // primary removal is Canceled, and anything else is reported as blocked by the
                    // group.
                    if (addToLocations && locationHasMember)
                    {
                        var reportRangeLocations = groupInfo.Group.Parts.Select(p => p.Location);
                        locationsToRemove.AddRange(reportRangeLocations);
                    }
                    else if (addToLocations && !locationHasMember)
                    {
                        locationsToRemove.Add(location);
                    }
                    else if (isPrimaryRemove && !addToLocations)
                    {
                        reportPartReplaceResults.Add(new ReportPartReplaceResult(ReplaceResult.Canceled, location));
                    }
                    else
                    {
                        reportPartReplaceResults.Add(new ReportPartReplaceResult(ReplaceResult.NoReplacementMadeBecauseOfGroup, location));
                    }
                }
            }

            return (locationsToRemove, reportPartReplaceResults);
        }

        /// <summary>
        /// Prompts for a lone grouped removal. Removing a primary element asks for confirmation and
        /// breaks the group if confirmed; removing a secondary element asks whether to break the
        /// group (Yes), keep it and act on all its parts (No), or stop (any other answer).
        /// locationHasMember ends true on every path, and isPrimaryRemove ends false only when the
        /// group is broken.
        /// </summary>
        private (bool addToLocations, bool isPrimaryRemove, bool locationHasMember) ProcessSingleRemoveWithinGroup(ReportGroupInfo groupInfo, bool isRemovingPrimaryElement)
        {
            var addToLocations = true;
            var locationHasMember = false;
            var isPrimaryRemove = true;

            if (isRemovingPrimaryElement)
            {
                addToLocations = userClient.PromptToConfirmRemoveGroupMember();
                locationHasMember = true;
                if (addToLocations)
                {
                    isPrimaryRemove = false;
                    new RemoveReportGroupsAction(documentManager, document, new[] { groupInfo }).Execute();
                }
            }
            else if (!isRemovingPrimaryElement)
            {
                var response = userClient.PromptToReplaceSecondaryElementFromReportGroup();
                if (response == BreakGroupPromptResponse.Yes)
                {
                    locationHasMember = true;
                    addToLocations = true;
                    isPrimaryRemove = false;
                    //Break report group and replace selected secondary member with Display All
                    new RemoveReportGroupsAction(documentManager, document, new[] { groupInfo }).Execute();
                }
                else if (response == BreakGroupPromptResponse.No)
                {
                    locationHasMember = true;
                    addToLocations = true;
                    isPrimaryRemove = true;
                    // Proceed with replace all
                }
                else
                {
                    locationHasMember = true;
                    addToLocations = false;
                    isPrimaryRemove = true;
                }
            }

            return (addToLocations, isPrimaryRemove, locationHasMember);
        }

        /// <summary>
        /// Iterator: nothing runs until enumerated, and each enumeration reads the current sheet
        /// list and definitions again. Sheets whose id is Guid.Empty, that the document has no
        /// sheet for, or that lack a report definition are skipped, as are parts without criteria.
        /// </summary>
        private IEnumerable<ReportPart> GetParts(FindReplaceScope scope)
        {
            // Book scope covers all visible worksheets; any other scope value uses only the
            // selected sheets.
            var sheetNames = scope == FindReplaceScope.Book ? workbookClient.AllVisibleWorksheetNames : workbookClient.SelectedSheetNames;
            if (sheetNames.IsNullOrEmpty())
            {
                yield break;
            }

            foreach (var sheetName in sheetNames.Select(s => workbookClient.GetWorksheetClient(s)))
            {
                var workbookId = sheetName.GetSheetId();
                if (workbookId == Guid.Empty)
                {
                    continue;
                }

                var sheet = document.GetSheet(workbookId);
                if (sheet == null)
                {
                    continue;
                }

                var sheetDef = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDef == null)
                {
                    continue;
                }

                int sheetIndex = sheetName.Index;
                string sheetname = sheetName.SheetName;
                // One location cache per sheet, shared by the lookups for that sheet's parts and
                // cleared once all of them have been yielded.
                var locationCache = workbookClient.LocationManager.CreateCache();

                foreach (var part in sheetDef.GetParts().Where(p => p.HasCriteria))
                {
                    // The location is rebuilt from the current book name and the sheet's current
                    // index and name, so matches carry the workbook's present naming.
                    var locationInfo = LocationHelper.GetLocationInfo(bookName,
                        new SheetInfo(sheet.Id, sheetIndex, sheetname), part.Location.LocationInfo);
                    yield return new ReportPart(workbookClient.LocationManager.GetLocation(locationInfo, locationCache), part.Criteria);
                }
                locationCache?.Clear();
            }
        }

        /// <summary>
        /// Any location change in the workbook, with no filter on the event, marks the FindNext
        /// results stale.
        /// </summary>
        private void LocationsChanged(object sender, LocationsChangedEventArgs e)
        {
            partsOrLocationsHaveChanged = true;
        }

        /// <summary>
        /// Only sheet changes in this service's document mark the results stale.
        /// </summary>
        private void DocumentManager_SheetChanged(object sender, SheetChangedEventArgs e)
        {
            if (e.Document.Id == document.Id)
            {
                partsOrLocationsHaveChanged = true;
            }
        }

        /// <summary>
        /// Only definition invalidation and parameter changes on this document mark the results
        /// stale; other change types leave the cached results in use.
        /// </summary>
        private void DocumentManager_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (e.Document.Id == document.Id)
            {
                if (e.ChangeType == DocumentChangeType.DefinitionInvalidated ||
                    e.ChangeType == DocumentChangeType.ParameterChanged)
                {
                    partsOrLocationsHaveChanged = true;
                }
            }
        }

        /// <summary>
        /// Rules are evaluated in list order, and EvaluateBusinessRules stops at the first failure,
        /// so the secondary-with-primary rule runs only after the primary-member rule passes.
        /// </summary>
        private static IEnumerable<IBusinessRule> RetrieveReplaceWithinGroupRules(ReplaceActionInput input, ReportGroup reportGroup)
        {
            return new List<IBusinessRule>
                {
                    new ReportGroupReplacePrimaryMemberRule(input, reportGroup),
                    new ReportGroupReplaceSecondaryWithPrimaryRule(input, reportGroup)
                };
        }

        /// <summary>
        /// True when some group part at the same cell address as the selection contains the sought
        /// elements, as judged by ContainsElements with all filters enabled; a group with null
        /// Parts gives false.
        /// </summary>
        private bool SelectedLocationContainsFindElement(Location selectedLocation, ReportGroup group, IEnumerable<ReportElementIdentity> findEntities)
        {
            var selectedCellAddress = selectedLocation.GetCellAddress();
            var selectedGroupReportParts = group.Parts?.Select(p => p as ReportPart).Where(rp => rp.Location.GetCellAddress() == selectedCellAddress);
            if (selectedGroupReportParts == null)
            {
                return false;
            }
            return selectedGroupReportParts.Any(p => p.ContainsElements(session.DataInstance, findEntities, ReportElementFilterOptions.AllEnabled));
        }

        /// <summary>
        /// Returns true for an empty rule list. Stops at the first invalid rule, showing only that
        /// rule's message when showMessage is set, so later rules are never evaluated.
        /// </summary>
        private bool EvaluateBusinessRules(IEnumerable<IBusinessRule> rules, bool showMessage)
        {
            bool validationResult = true;
            foreach (var businessRule in rules)
            {
                var ruleResult = businessRule.IsValid();
                if (!ruleResult.IsValid)
                {
                    if (showMessage)
                    {
                        userClient.ShowMessage(ruleResult.ErrorMessage);
                    }

                    validationResult = false;
                    break;
                }
            }

            return validationResult;
        }
    }
}
