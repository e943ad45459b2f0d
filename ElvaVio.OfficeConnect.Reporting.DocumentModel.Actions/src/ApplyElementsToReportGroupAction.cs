using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Apply report elements to all report parts that are part of another report group.
    /// </summary>
    public class ApplyElementsToReportGroupAction : ReversibleAction, IApplyResult
    {
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ReportGroup reportGroup;
        private readonly IEnumerable<ReportElementIdentity> entityIdentities;
        private readonly DataInstance dataInstance;
        private readonly ReplacePromptResponse replaceResponse;

        private readonly IWorksheetClient worksheetClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyElementsToReportGroupAction"/> class.
        /// </summary>
        /// <param name="workbookClient">The instance client to get instance information.</param>
        /// <param name="documentManager">The document manager that manages document instances.</param>
        /// <param name="client">The worksheet client to use for Worksheet operations.</param>
        /// <param name="reportGroup">The section that this action applies elements to.</param>
        /// <param name="entityIdentities">The enutity identities to apply.</param>
        /// <param name="dataInstance">The data instance to filter the identities by.</param>
        /// <param name="replaceResponse">Indicates how to relace elements in the report group.</param>
        public ApplyElementsToReportGroupAction(
            IWorkbookClient workbookClient,
            DocumentManager documentManager,
            IWorksheetClient client,
            ReportGroup reportGroup,
            IEnumerable<ReportElementIdentity> entityIdentities,
            DataInstance dataInstance,
            ReplacePromptResponse replaceResponse)
        {
            // The worksheet client is not checked here, but ExecuteInternal calls it, so a null
            // client fails only on execute.
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));

            // An empty identity list is rejected because applying nothing to every part would only
            // raise a sheet change.
            if (entityIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(entityIdentities));
            }

            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.entityIdentities = entityIdentities;
            this.replaceResponse = replaceResponse;
            this.worksheetClient = client;
        }

        /// <inheritdoc />
        public IEnumerable<ApplyResultInfo> Result => Enumerable.Empty<ApplyResultInfo>();

        /// <inheritdoc />
        protected override ActionResult ExecuteInternal()
        {
            // The document is looked up at execute time, not held from construction, so it
            // reflects the workbook current when the action runs.
            if (!this.documentManager.TryGet(this.workbookClient.GetDocumentId(), out var document))
            {
                throw new InvalidOperationException("A document must exist for the report group having elements applied.");
            }

            var sheet = document.GetSheet(this.worksheetClient.GetSheetId());
            if (sheet == null)
            {
                throw new InvalidOperationException("A sheet must exist for the report group having elements applied.");
            }

            // Parts are updated before the sheet change is raised so listeners see the new
            // elements.
            this.UpdateGroupElements();

            this.documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));

            return ActionResult.Success;
        }

        /// <inheritdoc />
        protected override ActionResult RevertInternal()
        {
            // This action cannot be reverted; a composite that holds it fails on revert once it
            // has run.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates a criteria out of the current entity identities.
        /// </summary>
        /// <returns>A criteria with an element set of the entity identities.</returns>
        private ReportCriteria CreateCriteria()
        {
            // The seed criteria only tells RemoveTypesInCommonWith which element types are being
            // applied.
            ReportCriteria seedCriteria = new ReportCriteria();
            ReportElementSet elementSet = seedCriteria.AddElementSet(this.dataInstance);
            foreach (ReportElementIdentity identity in this.entityIdentities)
            {
                elementSet.AddElementIdentity(identity);
            }
            return seedCriteria;
        }

        /// <summary>
        /// Update the grid parts with the current element set.
        /// </summary>
        private void UpdateGroupElements()
        {
            // Only ReportPart members of the group are changed; other members of Parts are
            // skipped.
            foreach (ReportPart part in this.reportGroup.Parts.OfType<ReportPart>())
            {
                ReportCriteria criteria = part.Criteria;
                ReportElementSet elementSet;
                // A part without criteria throws partway through, so parts handled earlier in the
                // loop keep their changes.
                if (criteria != null)
                {
                    elementSet = criteria.GetElementSet(this.dataInstance);
                    if (elementSet == null)
                    {
                        elementSet = criteria.AddElementSet(this.dataInstance);
                    }
                    else if (this.replaceResponse == ReplacePromptResponse.ReplaceSelection)
                    {
                        ReportCriteria seedCriteria = this.CreateCriteria();
                        criteria.RemoveTypesInCommonWith(seedCriteria);
                    }
                }
                else
                {
                    throw new InvalidOperationException("A report part must have a criteria");
                }

                // Identities are always added, so a response other than ReplaceSelection appends
                // to existing elements.
                foreach (ReportElementIdentity identity in this.entityIdentities)
                {
                    elementSet.AddElementIdentity(identity);
                }
            }
        }
    }
}
