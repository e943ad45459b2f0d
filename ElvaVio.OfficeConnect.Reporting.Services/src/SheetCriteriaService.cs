using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Manages the criteria (worksheet filters) of the workbook's active sheet.
    /// </summary>
    public class SheetCriteriaService : ReportCriteriaService
    {
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;

        public SheetCriteriaService(DataSession session, DocumentManager documentManager, IWorkbookClient workbookClient) : base(session)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }

        /// <summary>
        /// The definition of the sheet that is active when it is read; null for a sheet without a report.
        /// </summary>
        protected override ICriteriaDefinition Definition
        {
            get
            {
                var worksheetClient = this.workbookClient.GetActiveWorksheetClient();
                if (worksheetClient == null || !worksheetClient.IsReportingSheet)
                {
                    return null;
                }

                return GetDocument()?.GetSheet(worksheetClient.GetSheetId())?.GetDefinition<ReportSheetDefinition>();
            }
        }

        /// <summary>
        /// Makes the active sheet a reporting sheet, so that filters can be set on a sheet without a report.
        /// </summary>
        protected override ICriteriaDefinition CreateDefinition()
        {
            var worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            var document = GetDocument();
            if (worksheetClient == null || document == null)
            {
                return null;
            }

            return document.GetOrCreateReportingSheet(worksheetClient, this.documentManager).GetDefinition<ReportSheetDefinition>();
        }

        protected override void OnCriteriaDefinitionChanged()
        {
            var document = GetDocument();
            var sheet = document?.GetSheet(this.workbookClient.GetActiveWorksheetClient().GetSheetId());
            if (sheet != null)
            {
                this.documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
            }
        }

        private Document GetDocument()
        {
            return this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
        }
    }
}
