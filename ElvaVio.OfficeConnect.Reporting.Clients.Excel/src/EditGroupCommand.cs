using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Edits the one selected group of the manage groups pane: the user picks the group's elements
    /// in the element selection dialog, the added ones are enabled and the removed ones disabled,
    /// and the group is updated on its sheet, all without highlight formatting.
    /// </summary>
    public class EditGroupCommand : BaseCommand
    {
        private readonly EnableDisableGroupElementsInput enableDisableGroupElementsInput;
        private readonly IReportGroupElementSelectionClient reportGroupElementSelectionClient;
        private readonly IManageReportGroupsService manageReportGroupService;
        private readonly IUpdateReportGroupsService updateReportGroupsService;
        private readonly IReportElementResultProvider reportElementResultProvider;
        private readonly IReportHighlightViewModel reportHighlightViewModel;

        public EditGroupCommand(
            EnableDisableGroupElementsInput enableDisableGroupElementsInput,
            IReportGroupElementSelectionClient reportGroupElementSelectionClient,
            IManageReportGroupsService manageReportGroupService,
            IUpdateReportGroupsService updateReportGroupsService,
            IReportElementResultProvider reportElementResultProvider,
            IDialogClient dialogClient,
            IReportHighlightViewModel reportHighlightViewModel)
        {
            this.enableDisableGroupElementsInput = enableDisableGroupElementsInput ?? throw new ArgumentNullException(nameof(enableDisableGroupElementsInput));
            this.reportGroupElementSelectionClient = reportGroupElementSelectionClient ?? throw new ArgumentNullException(nameof(reportGroupElementSelectionClient));
            this.manageReportGroupService = manageReportGroupService ?? throw new ArgumentNullException(nameof(manageReportGroupService));
            this.updateReportGroupsService = updateReportGroupsService ?? throw new ArgumentNullException(nameof(updateReportGroupsService));
            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
            // The dialog client is not stored, but null is still rejected.
            _ = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.reportHighlightViewModel = reportHighlightViewModel ?? throw new ArgumentNullException(nameof(reportHighlightViewModel));
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // Enabled only for exactly one item when the workbook allows group editing.
            return GetSingleItem(parameter) != null
                && this.manageReportGroupService.CanEditGroups(this.enableDisableGroupElementsInput.WorkbookClient);
        }

        protected override void ExecuteInternal(object parameter)
        {
            var item = GetSingleItem(parameter);
            // Checked again because Execute can run without CanExecute, or after the state
            // changed.
            if (item == null || !this.manageReportGroupService.CanEditGroups(this.enableDisableGroupElementsInput.WorkbookClient))
            {
                return;
            }

            var reportGroupInfo = item.ReportGroupInfo;
            // The name comes from the node of the first primary entity, then from the item's own
            // name, then from a fixed unknown-element text.
            var primaryIdentity = reportGroupInfo.Group.PrimaryEntityIdentities.FirstOrDefault();
            var groupName = (primaryIdentity == null ? null : this.reportElementResultProvider.GetNode(primaryIdentity)?.Value.Name)
                            ?? item.PrimaryEntityName ?? CommonStrings.UnknownElementName;

            var selection = this.reportGroupElementSelectionClient.GetElementSelection(
                this.enableDisableGroupElementsInput.DataSession, reportGroupInfo.Group, groupName);
            // A cancelled dialog or one with no change leaves the workbook untouched.
            if (!selection.Accepted || (!selection.AddedElements.Any() && !selection.RemovedElements.Any()))
            {
                return;
            }

            var workbookClient = this.enableDisableGroupElementsInput.WorkbookClient;
            // Both steps run inside, so neither the element change nor the sheet update is
            // highlight formatted.
            this.reportHighlightViewModel.ExecuteWithoutFormatting(workbookClient, () =>
            {
                this.manageReportGroupService.EnableDisableGroupElements(
                    this.enableDisableGroupElementsInput, reportGroupInfo, selection.AddedElements, selection.RemovedElements);
                // Runs after enabling and disabling so the sheet shows the new state of the group.
                this.updateReportGroupsService.UpdateGroup(workbookClient, reportGroupInfo);
            });

            // Invalidated after the workbook change so the pane item reads its state again.
            item.Invalidate();
        }

        private static ManageGroupsViewModelItem GetSingleItem(object parameter)
        {
            switch (parameter)
            {
                case ManageGroupsViewModelItem item:
                    return item;
                case IEnumerable<ManageGroupsViewModelItem> items:
                    // Two items are enough to tell whether there is exactly one. For example,
                    // three items give a list of 2 and so null; none give null too.
                    var list = items.Take(2).ToList();
                    return list.Count == 1 ? list[0] : null;
                default:
                    return null;
            }
        }
    }
}
