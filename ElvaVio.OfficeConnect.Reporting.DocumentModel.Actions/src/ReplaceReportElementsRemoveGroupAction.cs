/*
 * Builds a reversible step that can remove one report group from the document and then replaces a
 * sheet's existing report elements with new ones. The constructor checks and stores every input,
 * leaving the group to remove optional. ExecuteInternal assembles a list of one or two
 * sub-actions, wraps them in a CompositeAction and runs it. The removal, when present, is placed
 * in the list before the replacement.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ReplaceReportElementsRemoveGroupAction : ReversibleAction
    {
        /// <summary>
        /// This field stays null until ExecuteInternal runs, which assigns it the composite built
        /// there.
        /// </summary>
        private CompositeAction internalAction;

        private readonly string workbookName;

        private readonly DocumentManager documentManager;

        private readonly DataInstance dataInstance;

        private readonly Document document;

        private readonly Sheet sheet;

        private readonly IEnumerable<ReportPart> reportParts;

        private readonly IEnumerable<ReportElementIdentity> existingEntities;

        private readonly IEnumerable<ReportElementIdentity> newEntities;

        private readonly ReportGroupInfo reportGroupToRemove;

        public ReplaceReportElementsRemoveGroupAction(string workbookName,
            DataInstance dataInstance,
            DocumentManager documentManager,
            Document document,
            Sheet sheet,
            IEnumerable<ReportPart> reportParts,
            IEnumerable<ReportElementIdentity> existingEntities,
            IEnumerable<ReportElementIdentity> newEntities,
            ReportGroupInfo reportGroupToRemove)
        {
            // A name made only of spaces is rejected here, as well as null or empty.
            if(string.IsNullOrWhiteSpace(workbookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(workbookName));
            }

            this.workbookName = workbookName;
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            // The three collections are each checked with IsNullOrEmpty, and each failure raises
            // ArgumentException naming the failing parameter.
            if(reportParts.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(reportParts));
            }

            this.reportParts = reportParts;

            if(existingEntities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(existingEntities));
            }

            this.existingEntities = existingEntities;

            if(newEntities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(newEntities));
            }

            this.newEntities = newEntities;
            // This value is not checked, so null is allowed and means that no group is removed.
            this.reportGroupToRemove = reportGroupToRemove;
        }

        protected override ActionResult ExecuteInternal()
        {
            var actions = new List<ReversibleAction>();

            // With a group set, the list becomes [remove group, replace elements]; with null it is
            // just [replace elements].
            if(this.reportGroupToRemove != null)
            {
                actions.Add(
                    new RemoveReportGroupsAction(
                        this.documentManager,
                        this.document,
                        new[] { this.reportGroupToRemove }));
            }

            // The replacement is added on every execution, so the composite never has zero
            // actions.
            actions.Add(
                new ReplaceReportElementsAction(
                    this.workbookName,
                    this.documentManager,
                    this.document,
                    this.sheet,
                    this.reportParts,
                    this.dataInstance,
                    this.existingEntities,
                    this.newEntities));

            // The composite's Execute result is passed back unchanged as this action's result.
            this.internalAction = new CompositeAction(actions);
            return this.internalAction.Execute();
        }
    }
}
