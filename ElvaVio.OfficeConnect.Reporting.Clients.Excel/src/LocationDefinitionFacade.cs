/*
 * Serves the Excel report-definition pane for the selected cell: it builds the content tree for
 * that cell and carries out delete, view, find/replace and calendar-switch requests on the tree's
 * items. Each request starts from the workbook's document, looked up through the document manager
 * by the workbook's document id, and from the locations the location provider reports as selected.
 * Delete is the most involved path: it finds report groups and hierarchies that touch the
 * selection, asks the user through dialogs whether to break them, and hands the answers to one
 * composite action that removes definitions and then clears the affected cells. Cancelling a group
 * dialog ends the delete without changes.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Excel client version of <see cref="ILocationDefinitionFacade"/>.
    /// </summary>
    class LocationDefinitionFacade : ILocationDefinitionFacade
    {
        readonly DataSession dataSession;
        /// <summary>
        /// Created once in the constructor and reused; each tree request re-targets it with
        /// SetContext before reading its Items.
        /// </summary>
        readonly ReportContentTreeHelper reportContentTreeHelper;
        readonly ISpreadsheetApplicationClient applicationClient;
        readonly IWorkbookClient workbookClient;
        readonly DocumentManager documentManager;
        readonly ILocationProvider locationProvider;
        readonly IFindReplaceClient findReplaceClient;
        readonly IReportContentHelper reportContentHelper;

        /// <summary>
        /// Every injected dependency is required, and a null one throws ArgumentNullException; the
        /// tree helper is the only field built here rather than passed in.
        /// </summary>
        public LocationDefinitionFacade(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, DataSession dataSession, DocumentManager documentManager, ILocationProvider locationProvider, IFindReplaceClient findReplaceClient, IReportContentHelper reportContentHelper)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            // Must stay after the dataSession and workbookClient assignments, because it reads
            // both fields; moved above them it would receive a null session or fail on the
            // workbook client.
            this.reportContentTreeHelper = new ReportContentTreeHelper(this.dataSession, this.workbookClient.LocationManager);

            this.locationProvider = locationProvider ?? throw new ArgumentNullException(nameof(locationProvider));
            this.findReplaceClient = findReplaceClient ?? throw new ArgumentNullException(nameof(findReplaceClient));
            this.reportContentHelper = reportContentHelper ?? throw new ArgumentNullException(nameof(reportContentHelper));
        }

        /// <summary>
        /// Returns null rather than throwing whenever the tree can't be built: no document, no
        /// single selected cell, no report definition, or no sheet for the location. Otherwise it
        /// returns the helper's Items for that cell.
        /// </summary>
        public ObservableCollection<TreeItem> GetReportDefinitionTree()
        {
            TimingEventSource.Log.EventStarted(EventType.GetElementsForRender, string.Empty);

            var document = GetDocument();
            if (document == null)
            {
                return null;
            }

            var locations = this.locationProvider.GetSelectedLocations();
            if (locations.IsNullOrEmpty())
            {
                return null;
            }

            var reportDocumentDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            if (reportDocumentDefinition == null)
            {
                return null;
            }

            // GetLocation yields null unless exactly one location is selected and it has a cell
            // address, so a multi-cell selection shows no tree.
            var location = this.GetLocation(locations);
            if (location == null)
            {
                return null;
            }

            var sheetKey = LocationHelper.GetSheetInfo(location).SheetKey;
            // An empty sheet key means the location carries no sheet, so the lookup is skipped and
            // the method returns null.
            var sheet = (sheetKey == Guid.Empty) ? null : document.GetSheet(sheetKey);
            if (sheet == null)
            {
                return null;
            }

            this.reportContentTreeHelper.SetContext(reportDocumentDefinition, this.workbookClient.FullName, sheet, location);

            TimingEventSource.Log.EventCompleted(EventType.GetElementsForRender, string.Empty);

            return this.reportContentTreeHelper.Items;
        }

        /// <summary>
        /// Removes the given tree items' definitions from the selected cell after settling, through
        /// dialogs, what happens to groups and hierarchies that touch the selection. A null or
        /// empty list throws ArgumentException.
        /// </summary>
        public void Delete(ICollection<ReportContentTreeItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(items));
            }

            var breakHierarchies = false;
            var breakGroups = false;

            var document = this.GetDocument();

            var locations = this.locationProvider.GetSelectedLocations();
            // Requires exactly one selected location with a non-empty cell address; anything else
            // throws InvalidOperationException.
            var locationInfo = GetLocationInfo(locations);
            if (locationInfo == null)
            {
                throw new InvalidOperationException("This operation can't be performed when location is not set.");
            }

            // The selected infos are resolved to Location objects. This list may be widened below
            // to every part of every group before it is passed to the actions.
            var Locations = this.workbookClient.LocationManager.GetLocations(locations);
            var groups = ReportGroupInfo.GetReportGroupInfos(document, Locations);

            // Values that aren't ReportElementIdentity become null here because of the as cast.
            var identities = items.Select(i => i.Value as ReportElementIdentity);

            // True whenever any group overlaps the selection, whether or not a deleted item
            // belongs to it.
            var groupsContainsPrimaryElements = groups.Any();
            if (groupsContainsPrimaryElements)
            {
                // True when at least one deleted identity is contained in one of the groups; this
                // decides which dialog HandleGroupBreakMessage shows.
                breakGroups = GroupContainsPrimaryElement(groups, identities);

                // For example, deleting an element inside a group shows the OK/Cancel remove-group
                // message. OK sets the first value true, while Cancel short-circuits so nothing is
                // deleted.
                var (breakHierarchies_, shortCircuited) = HandleGroupBreakMessage(breakGroups);
                if (shortCircuited)
                {
                    return;
                }

                breakHierarchies = breakHierarchies_;
            }

            // Reached only when groups exist, no deleted identity belongs to them, and the user
            // answered Yes to the secondary-element message, since Yes leaves the flag false.
            var breakGroupOfSecondaryElements = groupsContainsPrimaryElements && !breakGroups && !breakHierarchies;
            if (breakGroupOfSecondaryElements)
            {
                var bookName = this.workbookClient.FullName;
                // Rebuilds location infos for every part of every group, each on its group's own
                // sheet in this workbook, so the removal covers the whole group rather than just
                // the selected cell.
                var removedLocationInfos = groups.SelectMany(g => g.Group.Parts.Select(p => LocationHelper.GetLocationInfo(bookName, g.Sheet.Id, p.Location.LocationInfo)));
                Locations = this.workbookClient.LocationManager.GetLocations(removedLocationInfos);
            }

            var breakAndRemoveHierarchies = false;
            Sheet sheet = null;
            // Hierarchy prompting happens only when no group overlaps the selection. With groups,
            // sheet stays null and breakAndRemoveHierarchies stays false, so no hierarchy action
            // that needs the sheet is built.
            if (!groupsContainsPrimaryElements)
            {
                // Takes the sheet key of the first selected location; the earlier single-location
                // check means it is the only one.
                sheet = document.GetSheet(LocationHelper.GetSheetInfo(locations.First()).SheetKey);
                var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                var reportHierarchyService = new ReportHierarchyService(this.documentManager, this.workbookClient.LocationManager);
                var sheetContainsHierarchy = reportHierarchyService.ContainsHierarchy(reportSheetDefinition, Locations);
                if (sheetContainsHierarchy)
                {
                    // Cancel here does not stop the delete: hierarchies stay in place while the
                    // definitions are still removed.
                    breakAndRemoveHierarchies = this.applicationClient.DialogClient.GetOkCancelInput(Strings.RemoveHierarchyMessage);
                }
            }

            // The group-dialog flag goes into the breakGroups parameter and the hierarchy prompt's
            // answer into breakHierarchies, in that order.
            this.BuildAndExecuteActions(document, sheet, groups, items, Locations, breakHierarchies, breakAndRemoveHierarchies);
        }

        /// <summary>
        /// Returns the sole location only when exactly one is given and its cell address is
        /// non-empty. Zero locations, several locations, or one without an address all yield null.
        /// </summary>
        static ILocationInfo GetLocationInfo(IEnumerable<ILocationInfo> locations)
        {
            var item = locations.HasOnlyOneItem() ? locations.First() : null;
            if (item != null)
            {
                if (LocationHelper.GetCellAddress(item).IsEmpty)
                {
                    return null;
                }
            }

            return item;
        }

        /// <summary>
        /// Opens the pane that shows the item's definition. Items flagged as not viewable are
        /// ignored silently, and a null item throws.
        /// </summary>
        public void View(ReportContentTreeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!item.CanView)
            {
                return;
            }

            switch (item.ContentType)
            {
                case ContentType.Label:
                    {
                        reportContentHelper.ShowLabelDefinitions();
                        return;
                    }
                case ContentType.LabelSuppression:
                    {
                        reportContentHelper.ShowLabelSuppressions();
                        return;
                    }
                // All three suppression kinds share the selection properties view.
                case ContentType.ZeroSuppression:
                case ContentType.NullSuppression:
                case ContentType.RoundingSuppression:
                    {
                        reportContentHelper.ShowSelectionProperties();
                        return;
                    }
                // Unsupported content types, including elements, are only logged.
                default:
                    {
                        Logger.WriteInformation("Location Definition Facade was given a report content tree item that wasn't supported: " + Enum.GetName(typeof(ContentType), item.ContentType));
                        return;
                    }
            }
        }

        /// <summary>
        /// Opens the find or replace dialog on the workbook, preloaded with the identities of
        /// element items only. If the list has no element items, nothing happens.
        /// </summary>
        public void Find(ICollection<ReportContentTreeItem> items, bool replace)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(items));
            }

            var elementContentItemValues = items
                .Where(i => i.ContentType == ContentType.Element)
                .Select(i => i.Value as ReportElementIdentity);

            if (elementContentItemValues.IsNullOrEmpty())
            {
                return;
            }

            this.findReplaceClient.ShowDialog(this.workbookClient.Identity, replace ? FindReplaceViewMode.Replace : FindReplaceViewMode.Find, elementContentItemValues);
        }

        /// <summary>
        /// Switches the selected calendar elements to or from relative time, depending on
        /// toRelative, after asking the service whether the switch is possible.
        /// </summary>
        public void SwitchCalendar(ICollection<ReportContentTreeItem> items, bool toRelative)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(items));
            }

            var document = GetDocument();
            var reportDocumentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (reportDocumentDefinition == null)
            {
                throw new InvalidOperationException("A document doesn't exist to perform the switch calendar operation on.");
            }

            var reportGroupUserClient = new ReportGroupUserClient();

            // Keeps only element items whose value is a CalendarElementIdentity; OfType drops
            // other values instead of turning them into null.
            var identities = items
                .Where(i => i.ContentType == ContentType.Element)
                .Select(i => i.Value)
                .OfType<CalendarElementIdentity>();

            // The service receives the first selected location, or null when nothing is selected.
            var service = new SwitchTimeElementRelativityService(
                identities,
                locationProvider.GetSelectedLocations().FirstOrDefault(),
                toRelative,
                this.documentManager,
                this.dataSession,
                document,
                this.workbookClient);

            var serviceResult = service.CanSwitchTimeElementRelativity();

            var switchTimeElements = false;
            BreakGroupPromptResponse promptResult = BreakGroupPromptResponse.None;

            // NotFound and CannotReplaceGroupPrimaryMember leave the flag false, the latter after
            // showing a message. Allowed switches with promptResult still None.
            switch (serviceResult)
            {
                case CanSwitchTimeElementRelativityResult.NotFound:
                    switchTimeElements = false;
                    break;
                case CanSwitchTimeElementRelativityResult.CannotReplaceGroupPrimaryMember:
                    reportGroupUserClient.ShowMessage(Strings.SwitchCalendarOnPrimaryElementOfGroupErrorMessage);
                    switchTimeElements = false;
                    break;
                case CanSwitchTimeElementRelativityResult.MustPromptForBreakOrKeep:
                    // Cancel aborts and None means no switch. Any other answer switches and is
                    // passed on, so the service knows whether to break or keep the group.
                    promptResult = reportGroupUserClient.GetBreakGroupPromptResponse(Strings.SwitchCalendarWithinGroupPrompt);
                    if (promptResult == BreakGroupPromptResponse.Cancel)
                    {
                        return;
                    }
                    switchTimeElements = promptResult != BreakGroupPromptResponse.None;
                    break;
                case CanSwitchTimeElementRelativityResult.Allowed:
                    switchTimeElements = true;
                    break;
            }

            if (switchTimeElements && promptResult != BreakGroupPromptResponse.Cancel)
            {
                service.SwitchTimeElements(promptResult);
            }
        }

        /// <summary>
        /// Like GetLocationInfo, requires exactly one location with a cell address, then resolves
        /// it through the LocationManager.
        /// </summary>
        Location GetLocation(IEnumerable<ILocationInfo> locations)
        {
            var locationInfo = locations.HasOnlyOneItem() ? locations.First() : null;

            if (locationInfo == null || LocationHelper.GetCellAddress(locationInfo).IsEmpty)
            {
                return null;
            }

            var location = workbookClient.LocationManager.GetLocation(locationInfo);

            // When the resolved location has no sheet info, a new location is created from the
            // same info and used in its place.
            if (LocationHelper.GetSheetInfo(location).IsEmpty)
            {
                location = this.workbookClient.LocationManager.CreateLocation(locationInfo, false);
            }

            return location;
        }

        /// <summary>
        /// Looks up the document registered under this workbook's id; GetReportDefinitionTree
        /// treats a null result as meaning no tree.
        /// </summary>
        private Document GetDocument()
        {
            return this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
        }

        /// <summary>
        /// Returns true at the first identity that any group's ContainsElement accepts. If either
        /// sequence is empty, it returns false.
        /// </summary>
        static bool GroupContainsPrimaryElement(IEnumerable<ReportGroupInfo> groups, IEnumerable<ReportElementIdentity> identities)
        {
            foreach (var identity in identities)
            {
                foreach (var group in groups)
                {
                    if (group.Group.ContainsElement(identity))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lazily yields one pair per distinct content type, in order of first appearance. Each
        /// pair holds that type's values cast to ReportElementIdentity, with null for any other
        /// value.
        /// </summary>
        static IEnumerable<(ContentType, IEnumerable<ReportElementIdentity>)> GetItemsGroupedByContentType(IEnumerable<ReportContentTreeItem> items)
        {
            foreach (var groupedItems in items.GroupBy(i => i.ContentType))
            {
                var groupedIdentities = groupedItems.Select(x => x.Value as ReportElementIdentity);

                yield return (groupedItems.Key, groupedIdentities);
            }
        }

        /// <summary>
        /// Clears the cells only when the composite action reported at least one removed location.
        /// </summary>
        void HandleRemovedContent(Document document, IEnumerable<Location> removedContentLocations)
        {
            if (removedContentLocations.Any())
            {
                ClearContentHelper.ClearContent(this.applicationClient, this.workbookClient, document, removedContentLocations, this.documentManager);
            }
        }

        (bool BreakAndRemoveHierarchies, bool ShortCircuited) HandleGroupBreakMessage(bool containsPrimaryElement)
        {
            // Maps the dialog answers to two flags. When an element is contained, OK gives (true,
            // false) and Cancel gives (false, true). Otherwise the Yes/No/Cancel message gives
            // (false, true) for Cancel, (false, false) for Yes, and (true, false) for No.
            var breakAndRemoveHierarchies = false;
            var shortCircuited = false;

            if (containsPrimaryElement)
            {
                var removeGroup = this.applicationClient.DialogClient.GetOkCancelInput(Strings.RemoveGroupMessage);
                if (removeGroup)
                {
                    breakAndRemoveHierarchies = true;
                }
                else
                {
                    shortCircuited = true;
                }
            }
            else
            {
                var removeOneElementFromGroup = this.applicationClient.DialogClient.GetYesNoCancelInput(Strings.DeleteSecondaryElementMessage);
                if (removeOneElementFromGroup == null)
                {
                    shortCircuited = true;
                }
                else
                {
                    // A Yes answer means remove the whole group; only No sets the break flag.
                    var removeWholeGroup = removeOneElementFromGroup.Value;
                    if (!removeWholeGroup)
                    {
                        breakAndRemoveHierarchies = true;
                    }
                }
            }

            return (BreakAndRemoveHierarchies: breakAndRemoveHierarchies, ShortCircuited: shortCircuited);
        }

        /// <summary>
        /// Adds hierarchy removal first, then group removal, then one definition-removal batch per
        /// content type, and runs them all as one built action.
        /// </summary>
        void BuildAndExecuteActions(Document document, Sheet sheet, IEnumerable<ReportGroupInfo> groups, IEnumerable<ReportContentTreeItem> items, IEnumerable<Location> locations, bool breakGroups, bool breakHierarchies)
        {
            var compositeAction = new RemoveReportDefinitionCompositeActionBuilder();

            if (breakHierarchies)
            {
                compositeAction.AddRemoveHierarchyAction(this.documentManager, this.workbookClient.LocationManager, document, sheet, locations);
            }

            if (breakGroups)
            {
                compositeAction.AddRemoveReportGroupsAction(this.documentManager, document, groups);
            }

            foreach (var (contentType, identities) in GetItemsGroupedByContentType(items))
            {
                compositeAction.AddRemoveReportDefinitionActions(this.documentManager, document, this.workbookClient, this.dataSession, locations, contentType, identities);
            }

            // RemovedContentLocations is read only after Execute, so the cells are cleared after
            // the definitions have changed.
            compositeAction.Build().Execute();

            this.HandleRemovedContent(document, compositeAction.RemovedContentLocations);
        }
    }
}
