/*
 * Adds a report group to the report definition of whichever worksheet is active when the action
 * runs, then gives the group one part per enabled element. ExecuteInternal finds the document
 * through the workbook's document id and the sheet through the active worksheet client. A
 * protected worksheet ends the action with a failed result before the model is touched. Once the
 * parts are added, the document manager is notified that the sheet's report definition gained a
 * group. The constructor only checks and stores its inputs, and all the work happens in
 * ExecuteInternal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Creates a report group in models and worksheets
    /// </summary>
    public class CreateReportGroupAction : ReversibleAction
    {
        private IWorkbookClient WorkbookClient { get; }
        private readonly DocumentManager documentManager;

        /// <summary>
        /// Data instance the new group is bound to; it is passed unchanged into AddGroup.
        /// </summary>
        private readonly DataInstance dataInstance;
        private IEnumerable<ReportElementIdentity> enabledElements;
        private IEnumerable<ReportElementIdentity> disabledElements;
        private EntityIdentity parentEntity;
        /// <summary>
        /// Result returned after a successful run. It starts as Success and nothing in this class
        /// changes it, so the protected-sheet path returns ActionResult.Failed directly.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.Success);
        /// <summary>
        /// Row templates matched to enabledElements by position, not by key; see the pairing in
        /// ExecuteInternal.
        /// </summary>
        private IEnumerable<ReportPart> reportParts;

        /// <summary>
        /// Creates an Action to add report group to document model and dataview
        /// </summary>
        /// <param name="workbookClient">worksbook </param>
        /// <param name="documentManager"> document manager contains all the report group created</param>
        /// <param name="dataInstance"> data instance </param>
        /// <param name="parentEntity"> entity matching specified value in report ex: GL, products, customer etc</param>
        /// <param name="enabledElements"> elements matching the enabled columns in jgrid</param>
        /// <param name="disabledElements"> elements matching the disabled columns in jgrid</param>
        /// <param name="reportParts"></param>
        public CreateReportGroupAction(IWorkbookClient workbookClient,
                                       DocumentManager documentManager,
                                       DataInstance dataInstance,
                                       EntityIdentity parentEntity,
                                       IEnumerable<ReportElementIdentity> enabledElements,
                                       IEnumerable<ReportElementIdentity> disabledElements,
                                       IEnumerable<ReportPart> reportParts)
        {
            // Every argument is required, and a null throws ArgumentNullException. Empty sequences
            // are accepted, in which case no parts are added here.
            WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.parentEntity = parentEntity ?? throw new ArgumentNullException(nameof(parentEntity));
            this.enabledElements = enabledElements ?? throw new ArgumentNullException(nameof(enabledElements));
            this.disabledElements = disabledElements ?? throw new ArgumentNullException(nameof(disabledElements));
            this.reportParts = reportParts ?? throw new ArgumentNullException(nameof(reportParts));
        }

        /// <summary>
        /// Main function to perform the addition of report group
        /// </summary>
        /// <returns></returns>
        protected override ActionResult ExecuteInternal()
        {
            Document document = documentManager.GetDocument(WorkbookClient.GetDocumentId());
            IWorksheetClient worksheetClient = WorkbookClient.GetActiveWorksheetClient();
            // Checked before any model change, so a protected sheet leaves the document untouched
            // and raises no change event.
            if (worksheetClient.IsProtected)
            {
                return ActionResult.Failed;
            }
            Sheet sheet = document.GetSheet(worksheetClient.GetSheetId());
            ReportDocumentDefinition reportDocumentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            ReportSheetDefinition reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            ReportGroup group = reportSheetDefinition.AddGroup(reportDocumentDefinition,
                                                               sheet, dataInstance,
                                                               parentEntity,
                                                               enabledElements,
                                                               disabledElements);

            // Zip pairs by position and stops at the shorter sequence. With three enabled elements
            // and two report parts, only the first two elements get a part and the third gets
            // none.
            IEnumerable<(ReportElementIdentity, ReportPart)> elementsAndRowTemplates = enabledElements.Zip(reportParts, (a, b) => ((a), (b)));
            foreach ((ReportElementIdentity, ReportPart) item in elementsAndRowTemplates)
            {
                // Each part is keyed by a set holding exactly one element.
                PrimaryElementSet identifier = new PrimaryElementSet(new ReportElementIdentity[] { item.Item1 });
                group.AddPart(identifier, item.Item2);
            }
            // Raised after all parts are added, so handlers see the complete group.
            documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.Added));
            return actionResult;
        }
    }
}
