using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrossfireDesigner;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using OfficeStandIn;
using OfficeStandIn.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// Steps of the design jobs that the shared harness lacks: the elements pane's view model (its
    /// WPF view does not load under Mono, so the pane's client builds the view model and it is
    /// stored where the built pane would store it), and ribbon presses whose dialogs are answered
    /// by the test.
    /// </summary>
    internal static class DesignSteps
    {
        public static ThisAddIn AddIn(this ExcelAddIn addIn) => (ThisAddIn)addIn.Host.AddIn;

        public static WorkbookClient Workbook(this ExcelAddIn addIn) => new WorkbookClient((Excel.Workbook)addIn.Application.ActiveWorkbook);

        /// <summary>The report definition of the active sheet.</summary>
        public static ReportSheetDefinition SheetDefinition(this ExcelAddIn addIn) => addIn.AddIn().ApplicationViewModel.ApplicationSession.DocumentManager
            .GetDocument(addIn.Workbook().GetDocumentId()).GetSheet(addIn.Workbook().GetActiveWorksheetClient().GetSheetId()).GetDefinition<ReportSheetDefinition>();

        /// <summary>
        /// The elements pane's view model of the active workbook, made by the program's
        /// ElementsTaskPaneContainerClient as its pane control would be, with its element tree loaded.
        /// </summary>
        public static TaskPaneViewModel ElementsPane(this ExcelAddIn addIn)
        {
            var client = (ElementsTaskPaneContainerClient)addIn.AddIn().ApplicationViewModel.ElementsTaskPaneContainerClient;
            var workbook = addIn.Workbook();
            var viewModel = client.GetViewModel(workbook.Identity);
            if (viewModel == null)
            {
                // The view model that the failed pane made is loading its tree over the session's
                // calendar, which takes one tree build at a time: this one is made after it.
                Pump(TimeSpan.FromSeconds(1));
                var session = addIn.AddIn().ApplicationViewModel.ApplicationSession;
                viewModel = (TaskPaneViewModel)typeof(ElementsTaskPaneContainerClient)
                    .GetMethod("GetTaskPaneViewmodel", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(client, new object[] { workbook, session.GetDataSession(workbook.Identity), new ReportContentHelper(session, addIn.AddIn().ApplicationViewModel.ApplicationClient) });
                ViewModels(addIn)[workbook.Identity] = viewModel;
            }

            var dataSession = addIn.AddIn().ApplicationViewModel.ApplicationSession.GetDataSession(workbook.Identity);
            DateTime end = DateTime.Now.AddSeconds(30);
            while ((viewModel.ReportElementsViewModel.ElementTree.Count == 0 || viewModel.IsUpdatingElements || dataSession.IsGettingElements) && DateTime.Now < end)
            {
                Pump(TimeSpan.FromMilliseconds(10));
            }

            return viewModel;
        }

        /// <summary>Logs on and adds the workbook a test makes its report in; the workbook's identity.</summary>
        public static ElvaVio.Common.Identity LogOnWithNewWorkbook(this ExcelAddIn addIn)
        {
            addIn.LogOn();
            ((ExcelWorkbooks)addIn.Application.Workbooks).Add();
            return addIn.Workbook().Identity;
        }

        /// <summary>Closes the workbook's elements pane, logs off and closes the workbooks a test added.</summary>
        public static void LogOffAndCloseWorkbooks(this ExcelAddIn addIn, ElvaVio.Common.Identity workbook)
        {
            addIn.CloseElementsPane(workbook);
            if (addIn.AddIn().ApplicationViewModel.ApplicationSession.IsLoggedIn)
            {
                addIn.Press("UserLoginButton");
            }

            while (addIn.Application.Workbooks.Count > 1)
            {
                addIn.Application.ActiveWorkbook.Close(false);
            }
        }

        /// <summary>Drops the view model that <see cref="ElementsPane"/> stored, as closing the pane does.</summary>
        public static void CloseElementsPane(this ExcelAddIn addIn, ElvaVio.Common.Identity workbook)
        {
            if (ViewModels(addIn).TryGetValue(workbook, out TaskPaneViewModel viewModel))
            {
                viewModel.CleanUp();
                ViewModels(addIn).Remove(workbook);
            }
        }

        /// <summary>Selects the cells or rows, the elements named in the pane and presses Apply, answering its dialogs.</summary>
        public static List<string> ApplyElements(this ExcelAddIn addIn, string address, string root, params string[] names)
        {
            return addIn.ApplyElements(address, root, f => Click(f, "Yes"), names);
        }

        public static List<string> ApplyElements(this ExcelAddIn addIn, string address, string root, Func<Form, bool> answer, params string[] names)
        {
            var pane = addIn.ElementsPane();
            addIn.Select(address);
            // A name that stands more than once (a date part and a calendar period) is the last one.
            pane.SelectElements(names.Select(n => pane.Elements(root).Last(i => i.Name == n)).ToArray());
            bool split = RibbonViewModel.AreReportGroupsEnabled && addIn.AddIn().ApplicationViewModel.RibbonViewModel.AreReportGroupsSupported();
            return addIn.Perform(split ? "ApplySplitButtonApplyButton" : "ApplyButton", answer);
        }

        /// <summary>
        /// Expands the selected row or column as the ribbon's view model does under the WPF wait
        /// cursor, where Expand from the ribbon stops under Mono after its checks.
        /// </summary>
        public static void ExpandSelection(this ExcelAddIn addIn, HierarchyType type) => ChangeHierarchyOfSelection(addIn, type);

        /// <summary>Collapses the selected row or column as the ribbon's view model does under the wait cursor.</summary>
        public static void CollapseSelection(this ExcelAddIn addIn) => ChangeHierarchyOfSelection(addIn, null);

        private static void ChangeHierarchyOfSelection(ExcelAddIn addIn, HierarchyType? type)
        {
            var session = addIn.AddIn().ApplicationViewModel.ApplicationSession;
            var workbookClient = addIn.Workbook();
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var document = session.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            var definition = document.GetDefinition<ReportDocumentDefinition>();
            var sheetDefinition = document.GetSheet(worksheetClient.GetSheetId()).GetDefinition<ReportSheetDefinition>();
            var dataSession = session.GetDataSession(workbookClient.Identity);
            var selected = addIn.AddIn().ApplicationViewModel.ApplicationClient.LocationProvider.GetSelectedLocations().ToList();
            var service = new ReportHierarchyService(session.DocumentManager, workbookClient.LocationManager);
            if (type == null)
            {
                service.Collapse(dataSession, addIn.AddIn().ApplicationViewModel.RefreshRunner, workbookClient, document, worksheetClient, sheetDefinition, selected);
                return;
            }

            var parents = sheetDefinition.GetParentEntities(workbookClient.LocationManager.GetLocation(selected.Single()));
            service.Expand(
                dataSession,
                addIn.AddIn().ApplicationViewModel.RefreshRunner,
                workbookClient,
                workbookClient.GetPartElementSelectionClient(dataSession, "Expand", definition.ReportDate, selected, parents),
                document,
                worksheetClient,
                sheetDefinition,
                selected,
                new HierarchyOptions(type.Value, type == HierarchyType.ExpandToLevel ? 1 : 0, definition.Options.ExpandRowsBelow));
        }

        /// <summary>The product's trace (errors and warnings) written while <paramref name="action"/> runs.</summary>
        public static string Logged(Action action)
        {
            var source = (TraceSource)typeof(ElvaVio.Common.Logger).GetField("source", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            using (var writer = new StringWriter())
            using (var listener = new TextWriterTraceListener(writer))
            {
                source.Listeners.Add(listener);
                try
                {
                    action();
                }
                finally
                {
                    source.Listeners.Remove(listener);
                }

                listener.Flush();
                return writer.ToString();
            }
        }

        /// <summary>Presses a refresh and lets it finish.</summary>
        public static List<string> Refresh(this ExcelAddIn addIn, string id)
        {
            var seen = addIn.Perform(id);
            addIn.WaitForRefresh(addIn.AddIn().ApplicationViewModel.RefreshRunner);
            return seen;
        }

        /// <summary>The pane's tree items below the root named <paramref name="root"/>, depth first.</summary>
        public static IEnumerable<TreeItem> Elements(this TaskPaneViewModel pane, string root)
        {
            return Descendants(pane.ReportElementsViewModel.ElementTree.Single(i => i.Name == root));
        }

        /// <summary>Selects the items in the pane's tree, as its view does.</summary>
        public static void SelectElements(this TaskPaneViewModel pane, params TreeItem[] items)
        {
            pane.ReportElementsViewModel.OnTreeSelectionChangedEvent(pane, new SelectedItemsChangedEventArgs(items.ToList()));
        }

        private static IDictionary<ElvaVio.Common.Identity, TaskPaneViewModel> ViewModels(ExcelAddIn addIn)
        {
            return (IDictionary<ElvaVio.Common.Identity, TaskPaneViewModel>)typeof(ElementsTaskPaneContainerClient)
                .GetProperty("ViewModels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(addIn.AddIn().ApplicationViewModel.ElementsTaskPaneContainerClient);
        }

        private static void Pump(TimeSpan time)
        {
            DateTime end = DateTime.Now + time;
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            while (DateTime.Now < end);
        }

        /// <summary>
        /// Calls a ribbon or context-menu control's action by id, as Office does, while
        /// <paramref name="answer"/> answers the dialogs it opens (true when it did); other dialogs are
        /// closed.
        /// </summary>
        public static List<string> Perform(this ExcelAddIn addIn, string id, Func<Form, bool> answer = null)
        {
            return Answering(() => addIn.Ribbon.PerformAction(new RibbonControl(id, null, addIn.Application.ActiveWindow)), answer);
        }

        /// <summary>Runs <paramref name="action"/> (a pane's command, say) while the dialogs it opens are answered as in <see cref="Perform"/>.</summary>
        public static List<string> Answering(Action action, Func<Form, bool> answer = null)
        {
            var seen = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    {
                        seen.Add(Text(form));
                        if (answer == null || !answer(form))
                        {
                            form.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }

            return seen;
        }

        /// <summary>Clicks the form's button named or labelled <paramref name="button"/>.</summary>
        public static bool Click(Form form, string button)
        {
            var target = All(form).OfType<Button>().FirstOrDefault(b => b.Name == button || b.Text.Replace("&", string.Empty) == button);
            target?.PerformClick();
            return target != null;
        }

        /// <summary>The dialog's type and texts (Mono's message box draws its text itself).</summary>
        public static string Text(Form form)
        {
            var message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);
            return form.GetType().Name + ": " + message + string.Join(" ", All(form).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        public static IEnumerable<Control> All(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                {
                    yield return grandChild;
                }
            }
        }

        private static IEnumerable<TreeItem> Descendants(TreeItem item)
        {
            foreach (TreeItem child in item.Children)
            {
                yield return child;
                foreach (TreeItem grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
