/*
 * Shows an element picker for a report group and collects the elements the user ticks or unticks.
 * A ReportGroupCriteriaService supplies the tree and raises property-change events for its tree
 * items. A local handler subscribed to those events updates the group's first tier or records
 * additions and removals. The handler must be attached before the modal window opens, because
 * changes are captured only while the dialog runs. The result carries the dialog outcome together
 * with the two recorded lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ReportGroupElementSelectionClient : IReportGroupElementSelectionClient
    {
        private readonly string viewTitle;
        private readonly IWindowInfoProvider parentWindowInfoProvider;
        private readonly IDialogClient dialogClient;

        public ReportGroupElementSelectionClient(string viewTitle, IWindowInfoProvider parentWindowInfoProvider, IDialogClient dialogClient)
        {
            this.viewTitle = viewTitle ?? throw new ArgumentNullException(nameof(viewTitle));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        public ElementSelectionResult GetElementSelection(DataSession dataSession,
            ReportGroup reportGroup, string groupName)
        {
            if (reportGroup == null)
            {
                throw new ArgumentNullException(nameof(reportGroup));
            }

            var service = new ReportGroupCriteriaService(dataSession, reportGroup, groupName);
            var treeResult = service.GetElementsTree(false);

            // If every element is excluded, the validator shows the message saying this breaks the
            // group.
            var atLeastOneChosenValidator = new AtLeastOneTreeItemChosenValidator(treeResult, this.dialogClient, Windows.Strings.ExcludingAllElementsBreaksGroupMessage, false, false);

            var viewModel = new ElementSelectionViewModel(this.viewTitle, groupName, treeResult, true, new[] { atLeastOneChosenValidator });

            var addedElements = new List<ReportElementIdentity>();
            var removedElements = new List<ReportElementIdentity>();
            // Only the first tier is tracked. Every checkbox change is applied against this one
            // tier.
            var tier = reportGroup.ReportGroupTiers.FirstOrDefault();

            // Only IsChecked changes matter. An element the tier does not yet contain is added to
            // it immediately with its current checked state and is not recorded in either list.
            // For an element the tier already holds, the handler moves it between the added and
            // removed lists.
            void updateGroup(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName.Equals("IsChecked"))
                {
                    var treeItem = sender as TreeItem;
                    var element = treeItem.Value as ReportElementIdentity;
                    if (!tier.ContainsElement(element))
                    {
                        tier.AddElement(element, treeItem.IsChecked);
                    }
                    else
                    {
                        // Toggling an existing element off and then on again gives removed [e],
                        // added [] and then removed [], added [e]. Each toggle leaves the element
                        // in exactly one of the two lists.
                        if(treeItem.IsChecked)
                        {
                            removedElements.Remove(element);
                            addedElements.Add(element);
                        }
                        else
                        {
                            removedElements.Add(element);
                            addedElements.Remove(element);
                        }
                    }                       
                }
            }
            // The handler updates the tier and the lists while the dialog is still open, before
            // ShowDialog returns.
            service.TreeItemPropertyChanged += updateGroup;

            var window = new ElementSelectionWindow(viewModel);
            bool success =
               window.ShowDialog(this.parentWindowInfoProvider.WindowHandle).Value;

            // Both lists are returned even when the dialog was cancelled, so the success flag must
            // be checked before they are applied.
            return new ElementSelectionResult(success, addedElements, removedElements);
        }
    }
}
