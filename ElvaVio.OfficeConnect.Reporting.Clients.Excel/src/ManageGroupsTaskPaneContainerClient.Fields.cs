using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public partial class ManageGroupsTaskPaneContainerClient
    {
        /// <summary>
        /// Readonly: assigned only during construction.
        /// </summary>
        private readonly ApplicationSession applicationSession;
        /// <summary>
        /// Readonly: assigned only during construction.
        /// </summary>
        private readonly IReportHighlightViewModel reportHighlightViewModel;
    }
}
