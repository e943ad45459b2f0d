/*
 * Updates the stored definition of a report document by building an edit action from the injected
 * workbook client and document manager and executing it. The service keeps no state apart from
 * those two dependencies.
 */
using System;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class DocumentDefinitionService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;

        public DocumentDefinitionService(
            IWorkbookClient workbookClient,
            DocumentManager documentManager)
        {
            // Both dependencies are checked here, so every later UpdateDefinition call can pass
            // them to the action without checking again.
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        public void UpdateDefinition(ReportDocumentDefinition definition)
        {
            // validate parameters
            if (definition == null)
            {
                // A null definition is rejected before any action is built, so the workbook is
                // never touched.
                throw new ArgumentNullException(nameof(definition));
            }

            // update the already existing definition for a document
            var updatedefinition = (ReversibleAction)new EditDocumentDefinitionAction(workbookClient, documentManager, definition);
            updatedefinition.Execute();
        }
    }
}
