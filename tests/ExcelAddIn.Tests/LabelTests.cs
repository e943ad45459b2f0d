using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// The Design group's labels, label suppression and selection properties on a small report
    /// made with the Mock adapter. The labels and selection properties windows are WPF: the ribbon's
    /// content helper runs with the program's view models driven as those windows would drive them.
    /// Label suppression has a view model and no window: the one the ribbon makes is driven.
    /// </summary>
    [Collection("Excel")]
    public class LabelTests : WorkbookTests
    {
        public LabelTests(ExcelAddIn addIn) : base(addIn)
        {
        }

        [Fact]
        public void ALabelAppliedToACellIsRefreshedIntoItAsTheBookName()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Select("A1");

            Assert.True(addIn.IsEnabled("LabelDefinitionBriterelToolbarButton"));
            ContentHelper(labels: viewModel =>
            {
                viewModel.SelectedLabelTypeValues = viewModel.LabelTypeValues.Where(l => (l.LabelDefinition as SystemLabelDefinition)?.Label == SystemLabel.BookName).ToList();
                viewModel.AddLabelTokenCommand.Execute(null);
                viewModel.ApplyCommand.Execute(null);
            }).ShowLabelDefinitions();
            addIn.Refresh("RefreshDataBriterelToolbarButton");

            Assert.Equal(addIn.Application.ActiveWorkbook.Name, Sheet.Range["A1"].Value);
        }

        [Fact]
        public void SelectionPropertiesShowingARowWhenAllZeroKeepItVisibleWhenZerosAreHidden()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            addIn.Select("3:3");

            Assert.True(addIn.IsEnabled("RowColumnCellPropertiesBriterelButton"));
            ContentHelper(selectionProperties: viewModel =>
            {
                viewModel.ShowRowOrColumnWhenAllZero = true;
                viewModel.ShowRowOrColumnWhenAllBlank = true;
            }).ShowSelectionProperties();
            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), true);

            Assert.False((bool)Sheet.Range["A3"].EntireRow.Hidden);
            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), false);
        }

        [Fact]
        public void LabelSuppressionHidesAHeadingRowWhenTheRowsItNamesAreHidden()
        {
            addIn.ApplyElements("3:4", "Accounts", "Bank Account", "CD");
            addIn.ApplyElements("C:C", "Time", "January 2010");
            addIn.Refresh("RefreshDataBriterelToolbarButton");
            addIn.Select("2:2");

            Assert.Empty(addIn.Perform("LabelSuppressionBriterelToolbarButton"));
            var client = AddIn.ApplicationViewModel.ApplicationClient.GetSuppressionLocationClient(workbook);
            var viewModel = (LabelSuppressionViewModel)client.GetType().GetField("viewModel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);
            try
            {
                // The rows are typed into the blank row and committed, as a window's grid would.
                viewModel.CurrentRow = viewModel.LabelSuppressions.Last();
                viewModel.CurrentRowIndex = viewModel.LabelSuppressions.Count() - 1;
                viewModel.CurrentRow.Value = "3:4";
                viewModel.CurrentRow.Validate();
                viewModel.CommitChanges();
            }
            finally
            {
                Close(viewModel);
            }

            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), true);

            Assert.True((bool)Sheet.Range["A2"].EntireRow.Hidden);
            addIn.Ribbon.PerformPressAction(Control("SuppressionModeBriterelButton"), false);
        }

        /// <summary>
        /// Ends the label suppression view model as closing its workbook does. Under Mono its
        /// selection handler (the WPF keyboard) cannot run, so it is taken off the sheet first.
        /// </summary>
        private void Close(LabelSuppressionViewModel viewModel)
        {
            var worksheetClient = (IWorksheetClient)typeof(LabelSuppressionViewModel).GetField("worksheetClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewModel);
            worksheetClient.SelectionChanged -= (EventHandler<SelectionChangedEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<SelectionChangedEventArgs>), viewModel, typeof(LabelSuppressionViewModel).GetMethod("SelectionChanged", BindingFlags.Instance | BindingFlags.NonPublic));
            AddIn.ApplicationViewModel.ApplicationClient.CleanUp(workbook);
        }

        /// <summary>
        /// The ribbon's report content helper over the program's application client, whose WPF
        /// dialogs are answered by <paramref name="labels"/> or <paramref name="selectionProperties"/>
        /// working on the view model the dialog is made with.
        /// </summary>
        private ReportContentHelper ContentHelper(Action<LabelDefinitionsViewModel> labels = null, Action<SelectionPropertiesViewModel> selectionProperties = null)
        {
            var session = AddIn.ApplicationViewModel.ApplicationSession;
            var client = (ISpreadsheetApplicationClient)new WindowAnswering(AddIn.ApplicationViewModel.ApplicationClient, new Dialogs(labels, selectionProperties)).GetTransparentProxy();
            return new ReportContentHelper(session, client);
        }

        private OfficeStandIn.RibbonControl Control(string id) => new OfficeStandIn.RibbonControl(id, null, addIn.Application.ActiveWindow);

        /// <summary>The application client with its WPF dialog clients replaced by <see cref="Dialogs"/>.</summary>
        private sealed class WindowAnswering : RealProxy
        {
            private readonly ISpreadsheetApplicationClient client;
            private readonly Dialogs dialogs;

            public WindowAnswering(ISpreadsheetApplicationClient client, Dialogs dialogs)
                : base(typeof(ISpreadsheetApplicationClient))
            {
                this.client = client;
                this.dialogs = dialogs;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result;
                switch (call.MethodName)
                {
                    case nameof(ISpreadsheetApplicationClient.GetLabelDefinitionsClient):
                    case nameof(ISpreadsheetApplicationClient.GetSelectionPropertiesClient):
                        result = dialogs;
                        break;
                    default:
                        try
                        {
                            result = call.MethodBase.Invoke(client, call.Args);
                        }
                        catch (TargetInvocationException e)
                        {
                            return new ReturnMessage(e.InnerException, call);
                        }

                        break;
                }

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The dialogs as their windows use them: made with the view model the program's client
        /// makes, confirmed with OK.
        /// </summary>
        private sealed class Dialogs : ILabelDefinitionsClient, ISelectionPropertiesClient
        {
            private readonly Action<LabelDefinitionsViewModel> labels;
            private readonly Action<SelectionPropertiesViewModel> selectionProperties;

            public Dialogs(Action<LabelDefinitionsViewModel> labels, Action<SelectionPropertiesViewModel> selectionProperties)
            {
                this.labels = labels;
                this.selectionProperties = selectionProperties;
            }

            public void ShowDialog(Document document, ApplicationSession applicationSession, DataSession dataSession, CriteriaProvider criteriaProvider, string labelExpression, ISpreadsheetApplicationClient applicationClient)
            {
                labels(new LabelDefinitionsViewModel(document, applicationSession, dataSession, criteriaProvider, applicationClient.DialogClient, applicationClient, applicationClient.LocationProvider));
            }

            public SelectionPropertiesDialogResponse ShowDialog(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType)
            {
                var viewModel = new SelectionPropertiesViewModel(suppressRounding, suppressNull, suppressZero, locationType);
                selectionProperties(viewModel);
                return viewModel.HasChanges ? new SelectionPropertiesDialogResponse(viewModel.SuppressRounding, viewModel.SuppressNull, viewModel.SuppressZero) : null;
            }
        }
    }
}
