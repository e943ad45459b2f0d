/*
 * Changes which elements a single report group shows, updating both the group model and the
 * worksheet cells behind it. ExecuteInternal guards the request and turns on reporting sheet
 * caching for the group's sheet. It then passes the group to UpdateGroups, and when that reports
 * changes it flags the sheet definition and records the sheet in UpdatedSheets. UpdateGroup
 * removes the group when there is no parent node, when its parts are non-contiguous or when
 * nothing is left to enable. Otherwise it toggles elements, deletes the cells of parts that
 * disappeared and adds parts for enabled elements next to a bookend location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Everytime when we want to remove, add elements we need pass parameter 
    /// that action and this class causes to modifiy
    /// when changes happed jgrid would update
    /// </summary>
    public class EditReportGroupElementsAction : ReportGroupsAction
    {
        /// <summary>
        /// Target group together with its sheet and sheet definition, read by both methods.
        /// </summary>
        private readonly ReportGroupInfo reportGroupInfo;
        private readonly HashSet<ReportElementIdentity> elementsToEnable;
        private readonly HashSet<ReportElementIdentity> elementsToDisable;

        /// <summary>
        /// EditReportGroupElementAction constructor check for empty inputs and assigns values
        /// </summary>
        /// <param name="document"></param>
        /// <param name="applicationClient"></param>
        /// <param name="workbookClient"></param>
        /// <param name="dataInstance"></param>
        /// <param name="elementResultProvider"></param>
        /// <param name="reportGroup"></param>
        /// <param name="elementsToEnable"></param>
        /// <param name="elementsToDisable"></param>
        public EditReportGroupElementsAction(Document document,
                                             ISpreadsheetApplicationClient applicationClient,
                                             IWorkbookClient workbookClient,
                                             DataInstance dataInstance,
                                             IReportElementResultProvider elementResultProvider,
                                             ReportGroupInfo reportGroup,
                                             IEnumerable<ReportElementIdentity> elementsToEnable,
                                             IEnumerable<ReportElementIdentity> elementsToDisable)
            : base(document, applicationClient, workbookClient, dataInstance, elementResultProvider)
        {
            this.reportGroupInfo = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
            // Copied into hash sets so duplicates collapse and membership tests are cheap. A null
            // sequence makes the HashSet constructor throw ArgumentNullException.
            this.elementsToEnable = new HashSet<ReportElementIdentity>(elementsToEnable);
            this.elementsToDisable = new HashSet<ReportElementIdentity>(elementsToDisable);
        }
       
        /// <summary>
        ///  main function - check for document definition, worksheet client,group info
        /// </summary>
        /// <returns></returns>
        protected override ActionResult ExecuteInternal()
        {
            // An empty request returns Success before the document or worksheet is touched.
            if (elementsToEnable.IsNullOrEmpty() && elementsToDisable.IsNullOrEmpty())
            {
                return ActionResult.Success;
            }

            ReportDocumentDefinition documentDefinition = this.Document?.GetDefinition<ReportDocumentDefinition>();
            // A missing document, a missing definition or a definition with no groups all fail
            // here, because the != true test treats null as failure.
            if (documentDefinition?.HasGroups != true)
            {
                return ActionResult.Failed;
            }

            // reportGroupInfo is never null here because the constructor rejects null. A group
            // that no longer exists counts as already handled.
            if (this.reportGroupInfo?.HasReportGroup == false)
            {
                return ActionResult.Success;
            }

            try
            {
                // Caching is enabled only for the group's own sheet. The finally block disables it
                // for the whole book on every exit, including the Canceled return.
                this.ApplicationClient.EnableReportingSheetCaching(this.BookName, new[] { this.reportGroupInfo.Sheet.Id });

                WorksheetClientInfo worksheetClientInfo = this.GetWorksheetClientInfo(this.reportGroupInfo.Sheet.Id);
                // A missing or protected worksheet cancels rather than fails, and at this point
                // nothing in the model has changed.
                if (worksheetClientInfo.WorksheetClient == null || worksheetClientInfo.WorksheetClient.IsProtected)
                {
                    return ActionResult.Canceled;
                }

                string initialSheetName = worksheetClientInfo.WorksheetClient.SheetName;
                bool anyChanges = this.UpdateGroups(documentDefinition, new[] { this.reportGroupInfo }, worksheetClientInfo);
                if (anyChanges)
                {
                    Sheet sheet = this.reportGroupInfo.Sheet;
                    ReportSheetDefinition sheetDefinition = this.reportGroupInfo.SheetDefinition;
                    // Set only when UpdateGroups reports a change, so untouched sheets are neither
                    // marked as changed nor listed.
                    sheetDefinition.HasChanges = true;
                    this.UpdatedSheets.Add(sheet);
                }
            }
            finally
            {
                this.ApplicationClient.DisableReportingSheetCaching(this.BookName);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// update seleceted group contents and locations
        /// </summary>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502: Avoid excessive complexity",
            Justification = "Method already being refactored in a future build"
        )]
        protected override bool UpdateGroup(ReportDocumentDefinition documentDefinition, WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo)
        {
            if (documentDefinition == null)
            {
                throw new ArgumentNullException(nameof(documentDefinition));
            }
            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }
            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }
            // Without a parent node the group is removed outright, and the change is reported.
            ReportElementNode parentNode = GetParentNode(groupInfo, this.ElementResultProvider);
            if (parentNode == null)
            {
                groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group);
                return true;
            }

            if (groupInfo.Group.Parts.Any())
            {
                // When the parts' cell addresses are not contiguous, the group is removed rather
                // than edited.
                if (!groupInfo.Group.Parts.Select(p => LocationHelper.GetCellAddress(p.Location)).AreContiguous())
                {
                    groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group);
                    return true;
                }
            }

            // Snapshot taken before EnableAndDisableElements, so the parts it drops can be found
            // by comparing against the updated Parts.
            Part[] oldParts = groupInfo.Group.Parts.ToArray();
            // An empty enable set removes the whole group even when only disables were requested.
            // For example, enable {} with disable {A} clears every non-null tier and deletes the
            // group, rather than hiding A alone.
            if (this.elementsToEnable.IsNullOrEmpty())
            {
                foreach (var reportGroupTier in groupInfo.Group.ReportGroupTiers)
                {
                    reportGroupTier?.RemoveAllElements();
                }
                groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group);
                return true;
            }
            groupInfo.Group.EnableAndDisableElements(elementsToEnable, elementsToDisable);
            // Parts present before the edit but absent after it; their locations are the cells to
            // delete.
            IEnumerable<Location> locationRange = oldParts.Except(groupInfo.Group.Parts).Select(p => p.Location);

            bool deletedCells = false;
            if (locationRange.Any())
            {
                // Removed locations are recorded before the cells are deleted, and the first one's
                // identity is passed to OnLocationsChanged.
                this.LocationsRemoved.AddRange(locationRange);
                worksheetClientInfo.WorksheetClient.Delete(locationRange.Select(l => l.LocationInfo));
                this.OnLocationsChanged(worksheetClientInfo, locationRange.First().LocationInfo.Identity);
                deletedCells = true;
            }

            var sheetInfo = new SheetInfo(groupInfo.Sheet.Id, groupInfo.Sheet.Name);
            bool addedReportGroup = false;

            if (groupInfo.Group.Parts.Any())
            {
                // When parts remain, the largest of their locations is the bookend passed to
                // AddParts. If the workbook's location manager yields null,
                // LocationManager.Instance is asked instead.
                Location bookendLocation = this.WorkbookClient.LocationManager.GetLocations(groupInfo.Group.Parts
                                                                                        .Select(p => LocationHelper.GetLocationInfo(this.BookName,
                                                                                                                                    sheetInfo,
                                                                                                                                    p.Location.LocationInfo))).Max()
                                        ?? LocationManager.Instance.GetLocations(groupInfo.Group.Parts
                                                                                        .Select(p => LocationHelper.GetLocationInfo(this.BookName,
                                                                                                                                    sheetInfo,
                                                                                                                                    p.Location.LocationInfo))).Max();
                // The filter admits an element only if it is in the enable set and not in the
                // disable set. Enable {A, B} with disable {B} adds a part for A only.
                addedReportGroup = this.AddParts(worksheetClientInfo, groupInfo, bookendLocation, e => (this.elementsToEnable.Contains(e)
                                                                                                                                    && !this.elementsToDisable.Contains(e)));
            }
            else if (locationRange.Any())
            {
                // If every part was removed, the smallest removed location becomes the bookend,
                // created through the workbook's location manager.
                Location bookendLocation = this.WorkbookClient.LocationManager.CreateLocation(LocationHelper.GetLocationInfo(this.BookName, worksheetClientInfo.SheetInfo, locationRange.Min().LocationInfo), false);
                addedReportGroup = this.AddParts(worksheetClientInfo, groupInfo, bookendLocation, e => (this.elementsToEnable.Contains(e)
                                                                                                                                   && !this.elementsToDisable.Contains(e)));
            }
            else
            {
                // Everything is already gone.
                addedReportGroup = false;
            }

            // Runs on every path that reaches here, whether or not cells were deleted or parts
            // were added.
            bool updatedFormattedLocation = this.UpdateLocations(worksheetClientInfo, groupInfo);

            // The modified date is updated even when this call changed nothing.
            groupInfo.Group.UpdateLastModifiedDate();

            // True if deleting cells, adding parts or updating locations changed anything.
            return addedReportGroup || deletedCells || updatedFormattedLocation;
        }
    }
}
