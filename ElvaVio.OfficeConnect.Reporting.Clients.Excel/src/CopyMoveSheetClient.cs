using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Provides methods for interacting with the Copy/Move Sheet dialog.
    /// </summary>
    public class CopyMoveSheetClient : ICopyMoveSheetClient
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IWindowInfoProvider parentWindowInfoProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveSheetClient"/> class.
        /// </summary>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        /// <param name="parentWindowInfoProvider">Provides information about the parent window of this dialog.</param>
        public CopyMoveSheetClient(ISpreadsheetApplicationClient applicationClient, IWindowInfoProvider parentWindowInfoProvider)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="applicationDataStorage">
        /// The application data storage, used to store and retrieve recently-used destinations for the dialog.
        /// </param>
        /// <returns>
        /// A <see cref="CopyMoveSheetDialogResult"/> if successful, otherwise <see langword="null"/>.
        /// </returns>
        public CopyMoveSheetDialogResult ShowDialog(IApplicationDataStorage applicationDataStorage)
        {
            var workbookClient = this.applicationClient.GetActiveWorkbookClient();
            // With no active workbook, the method returns null before the storage argument is even
            // checked.
            if (workbookClient == null)
            {
                return null;
            }

            if (applicationDataStorage == null)
            {
                throw new ArgumentNullException(nameof(applicationDataStorage));
            }

            // Every selected sheet must be a reporting sheet. A sheet with no client counts as not
            // reporting and blocks the dialog.
            if (!workbookClient.IsReportingWorkbook || !workbookClient.SelectedSheetNames.All(s => workbookClient.GetWorksheetClient(s)?.IsReportingSheet ?? false))
            {
                this.applicationClient.DialogClient.ShowMessage(Strings.CannotOpenCopyMoveMessage);
                return null;
            }

            var viewModel = new CopyMoveSheetViewModel(this.applicationClient, applicationDataStorage);

            var window = new CopyMoveSheetWindow
            {
                DataContext = viewModel
            };

            // Only an explicit true counts as confirmation. False or null from closing the window
            // returns null.
            var result = window.ShowDialog(this.parentWindowInfoProvider.WindowHandle, true);
            if (result != true)
            {
                return null;
            }

            // An empty book selection asks for a brand new workbook as the destination.
            if (string.IsNullOrEmpty(viewModel.SelectedBook))
            {
                // Indicates a new book should be created with no sheets.
                return new CopyMoveSheetDialogResult(GetSourceSheets(workbookClient), viewModel.CreateCopy);
            }

            if (!string.IsNullOrEmpty(viewModel.BeforeSheet))
            {
                // Move/copy sheet to before another sheet in a book
                return new CopyMoveSheetDialogResult(
                    GetSourceSheets(workbookClient),
                    new SheetLocationInfo(new SheetInfo(0, viewModel.BeforeSheet), viewModel.SelectedBook),
                    viewModel.CreateCopy);
            }

            // Move/copy sheet to a book
            return new CopyMoveSheetDialogResult(GetSourceSheets(workbookClient), new BookLocationInfo(viewModel.SelectedBook), viewModel.CreateCopy);
        }

        /// <summary>
        /// This is evaluated lazily. Each enumeration queries the workbook's current selection
        /// again, and a sheet with no client throws.
        /// </summary>
        private static IEnumerable<SheetLocationInfo> GetSourceSheets(IWorkbookClient workbookClient)
        {
            return workbookClient.SelectedSheetNames.Select(s =>
            {
                var wsClient = workbookClient.GetWorksheetClient(s);
                return new SheetLocationInfo(new SheetInfo(wsClient.GetSheetId(), wsClient.Index, s), workbookClient.FullName);
            });
        }
    }
}
