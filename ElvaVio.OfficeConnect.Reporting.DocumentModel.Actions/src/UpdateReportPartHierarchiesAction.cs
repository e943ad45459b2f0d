/*
 * Re-evaluates each given root report part against the data session and report date, then
 * collapses or expands that part on its worksheet. ExecuteInternal groups the roots by sheet, puts
 * row-located parts before column-located ones, and calls UpdateHierarchy for each root.
 * UpdateHierarchy records new locations, changed sheets and sheets whose expansion exceeded sheet
 * limits in instance collections, which the public properties expose. If any sheet changed, one
 * ReportChanged notification is raised through the document manager and Success is returned;
 * otherwise the result is Failed. Reverting throws NotSupportedException.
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
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public class UpdateReportPartHierarchiesAction 
		: ReversibleAction
	{
		private readonly DocumentManager documentManager;
		private readonly ILocationManager locationManager;
		private readonly IWorkbookClient workbookClient;
		private readonly IEnumerable<ReportPart> rootParts;
		private readonly DataInstance instance;
		private readonly DataSession dataSession;
		private readonly DateTime reportDate;
		private readonly string bookName;
		private readonly Document document;

		private readonly List<Location> updatedLocations = new List<Location>();
		private readonly HashSet<Sheet> updatedSheets = new HashSet<Sheet>();
		/// <summary>
		/// Holds sheets whose expansion reported ExceedsSheetLimits; these sheets can also appear
		/// in the updated sets.
		/// </summary>
		private readonly HashSet<Sheet> sheetsNotUpdatedDueToLimits = new HashSet<Sheet>();

		
		public IEnumerable<Sheet> UpdatedSheets
		{
			get { return this.updatedSheets; }
		}

		public IEnumerable<Sheet> SheetsNotUpdatedDueToLimitations
		{
			get { return this.sheetsNotUpdatedDueToLimits; }
		}

		public IEnumerable<Location> UpdatedLocations
		{
			// Resolves the stored locations again through the location manager by their
			// LocationInfo, so callers receive the manager's Location objects rather than the
			// instances captured during expansion.
			get { return this.locationManager.GetLocations(updatedLocations.Select(l => l.LocationInfo)); }
		}

		public UpdateReportPartHierarchiesAction(DocumentManager documentManager, ILocationManager locationManager, IWorkbookClient workbookClient, DataSession dataSession, DateTime reportDate, IEnumerable<ReportPart> rootParts)
		{
			if (documentManager == null)
			{
				throw new ArgumentNullException(nameof(documentManager));
			}

			if (locationManager == null)
			{
				throw new ArgumentNullException(nameof(locationManager));
			}

			if (workbookClient == null)
			{
				throw new ArgumentNullException(nameof(workbookClient));
			}

			// IsNullOrEmpty rejects both a null sequence and a sequence with no parts.
			if (rootParts.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(rootParts));
			}

			if (dataSession == null)
			{
				throw new ArgumentNullException(nameof(dataSession));
			}

			this.documentManager = documentManager;
			this.locationManager = locationManager;
			this.workbookClient = workbookClient;
			this.rootParts = rootParts;
			this.dataSession = dataSession;
			this.instance = dataSession.DataInstance;
			this.reportDate = reportDate;
			this.bookName = this.workbookClient.FullName;
			// The document is resolved once here and used by UpdateHierarchy to find sheets and to
			// expand parts.
			this.document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
		}

		protected override ActionResult ExecuteInternal()
		{
			// Clearing the lists makes the before-and-after counts taken for each root relative to
			// this run only.
			this.updatedLocations.Clear();
			this.updatedSheets.Clear();

			Document document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
			// This local set shadows the field and holds only sheets where some root changed
			// something; it feeds the change notification.
			HashSet<Sheet> updatedSheets = new HashSet<Sheet>();
			// Sort keys are 0 for row, 1 for column and Int32.MaxValue otherwise. For example,
			// roots at row, other and column locations are processed as row, column, other.
			// OrderBy is stable, so roots with equal keys keep their input order.
			foreach (var sheetInfo in this.rootParts.GroupBy(p => LocationHelper.GetSheetInfo(p.Location).SheetKey).Select(g => new {SheetId = g.Key, Parts = g.OrderBy(this.GetPartLocationTypeSortOrder)}))
			{
				// Get all the report parts, grouped by the sheets to which they belong
				// this is a small optimization to minimize the amount of times we need to get a cell client
				// ReSharper disable once PossibleMultipleEnumeration
				Guid sheetId = sheetInfo.SheetId;
				Sheet sheet = document.GetSheet(sheetId);
				ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
				IWorksheetClient worksheetClient = this.workbookClient.GetWorksheetClient(sheetId);
				
				foreach (ReportPart root in sheetInfo.Parts)
				{
					// Don't over-report the number of sheets which have been updated.
					int currentCount = this.updatedLocations.Count;
					// The counts are snapshots taken before the update. The field set does not
					// grow when a sheet is already recorded, but an expansion that adds locations
					// still raises the location count.
					int currentSheetCount = this.updatedSheets.Count;
					this.UpdateHierarchy(worksheetClient, sheetDefinition, root);
					if (this.updatedLocations.Count > currentCount || this.updatedSheets.Count > currentSheetCount)
					{
						updatedSheets.Add(sheet);
					}
				}
			}

			if (updatedSheets.Count > 0)
			{
				// One event covers every changed sheet.
				this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, updatedSheets, DocumentChangeType.ReportChanged));
				return ActionResult.Success;
			}

			// Failed here means no sheet was changed by a collapse or an expansion.
			return ActionResult.Failed;
		}


		protected override ActionResult RevertInternal()
		{
			throw new NotSupportedException();
		}

		private void UpdateHierarchy(IWorksheetClient worksheetClient, ReportSheetDefinition sheetDefinition, ReportPart root)
		{
			// Get the sheet as it was "before" the action.
			Sheet sheet = GetSheet(this.document, worksheetClient);
			
			// if the model isn't there, we should not have an action in the first place.
			if (sheet == null)
			{
				// Nothing is done when the worksheet client reports no sheet id or the document
				// has no such sheet.
				return;
			}

			// Determine the expansion information for the parts
			PartExpansionInfo originalExpansionInfo = PartExpansionInfoHelper.GetExpansionInfo(sheetDefinition, root, this.dataSession.DataInstance);
			
			// Update the Expansion Info
			UpdatePartExpansionResult updateInfo = PartExpansionInfoHelper.UpdateExpansionInfo(originalExpansionInfo, root, this.dataSession, this.reportDate);
			// None, and any other value, leaves the sheet untouched.
			switch (updateInfo.Action)
			{
				case UpdatePartExpansionAction.Collapse:
				{
					// A collapse adds no locations, so only the updatedSheets count signals this
					// change to ExecuteInternal.
					bool updated = CollapseReportPartAction.Execute(this.locationManager, this.bookName, sheetDefinition, worksheetClient, root.Location);
					if (updated)
					{
						this.updatedSheets.Add(sheet);
					}
				}
					break;
				case UpdatePartExpansionAction.Expand:
				{
					// Expand the part so it pulls the updated range
					ExpandReportPartResults expandResults = ExpandReportPartAction.Expand(this.locationManager, this.document, this.bookName, worksheetClient, sheetDefinition, root.Location, this.instance, updateInfo.UpdatedExpansionInfo);
					// New locations are appended even when there are none; the sheet counts as
					// updated only if at least one location was added.
					this.updatedLocations.AddRange(expandResults.NewLocations);
					if (expandResults.NewLocations.Any())
					{
						this.updatedSheets.Add(sheet);
					}

					// The limit flag is recorded independently of whether any locations were
					// added.
					if (expandResults.ExceedsSheetLimits)
					{
						this.sheetsNotUpdatedDueToLimits.Add(sheet);
					}
				}
					break;
				default:
					break;
			}
		}

		private static Sheet GetSheet(Document document, IWorksheetClient worksheetClient)
		{
			Guid sheetId = worksheetClient.GetSheetId();
			// Guid.Empty is treated as the absence of a sheet.
			if (sheetId == Guid.Empty)
			{
				return null;
			}

			return document.GetSheet(sheetId);
		}

		private int GetPartLocationTypeSortOrder(ReportPart part)
		{
			if (part.Location.LocationInfo.TargetIdentity.Equals(LocationInfo.RowLocationInfoIdentity))
			{
				return 0;
			}

			if (part.Location.LocationInfo.TargetIdentity.Equals(LocationInfo.ColumnLocationInfoIdentity))
			{
				return 1;
			}

			return Int32.MaxValue;
		}
	}

	internal enum UpdatePartExpansionAction
	{
		None,
		Collapse,
		Expand
	}
}
