/*
 * Shared report-group logic for services built over a document manager. WorkbookHasGroups maps a
 * workbook to its document and reads the groups flag from its report document definition.
 * HandleAddedLocations splits apply results by sheet, gets their cell descriptions from a content
 * service and writes them onto each sheet's grid. HandleUpdatedSheets raises a document-changed
 * event and then one sheet-changed event for each updated sheet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{

	public abstract class ReportGroupsService
	{
        #region Fields

        protected DocumentManager DocumentManager { get; private set; }

        #endregion

        #region Constructor

        public ReportGroupsService(DocumentManager documentManager)
        {
            DocumentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        #endregion
        
        public bool WorkbookHasGroups(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            var document = DocumentManager.GetDocument(workbookClient.GetDocumentId());

            // A workbook with no known document is reported as having no groups rather than
            // raising an error.
            if (document == null)
            {
                return false;
            }

            var reportDocDefinition = document.GetDefinition<ReportDocumentDefinition>();

            // Comparing with true turns a missing definition, where the result is null, into
            // false.
            return reportDocDefinition?.HasGroups == true;
        }

        protected static void HandleAddedLocations(DataSession session, IWorkbookClient workbookClient, Document document, IEnumerable<ApplyResultInfo> applyInfo)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // Null or empty apply info is a no-op, but only after the other three arguments have
            // been checked.
            if (applyInfo == null || !applyInfo.Any())
            {
                return;
            }

            IContentService contentService = new ContentService(session, document);

            // since our Add Member into Group actions can also both be performed on a multiposition & current,
            // we need this QND work to make sure it picks the correct cellvalues.
            var applyInfoGroups = applyInfo.GroupBy(r => LocationHelper.GetSheetInfo(r.Location).SheetKey);
            // Each group holds the results for one sheet key, so descriptions are fetched and the
            // grid is updated once per sheet; for example, three results spread over two sheets
            // give two passes, each with its own worksheet client.
            foreach (var applyInfoGroup in applyInfoGroups)
            {
                var cellvalues = contentService.GetDescription(applyInfoGroup);
                var worksheetClient = workbookClient.GetWorksheetClient(applyInfoGroup.Key);
                ApplyReportPartContentHelper.UpdateGridSurface(worksheetClient, cellvalues);
            }
        }

        protected void HandleUpdatedSheets(Document document, IEnumerable<Sheet> updatedSheets, ReportGroupChangeType changeType)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // With no sheet list, only the document-level event is raised, built without any
            // sheets.
            if (updatedSheets == null)
            {
                DocumentManager.OnDocumentChanged(this, new ReportGroupsChangedEventArgs(document, changeType));
                return;
            }

            // The document event goes out first, followed by one sheet event per sheet in
            // enumeration order.
            DocumentManager.OnDocumentChanged(this, new ReportGroupsChangedEventArgs(document, updatedSheets, changeType));

            foreach (var sheet in updatedSheets)
            {
                DocumentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
            }
        }
	}
}
