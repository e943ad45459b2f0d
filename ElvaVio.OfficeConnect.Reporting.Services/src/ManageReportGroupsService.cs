/*
 * Lets callers remove report groups from a document and switch individual elements of a report
 * group on or off, building on the group lookups inherited from ReportGroupsService. Removal keeps
 * only the group infos that actually hold a group and hands them to RemoveReportGroupsAction. One
 * removal overload asks the user through a dialog first. Editing elements resolves the document
 * from the workbook, refreshes location caches, and runs EditReportGroupElementsAction; only when
 * that succeeds does it pass on the added locations and changed sheets.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.DocumentModel;
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public class ManageReportGroupsService : ReportGroupsService, IManageReportGroupsService
	{
		public ManageReportGroupsService(DocumentManager documentManager)
			: base(documentManager)
		{
		}
		/// <summary>
		/// Editing is allowed exactly when the inherited check finds report groups in the workbook.
		/// </summary>
		public bool CanEditGroups(IWorkbookClient workbookClient)
		{
			return WorkbookHasGroups(workbookClient);
		}

		public bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (reportGroupInfos == null)
			{
				throw new ArgumentNullException(nameof(reportGroupInfos));
			}

			// Where is deferred, so infos without a group are dropped only when the action
			// enumerates the sequence; true is returned only for ActionResult.Success.
			reportGroupInfos = reportGroupInfos.Where(x => x.HasReportGroup);

			var removeReportGroupAction = new RemoveReportGroupsAction(DocumentManager, document, reportGroupInfos);
			return removeReportGroupAction.Execute() == ActionResult.Success;
		}

		public bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos, IDialogClient dialogClient)
		{
			if (reportGroupInfos == null)
			{
				throw new ArgumentNullException(nameof(reportGroupInfos));
			}

			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (dialogClient == null)
			{
				throw new ArgumentNullException(nameof(dialogClient));
			}

			// An empty selection returns false before the user is prompted, so no dialog appears
			// when there is nothing to remove.
			if (reportGroupInfos.IsNullOrEmpty())
			{
				return false;
			}
			
			// Cancelling the prompt also returns false and leaves the document untouched.
			if (dialogClient.GetOkCancelInput(Strings.RemoveSelectedGroupsMessage))
			{
				reportGroupInfos = reportGroupInfos.Where(x => x.HasReportGroup);
				var removeReportGroupAction = new RemoveReportGroupsAction(DocumentManager, document, reportGroupInfos);
				return removeReportGroupAction.Execute() == ActionResult.Success;
			}

			return false;
		}

		public EditReportGroupResult EnableDisableGroupElements(
			EnableDisableGroupElementsInput enableDisableInput,
			ReportGroupInfo reportGroupInfo,
			IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementIdentity> elementsToEnable, 
			IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementIdentity> elementsToDisable)
		{
		    if (enableDisableInput == null) throw new ArgumentNullException(nameof(enableDisableInput));
		    if (reportGroupInfo == null) throw new ArgumentNullException(nameof(reportGroupInfo));

			var workbookClient = enableDisableInput.WorkbookClient;
			// When the workbook's id maps to no managed document, both location lists in the
			// result are null rather than empty.
			var document = DocumentManager.GetDocument(workbookClient.GetDocumentId());
			if (document == null)
			{
				return new EditReportGroupResult(null, null);
			}

			var fullBookName = workbookClient.FullName;

			EditReportGroupElementsAction editReportGroupElementsAction;
			var dataSession = enableDisableInput.DataSession;
            try
            {
                // The timing event is closed in the outer finally, so it is completed even if
                // building or executing the action throws.
                TimingEventSource.Log.EventStarted(EventType.EditReportGroupElements, fullBookName);

                var elementResultCache = new ReportElementResultProvider(dataSession);
                editReportGroupElementsAction = new EditReportGroupElementsAction(
                    document,
                    enableDisableInput.SpreadsheetApplicationClient,
                    workbookClient,
                    dataSession.DataInstance,
                    elementResultCache,
                    reportGroupInfo,
                    elementsToEnable,
                    elementsToDisable);

                // Locations on every sheet are refreshed before the edit runs, with parts whose
                // location has vanished deleted. The caches are held until the action finishes and
                // are cleared in the inner finally, even on failure.
                var cacheCollection = enableDisableInput.UpdateLocationService.UpdateAndGetLocationCaches(fullBookName, true);
                    
                try
                {
                    // Added locations and updated sheets are processed only after a successful
                    // edit; a failed action still returns its added and removed locations below.
                    if (editReportGroupElementsAction.Execute() == ActionResult.Success)
                    {
                        HandleAddedLocations(dataSession, workbookClient, document, editReportGroupElementsAction.Results);
                        
                        if (!editReportGroupElementsAction.UpdatedSheets.IsNullOrEmpty())
                        {
                            HandleUpdatedSheets(document, editReportGroupElementsAction.UpdatedSheets, ReportGroupChangeType.Edited);
                        }
                    }
                }
                finally
                {
                    cacheCollection.Clear();
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.EditReportGroupElements, fullBookName);
            }

			return new EditReportGroupResult(
				editReportGroupElementsAction.LocationsAdded,
				editReportGroupElementsAction.LocationsRemoved);
		}
	}
}
