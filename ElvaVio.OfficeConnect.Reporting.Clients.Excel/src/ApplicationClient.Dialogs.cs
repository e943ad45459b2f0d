using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	/// <summary>
	/// The dialog clients, each parented to the active Excel window, and the drag-and-drop guard.
	/// </summary>
	public sealed partial class ApplicationClient
	{
		private ExcelApplicationWindow applicationWindow;

		/// <summary>
		/// Each read of this property returns a new instance.
		/// </summary>
		public ICopyMoveSheetClient CopyMoveSheetClient
		{
			get { return new CopyMoveSheetClient(this, new ActiveExcelWindowInfoProvider(application)); }
		}

		public IDocumentPropertiesClient GetDocumentPropertiesClient(bool groupsSuppported)
		{
			return new DocumentPropertiesClient(new ActiveExcelWindowInfoProvider(application),
				FeatureFlags.Instance.IsAdHocAnalysisExpandCollapseEnabled, groupsSuppported);
		}

		public ISelectionPropertiesClient GetSelectionPropertiesClient()
		{
			return new SelectionPropertiesClient(new ActiveExcelWindowInfoProvider(application));
		}

		public ILabelDefinitionsClient GetLabelDefinitionsClient()
		{
			return new LabelDefinitionsClient(new ActiveExcelWindowInfoProvider(application));
		}

		/// <summary>
		/// While elements are dragged from the task pane, a change that Excel makes to a sheet (the
		/// dropped text) is undone by <see cref="OnSheetChange"/>, which also ends the drag.
		/// </summary>
		public void StartDragDrop()
		{
			application.SheetChange -= OnSheetChange;
			application.SheetChange += OnSheetChange;
		}

		public void StopDragDrop()
		{
			application.SheetChange -= OnSheetChange;
		}
	}
}
