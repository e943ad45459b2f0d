/*
 * Shows a dialog that lets the user pick and order elements for one part of a report. The
 * constructor checks its arguments and builds a ReportCriteriaTreeItemHelper for the single target
 * location, with previously selected entities placed first. ShowElementSelection asks that helper
 * for a tree built from the given criteria and attaches a validator to the selectable element
 * nodes. It then shows the window modally and turns the view model's chosen items, in index order,
 * into an ElementSelectionResult with no removed elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    internal class PartElementSelectionClient : IElementSelectionClient
    {
        private readonly string viewTitle;
        private readonly IWindowInfoProvider parentWindowInfoProvider;
        private readonly IDialogClient dialogClient;
        private readonly ReportCriteriaTreeItemHelper treeItemHelper;
        private readonly IEnumerable<ILocationInfo> locationsInfo;

        /// <summary>
        /// Every argument except reportDate is checked. The title must be non-empty, and the
        /// session, parent window provider, dialog client and selected-entity list must be
        /// non-null. The locations sequence must be non-null and non-empty.
        /// </summary>
        public PartElementSelectionClient(DataSession session, string viewTitle, IWindowInfoProvider parentWindowInfoProvider, IDialogClient dialogClient, DateTime reportDate, IEnumerable<ILocationInfo> locationsInfo, IEnumerable<EntityIdentity> orderedSelectedEntities)
        {
            if (String.IsNullOrEmpty(viewTitle))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(viewTitle));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (orderedSelectedEntities == null)
            {
                throw new ArgumentNullException(nameof(orderedSelectedEntities));
            }

            this.viewTitle = viewTitle;
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));

            if (locationsInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locationsInfo));
            }

            this.locationsInfo = locationsInfo;

            // Single() throws InvalidOperationException if more than one location is supplied, so
            // in practice exactly one location is accepted. That location's target identity
            // decides whether the tree root is labelled as a row or a column.
            this.treeItemHelper = new ReportCriteriaTreeItemHelper(session, new ReportElementResultProvider(session), reportDate,
                this.locationsInfo.Single().GetTargetLocationInfoIdentity(), orderedSelectedEntities);
        }

        public ElementSelectionResult ShowElementSelection(ReportCriteria reportCriteria)
        {
            if (reportCriteria == null)
            {
                throw new ArgumentNullException(nameof(reportCriteria));
            }

            var treeResult = this.treeItemHelper.GetTreeItems(reportCriteria);
            // The validator works only on the element nodes, not on the row/column or elements
            // header nodes. When validation fails, it reports the expand-selection error message
            // through the dialog client.
            var atLeastOneChosenOrSelectableValidator = new AtLeastOneTreeItemChosenValidator(treeResult.SelectableItems,
                this.dialogClient, Windows.Strings.ExpandElementSelectionErrorMessage, true, true);
            var viewModel = new PartElementSelectionViewModel(this.viewTitle, Strings.PartElementSelectionInstructionText, treeResult.Items, treeResult.SelectedItems, atLeastOneChosenOrSelectableValidator);
            var partElementSelectionWindow = new PartElementSelectionWindow { DataContext = viewModel };

            bool success;
            // The cursor override is scoped by the using block and disposed as soon as the modal
            // window closes, whether or not the user confirmed.
            using (new WpfOverrideCursor(Dispatcher.CurrentDispatcher, null))
            {
                success = partElementSelectionWindow.ShowDialog(this.parentWindowInfoProvider.WindowHandle).Value;
            }

            // The chosen items are read even when the dialog was cancelled. Callers must therefore
            // check the success flag before trusting the selection. Each item's Value is cast with
            // as, so a value that is not a ReportElementIdentity becomes null in the result.
            var selectedItems = viewModel.SelectedItemsInIndexOrder;
            return new ElementSelectionResult(success, selectedItems.Select(i => i.Value as ReportElementIdentity), Enumerable.Empty<ReportElementIdentity>());
        }
    }
}
