using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using Excel = Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    /// <summary>
    /// Updates the Excel application: the product update closes Excel, which asks to save each
    /// open workbook itself.
    /// </summary>
    internal sealed class ExcelApplicationUpdater : ApplicationUpdater
    {
        private readonly Excel.Application application;

        public ExcelApplicationUpdater(Excel.Application application, IDialogClient dialogClient)
            : base(dialogClient)
        {
            this.application = application;
        }

        public override void CloseApplication()
        {
            this.application?.Quit();
        }
    }
}
