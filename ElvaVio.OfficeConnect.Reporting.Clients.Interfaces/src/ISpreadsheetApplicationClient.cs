using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting;
using ElvaVio.OfficeConnect.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Contract the add-in uses to drive the spreadsheet host, typed to the spreadsheet ribbon and
    /// workbook clients.
    /// </summary>
    public interface ISpreadsheetApplicationClient : IApplicationClient<ISpreadsheetRibbonClient, IWorkbookClient>
    {
        bool HasActiveWorkbook { get; }

		ICopyMoveSheetClient CopyMoveSheetClient { get; }

        ICellExplorerClient CellExplorerClient { get; }

        IRepeatingReportClient RepeatingReportClient { get; }

        ILocationProvider LocationProvider { get; }

        /// <summary>
        /// Check HasActiveWorkbook first when a caller must not depend on a workbook being open.
        /// </summary>
        IWorkbookClient GetActiveWorkbookClient();

        /// <summary>
        /// The flag tells the properties client whether groups are supported when it is built.
        /// </summary>
        IDocumentPropertiesClient GetDocumentPropertiesClient(bool groupsSuppported);

        ISelectionPropertiesClient GetSelectionPropertiesClient();

        ILabelDefinitionsClient GetLabelDefinitionsClient();

        void ExecuteWithoutScreenUpdates(Action action);

        /// <summary>
        /// The boolean result reports whether the action could be run.
        /// </summary>
        bool TryExecute(Action action);

        /// <summary>
        /// Runs the function on the UI thread and hands its result back to the caller.
        /// </summary>
        TResult ExecuteOnUIThread<TResult>(Func<TResult> func);

        /// <summary>
        /// Asynchronous form with a timeout that can hide screen updates, report progress and show
        /// a wait message.
        /// </summary>
        Task TryExecute(Action action, bool suppressScreenUpdates, TimeSpan timeout, System.IProgress<ProgressStatus> progressProvider, string waitMessage);

        /// <summary>
        /// Cleans up state held for the one workbook with this identity; the overload without
        /// arguments takes no workbook.
        /// </summary>
        void CleanUp(Identity workbookIdentity);

        ISuppressionLocationsClient GetSuppressionLocationClient(Identity identity);

        void CleanUp();

        /// <summary>
        /// The token source lets the caller cancel the work the progress client shows.
        /// </summary>
        IProgressClient GetProgressClient(bool isModal, System.Threading.CancellationTokenSource cancellationTokenSource);

        ISelectionManager CreateLocationStateManager();

        IClipboardClient<CopyDefinitionInfo> CreateClipboardClient();

        IDialogClient DialogClient { get; }

        /// <summary>
        /// StartDragDrop and StopDragDrop come as a pair; call StopDragDrop after every
        /// StartDragDrop.
        /// </summary>
        void StartDragDrop();

        void StopDragDrop();

        #region CopyMoveSheetOperations

        /// <summary>
        /// Copies the sheets referred to by the SheetInfo objects passed in and generates
        /// unique names for them in the same book.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        /// <param name="sheets">The sheets to copy.</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets);

        /// <summary>
        /// Copies the sheets reffered to by the SheetInfo objects passed in and places
        /// them in the target book in a unique position.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        /// <param name="sheets">The sheets to copy.</param>
        /// <param name="targetBookName">The target book name.</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName);

        /// <summary>
        /// Copies the sheets reffered to by the SheetInfo objects passed in and places
        /// them in the target book before the specified target sheet in position.
        /// If not specified, copies to the end of the target book.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        /// <param name="sheets">The sheets to copy.</param>
        /// <param name="targetBookName">The target book name.</param>
        /// <param name="beforeSheetName">The sheet where the copy is going.</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string beforeSheetName);

        /// <summary>
        /// Copies the sheets reffered to by the SheetInfo objects passed in and places
        /// them in the target book relative to the target sheet based on the copyAfter flag.
        /// If target sheet is not specified, copies to the end of the target book.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        /// <param name="sheets">The sheets to copy.</param>
        /// <param name="targetBookName">The target book name.</param>
        /// <param name="targetSheetName">The sheet where the copy is going.</param>
        /// <param name="copyAfter">If true, copies after the target sheet; otherwise sheets are copied before the target.</param>
        CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string targetSheetName, bool copyAfter);

        /// <summary>
        /// Moves the sheets referred to by the SheetInfo objects passed in and generates
        /// new unique names for them in the same book.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets);

        /// <summary>
        /// Moves the sheets reffered to by the SheetInfo objects passed in and places
        /// them in the target book in a unique position.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        /// <param name="targetBookName">The target book name.</param>
        CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName);

        /// <summary>
        /// Moves the sheets reffered to by the SheetInfo objects passed in and places
        /// them in the target book in a unique position.
        /// </summary>
        /// <param name="bookName">The book where the sheets reside.</param>
        /// <param name="targetBookName">The target book name.</param>
        /// <param name="beforeSheetName">The sheet where the copy is going.</param>
        CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string beforeSheetName);

        /// <summary>
        /// Turns off reporting sheet caching for the named book.
        /// </summary>
        void DisableReportingSheetCaching(string bookName);
        /// <summary>
        /// Returns the ids of the sheets now cached; the overload taking Guids accepts ids in that
        /// form.
        /// </summary>
        IEnumerable<Guid> EnableReportingSheetCaching(string bookName, IEnumerable<string> sheetNames);
        void EnableReportingSheetCaching(string bookName, IEnumerable<Guid> sheetIds);
        #endregion

        /// <summary>
        /// Finds a sheet by its id rather than its name, so the lookup does not depend on the
        /// sheet's name.
        /// </summary>
        IWorksheetClient GetWorksheetClient(string bookName, Guid sheetId);

        /// <summary>
        /// Takes a full name, not a short book name.
        /// </summary>
        bool HasWorkbook(string fullName);
    }
}
