namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    using System;
    using System.Collections.Generic;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Spreadsheet;

    /// <summary>
    /// User choice from the copy/move dialog: the source sheets, the target book and the position
    /// in it.
    /// </summary>
    public class CopyMoveSheetDialogResult
    {
        /// <summary>
        /// Bookname and sheetname for sheets to move or copy.
        /// </summary>
        public IEnumerable<SheetLocationInfo> SourceSheets { get; }

        /// <summary>
        /// Bookname for target book to move or copy to, null if move the source sheets to a new book
        /// </summary>
        public BookLocationInfo TargetBook { get; }

        /// <summary>
        /// Sheetname of the target book to place the new sheet(s) before, null indicates placing the new sheet after any other sheets.
        /// </summary>
        public SheetLocationInfo TargetBeforeSheet { get; }

        /// <summary>
        /// Create a copy of the sheets or move 
        /// </summary>
        public bool CreateCopy { get; }

        /// <summary>
        /// Indicate if the client wants to move the sheet to the end rather than before a certain sheet.
        /// </summary>
        public bool MoveToEnd { get { return this.TargetBeforeSheet == null; } }

        /// <summary>
        /// Indicate if the client wants to move the sheet to new book.
        /// </summary>
        public bool ToNewBook { get { return this.TargetBook == null; } }

        /// <summary>
        /// Initialize an instance of copy/move dialog result with source sheets. The target book is set to a new book.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets)
            : this(sourceSheets, false)
        {
        }

        /// <summary>
        /// Initialize an instance of copy/move dialog result with source sheets and target book placing at the end.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, BookLocationInfo targetBook)
            : this(sourceSheets, targetBook, false)
        {
        }

        /// <summary>
        /// Initialize an instance of copy/move dialog result with source sheets and target book before some target sheet.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, SheetLocationInfo targetBeforeSheet)
            : this(sourceSheets, targetBeforeSheet, false)
        {
        }

        /// <summary>
        /// Initialize an instance of copy/move dialog result with the indication of creating a copy on a new book.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, bool createCopy)
        {
            // Every constructor chains to this one, so at least one source sheet is required.
            if (sourceSheets.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty", nameof(sourceSheets));

            this.SourceSheets = sourceSheets;
            this.CreateCopy = createCopy;
        }

        /// <summary>
        /// Initialize an instance of copy/move dialog result with the indication of creating a copy on target book at the end.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, BookLocationInfo targetBook, bool createCopy)
            : this(sourceSheets, createCopy)
        {
            this.TargetBook = targetBook ?? throw new ArgumentNullException(nameof(targetBook));
            // Already set by the chained constructor.
            this.CreateCopy = createCopy;
        }

        /// <summary>
        /// Initialize an instance of copy/move dialog result with the indication of creating a copy and target book before a certain sheet.
        /// </summary>
        public CopyMoveSheetDialogResult(IEnumerable<SheetLocationInfo> sourceSheets, SheetLocationInfo targetBeforeSheet, bool createCopy)
            : this(sourceSheets, createCopy)
        {
            this.TargetBeforeSheet = targetBeforeSheet ?? throw new ArgumentNullException(nameof(targetBeforeSheet));
            // The target book is taken from the before-sheet, so ToNewBook is false in this case.
            this.TargetBook = this.TargetBeforeSheet.BookLocationInfo;
            this.CreateCopy = createCopy;
        }
    }
}
