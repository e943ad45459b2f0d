/*
 * Applies a report group by inserting rows or columns into the active worksheet, registering a
 * location for each inserted cell, adding a group to the sheet's report definition and filling the
 * new cells through an ApplyMultipleLocationAction. ApplyReportGroupAction runs this sequence and
 * brackets each stage with timing events. Subclasses choose the orientation by overriding
 * CreateLocations. The new parts are attached to the group, result entries recorded and a
 * ReportDefinitionChanged notification raised only when the inner apply succeeds. Result exposes
 * those entries only while the last execution's outcome is Success.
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
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using LocationHelper = ElvaVio.OfficeConnect.Spreadsheet.LocationHelper;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public abstract class ApplyReportGroupAction: ReversibleAction, IApplyResult
	{
		private readonly DocumentManager documentManager;
		protected IWorkbookClient WorkbookClient { get; }
		protected IWorksheetClient WorksheetClient { get; }
		private readonly int adapterId;
		private readonly DataInstance dataInstance;
		/// <summary>
		/// This field is assigned in ExecuteInternal and then read by AddPartsToGroup, so that
		/// method depends on ExecuteInternal having set it first.
		/// </summary>
		private ReportSheetDefinition reportSheetDefinition;
		private readonly DateTime reportDate;
		private readonly ReportGroupInputToAction input;
		/// <summary>
		/// Filled only by AddPartsToGroup and cleared at the start of every execution.
		/// </summary>
		private readonly List<ApplyResultInfo> internalResult = new List<ApplyResultInfo>();
		private readonly List<Location> newLocations = new List<Location>();
		private readonly string bookName;
		private ActionResult actionResult = new ActionResult();

		protected ApplyReportGroupAction(IWorkbookClient workbookClient,
			DocumentManager documentManager,
			ReportGroupInputToAction input,
			int adapterId,
			DataInstance dataInstance,
			DateTime reportDate)
		{
			this.WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
			this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
			this.input = input ?? throw new ArgumentNullException(nameof(input));
			// The active worksheet is captured once, when the action is constructed. A later
			// switch to another sheet does not change which sheet this action modifies.
			WorksheetClient = workbookClient.GetActiveWorksheetClient();
			this.adapterId = adapterId;
			this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
			this.reportDate = reportDate;

			bookName = WorkbookClient.FullName;
		}

		/// <summary>
		/// This returns an empty sequence unless the last execution returned Success, so callers
		/// never see a partial list from a failed run.
		/// </summary>
		public IEnumerable<ApplyResultInfo> Result => actionResult == ActionResult.Success ? internalResult : Enumerable.Empty<ApplyResultInfo>();

		protected override ActionResult ExecuteInternal()
		{
			TimingEventSource.Log.EventStarted(EventType.ApplyReportGroup, bookName);
			// State is reset on every run, so executing again does not add locations or results to
			// those from an earlier run.
			actionResult = new ActionResult();
			newLocations.Clear();
			internalResult.Clear();
			var (document, sheet) = GetActiveDocumentAndSheet();
			var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
			reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.CreateGroupLocation, bookName);
			// CreateLocations inserts the worksheet rows or columns here, before the group exists.
			// The sheet is therefore already changed by the time later steps run.
			newLocations.AddRange(CreateLocations(input, sheet));
			TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.CreateGroupLocation, bookName);

			TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.AddGroup, bookName);
			var newGroup = reportSheetDefinition.AddGroup(
				documentDefinition,
				sheet,
				dataInstance,
				input.ParentElement,
				input.EnabledElements.Select(e => e.Identity),
				input.DisabledElements.Select(e => e.Identity));
			// The created locations must be stored on the shared input before
			// ApplyMultipleLocationAction is built from that same input.
			input.BaseApplyActionInput.SetCreatedLocations(newLocations);
			var applyPartsAction = new ApplyMultipleLocationAction(
				WorkbookClient,
				documentManager,
				input.BaseApplyActionInput,
				adapterId,
				ReplacePromptResponse.ReplaceAll,
				false);
			TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.AddGroup, bookName);

			TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.InsertData, bookName);
			actionResult = applyPartsAction.Execute();
			// On failure, no parts are attached to the group and no notification is raised.
			if (actionResult == ActionResult.Success)
			{
				AddPartsToGroup(newGroup);
				documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Added, newLocations));
			}
			TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.InsertData, bookName);

			TimingEventSource.Log.EventCompleted(EventType.ApplyReportGroup, bookName);
			return actionResult;
		}

		/// <summary>
		/// Implementations insert the cells into WorksheetClient and return one new location per
		/// inserted row or column.
		/// </summary>
		protected abstract IEnumerable<Location> CreateLocations(ReportGroupInputToAction dataToApply, Sheet sheet);

		private void AddPartsToGroup(ReportGroup newGroup)
		{
			TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroup, EventType.AddPartToGroup, bookName);
			if (newGroup == null)
			{
				throw new ArgumentNullException(nameof(newGroup));
			}
			// Each new location is looked up as a report part. Its criteria's element identities
			// become the part's element set in the group. A location with no part is logged and
			// skipped, so Result can hold fewer entries than newLocations.
			foreach (var applyLocation in newLocations)
			{
				var newApplyReportPart = reportSheetDefinition.GetPart(applyLocation);
				if (newApplyReportPart != null)
				{
					var nestedElementSet = new PrimaryElementSet(newApplyReportPart.Criteria.GetElementIdentities(dataInstance));
					newGroup.AddPart(nestedElementSet, newApplyReportPart);
					internalResult.Add(new ApplyResultInfo
					{
						Criteria = newApplyReportPart.Criteria,
						Location = applyLocation,
						GroupName = input.DisplayName
					});
				}
				else
				{
					Logger.WriteError("Could not find a group reportPart on group location.");
				}
			}
			TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroup, EventType.AddPartToGroup, bookName);
		}

		/// <summary>
		/// The reporting document for the workbook is fetched or created with reportDate and
		/// adapterId, then the sheet for the captured worksheet.
		/// </summary>
		private (Document, Sheet) GetActiveDocumentAndSheet()
		{
			Document document = documentManager.GetOrCreateReportingDocument(WorkbookClient, reportDate, adapterId);

			Sheet sheet = document.GetOrCreateReportingSheet(WorksheetClient, documentManager);
			return (document, sheet);
		}
	}

	public class ApplyReportGroupToColumnsAction: ApplyReportGroupAction
	{
		public ApplyReportGroupToColumnsAction(
			   IWorkbookClient workbookClient,
			   DocumentManager documentManager,
			   ReportGroupInputToAction input,
			   int adapterId,
			   DataInstance dataInstance,
			   DateTime reportDate)
			   : base(
					  workbookClient,
					  documentManager,
					  input,
					  adapterId,
					  dataInstance,
					  reportDate)
		{ }

		protected override IEnumerable<Location> CreateLocations(ReportGroupInputToAction dataToApply, Sheet sheet)
		{
			if (dataToApply == null)
			{
				throw new ArgumentNullException(nameof(dataToApply));
			}
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			// Despite its name, startRow holds the column index of StartLocation. For example,
			// start column 3 and TotalCount 2 give InsertColumns(2, 2), and the range yields
			// columns 3 and 4, which become CellAddress(0, 3) and CellAddress(0, 4).
			var startRow = LocationHelper.GetCellAddress(dataToApply.StartLocation).Column;
			var totalCells = dataToApply.BaseApplyActionInput.TotalCount;
			// The columns are inserted before their locations are created.
			WorksheetClient.InsertColumns(startRow - 1, totalCells);
			var bookName = WorkbookClient.FullName;
			var  sheetInfo = new SheetInfo(sheet.Id);
			IEnumerable<CreateLocationArguments> locationsToCreate =
				 Enumerable
					  .Range(startRow, totalCells)
					  .Select(i => new CreateLocationArguments(LocationHelper.GetLocationInfo(bookName, sheetInfo, new CellAddress(0, i))));
			// The Select is enumerated by newLocations.AddRange in ExecuteInternal.
			return LocationManager.Instance.CreateLocations(locationsToCreate).Select(r => r.Location);
		}
	}

	public class ApplyReportGroupToRowsAction : ApplyReportGroupAction
	{
		public ApplyReportGroupToRowsAction(
			IWorkbookClient workbookClient,
			DocumentManager documentManager,
			ReportGroupInputToAction input,
			int adapterId,
			DataInstance dataInstance,
			DateTime reportDate)
			: base(
				workbookClient,
				documentManager,
				input,
				adapterId,
				dataInstance,
				reportDate)
		{ }

		protected override IEnumerable<Location> CreateLocations(ReportGroupInputToAction dataToApply, Sheet sheet)
		{
			if (dataToApply == null)
			{
				throw new ArgumentNullException(nameof(dataToApply));
			}
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}
			// The row version mirrors the column one. For example, start row 5 and TotalCount 3
			// give InsertRows(4, 3) and the cells (5, 0), (6, 0) and (7, 0).
			var startRow = LocationHelper.GetCellAddress(dataToApply.StartLocation).Row;
			var totalCells = dataToApply.BaseApplyActionInput.TotalCount;
			WorksheetClient.InsertRows(startRow - 1, totalCells);
			var bookName = WorkbookClient.FullName;
			var sheetInfo = new SheetInfo(sheet.Id);
			IEnumerable<CreateLocationArguments> locationsToCreate =
				Enumerable
				.Range(startRow, totalCells)
				.Select(i => new CreateLocationArguments(LocationHelper.GetLocationInfo(bookName, sheetInfo, new CellAddress(i, 0))));
			// One location is returned per inserted row, in ascending row order.
			return LocationManager.Instance.CreateLocations(locationsToCreate).Select(r => r.Location);
		}
	}
}
