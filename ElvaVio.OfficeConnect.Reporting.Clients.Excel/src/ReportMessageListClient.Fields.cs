using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public sealed partial class ReportMessageListClient
    {
        /// <summary>
        /// Keeps at most one message list pane and view model per container.
        /// </summary>
        private readonly TaskPaneContainerClient<MessageListViewModel, ISpreadsheetApplicationClient> taskPaneContainerClient;
    }
}
