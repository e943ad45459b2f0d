/*
 * Pastes an element after first removing report groups. When the document definition has groups, a
 * RemoveReportGroupsAction runs for the given group infos, and only if it succeeds is the
 * factory's action created and executed. Status becomes Executed only when both steps succeed;
 * otherwise the result of the failing step is returned.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;


namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class PasteElementWithGroupAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly InsertRemoveReportPartContentActionFactory actionFactory;
        private readonly IEnumerable<ReportGroupInfo> groupInfos;
        private readonly ReportDocumentDefinition documentDefinition;

        public PasteElementWithGroupAction(InsertRemoveReportPartContentActionFactory actionFactory, IEnumerable<ReportGroupInfo> groupInfos,
            DocumentManager documentManager, Document document)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.actionFactory = actionFactory ?? throw new ArgumentNullException(nameof(actionFactory));
            this.groupInfos = groupInfos ?? throw new ArgumentNullException(nameof(groupInfos));
            // Construction fails right away for a document without a ReportDocumentDefinition.
            this.documentDefinition = document.GetDefinition<ReportDocumentDefinition>() ?? throw new InvalidOperationException("document must be a reporting document.");
        }

        protected override ActionResult ExecuteInternal()
        {
            ActionResult result = ActionResult.Success;
            // With no groups, removal is skipped and result stays Success, so the paste always
            // runs.
            if (documentDefinition.HasGroups)
            {
                RemoveReportGroupsAction removeGroupAction = new RemoveReportGroupsAction(documentManager, document, groupInfos);
                result = removeGroupAction.Execute();
            }

            if (result == ActionResult.Success)
            {
                // The inner action is created at execution time, not at construction.
                var action = actionFactory.CreateAction();
                result = action.Execute();
                if (result == ActionResult.Success)
                {
                    Status = ReversibleActionStatus.Executed;
                }
            }

            return result;
        }
    }
}
