/*
 * Shows report messages for a workbook in its own task pane and keeps the pane's message-type
 * filters in stored settings. DisplayMessages fills in the sheet name and index for messages that
 * carry only a sheet key. It then hands the sequence to Show on the main-thread dispatcher. Show
 * creates or reuses the workbook's pane, loads the messages, applies the stored filters and shows
 * or hides the pane. Filter toggles flow back through ViewModelSettingsChanged into the settings
 * that later Show calls read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public sealed partial class ReportMessageListClient : IReportMessageClient
    {
        private readonly Dispatcher mainThreadDispatcher;

        public ReportMessageListClient(Dispatcher mainThreadDispatcher,
            TaskPaneContainerClient<MessageListViewModel, ISpreadsheetApplicationClient> taskPaneContainerClient)
        {
            this.mainThreadDispatcher = mainThreadDispatcher ?? throw new ArgumentNullException(nameof(mainThreadDispatcher));
            this.taskPaneContainerClient = taskPaneContainerClient ?? throw new ArgumentNullException(nameof(taskPaneContainerClient));
        }

        public void DisplayMessages(IEnumerable<ReportMessage> reportMessages, Document document,
            IWorkbookClient workbookClient, ISpreadsheetApplicationClient applicationClient)
        {
            if (reportMessages == null)
                throw new ArgumentNullException(nameof(reportMessages));
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (applicationClient == null)
                throw new ArgumentNullException(nameof(applicationClient));
            if (workbookClient == null)
                throw new ArgumentNullException(nameof(workbookClient));

            var bookName = workbookClient.FullName;
            // Caches sheet lookups per key for this call, so ten messages on one sheet key cost a
            // single GetWorksheetClient call.
            var sheets = new Dictionary<Guid, (string name, int index)>();
            // Select is deferred, so these lookups run only when the sequence is enumerated, after
            // it has been passed to Show on the dispatcher thread.
            var messages = reportMessages.Select(m =>
            {
                // Only messages with no sheet name but a non-empty key are rebuilt; all others
                // pass through unchanged.
                if (string.IsNullOrEmpty(m.Sheet) && m.SheetKey != Guid.Empty)
                {
                    if (!sheets.TryGetValue(m.SheetKey, out var sheet))
                    {
                        var client = applicationClient.GetWorksheetClient(bookName, m.SheetKey);
                        // A missing worksheet gives a null name and index 0, and that result is
                        // cached too.
                        sheet = (client?.SheetName, client?.Index ?? 0);
                        sheets[m.SheetKey] = sheet;
                    }

                    return new ReportMessage(m.Message, m.MessageType, m.SheetKey, sheet.name, m.Row, m.Column)
                    {SheetIndex = sheet.index};
                }

                return m;
            });

            // Invoke blocks the caller until Show finishes on the main thread.
            mainThreadDispatcher.Invoke(() =>
            {
                Show(messages, workbookClient);
            });
        }
        
        public void Close(ElvaVio.Common.Identity workbookIdentity)
        {
            if (workbookIdentity == null)
                throw new ArgumentNullException(nameof(workbookIdentity));
            taskPaneContainerClient.RemoveTaskPane(workbookIdentity);
        }

        public void CleanUp()
        {
            taskPaneContainerClient.RemoveAll();
        }

        private void Show(IEnumerable<ReportMessage> reportMessages, IWorkbookClient workbookClient)
        {
            var identity = workbookClient.Identity;
            MessageListViewModel viewModel;
            // The settings handler is attached only when a pane is created, so reusing a pane does
            // not subscribe it again.
            if (!taskPaneContainerClient.Exists(identity))
            {
                viewModel = taskPaneContainerClient.AddTaskPane(identity);
                viewModel.SettingsChanged += ViewModelSettingsChanged;
            }
            else
            {
                viewModel = taskPaneContainerClient.GetViewModel(identity);
            }

            viewModel.LoadMessages(reportMessages);
            // Filters are reapplied from the stored settings on every call, so toggles made in one
            // pane reach every pane the next time it is shown.
            viewModel.ShowErrors = SettingsProxy.MessagesSettings.ShowErrors;
            viewModel.ShowWarnings = SettingsProxy.MessagesSettings.ShowWarnings;
            viewModel.ShowInformation = SettingsProxy.MessagesSettings.ShowInformation;
            // A pane with no message left visible under these filters is hidden.
            if (viewModel.HasVisibleMessage)
            {
                taskPaneContainerClient.Show(identity);
            }
            else
            {
                taskPaneContainerClient.Hide(identity);
            }
        }

        private void ViewModelSettingsChanged(object sender, MessageListSettingsChangedEventArgs e)
        {
            // Other message types leave the settings untouched.
            switch (e.ResultMessageType)
            {
                case ResultMessageType.Error:
                    SettingsProxy.MessagesSettings.ShowErrors = e.IsEnabled;
                    break;
                case ResultMessageType.Warning:
                    SettingsProxy.MessagesSettings.ShowWarnings = e.IsEnabled;
                    break;
                case ResultMessageType.Information:
                    SettingsProxy.MessagesSettings.ShowInformation = e.IsEnabled;
                    break;
            }
        }
    }
}
