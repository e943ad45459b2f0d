/*
 * Replaces the report document definition of a workbook's document with a given one, as a
 * reversible action. Execution gets or creates the document, removes any existing
 * ReportDocumentDefinition, adds the new one, and raises a document-changed event.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using System;

    public class EditDocumentDefinitionAction : ReversibleAction
    {
        #region members

        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ReportDocumentDefinition definition;

        #endregion

        #region constructor

        /// <summary>
        ///     Constructs an action to replace the report document definition of a workbook.
        /// </summary>
        /// <param name="workbookClient">The workbook whose document is being edited.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="newDefinition">The report document definition.</param>
        public EditDocumentDefinitionAction(IWorkbookClient workbookClient, DocumentManager documentManager, ReportDocumentDefinition newDefinition)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.definition = newDefinition ?? throw new ArgumentNullException(nameof(newDefinition));
        }

        #endregion

        #region protected override methods

        protected override ActionResult ExecuteInternal()
        {
            var document = documentManager.GetOrCreateDocument(this.workbookClient);

            var existingDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (existingDefinition != null)
            {
                // The old definition is removed first so that the new one takes its place rather
                // than being added beside it.
                document.RemoveDefinition<ReportDocumentDefinition>();
            }
            document.AddDefinition(this.definition);
            
            // Listeners get DefinitionAdded when the document had no report definition before, and
            // DefinitionChanged when one was replaced.
            this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, existingDefinition == null ? DocumentChangeType.DefinitionAdded : DocumentChangeType.DefinitionChanged));

            // There is no failure result; bad input fails earlier with an exception from the
            // constructor.
            return ActionResult.Success;
        }

        #endregion
    }
}
