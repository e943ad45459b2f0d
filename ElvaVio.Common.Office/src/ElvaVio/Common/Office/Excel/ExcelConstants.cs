namespace ElvaVio.Common.Office.Excel
{
    public static class ExcelConstants
    {
        // Generic error returned by Excel in some cases
        public const int ErrorHResult = unchecked((int)0x800A03EC);

        // Occurs when Excel is busy but not showing a dialog box.
        public const int ApplicationIsBusy1 = unchecked((int) 0x800AC472); // -2146777998

        // This is the code from Excel 2016 Windows, which is not marked busy by Excel's GetDisconnectReason.  
        public const int ApplicationIsBusy2 = unchecked((int) 0x8001010A); // -2147417846

        /// <summary>
        /// Compared as uint; cast before matching against an int HResult.
        /// </summary>
        public const uint BadIndexHResult = 0x8002000B; // item index not within the defined range, occurs for workbooks and worksheets

        /// <summary>
        /// Same bit pattern as ErrorHResult, but typed uint.
        /// </summary>
        public const uint NameNotFoundHResult = 0x800A03EC; // name does not exist, occurs for ranges

        // Occurs when Excel throws an private exception.
        // i.e. they throw a Unknown exception when trying to access or edit a read-only workbook.
        public const int InaccessibleWorkbookErrorCode = -2147221080; // Occurs when Excel is closed.

        /// <summary>
        /// Same value as 0x80004005 viewed as a signed int.
        /// </summary>
        public const int EFailErrorCode = -2147467259; // 0x80004005 means that the operation failed. Can occur when workbook is read-only or not active.

        // add-in property browser suspended, occurs when trying to register the selection changed handler
        public const uint ExcelPropertyBrowserSuspendedErrorCode = 0x800AC472;

        // Maximum length of a sheet name.
        public const int MaxSheetNameLength = 31;

        // Maximum length of a sheet, row, column number or address. This is a safeguard caap.
        public const int MaxRangeStringLength = 254;

        /// <summary>
        /// "@" makes a cell hold its value as text.
        /// </summary>
        public const string TextCellFormat = "@";
        public const string GeneralCellFormat = "General";
        public const string PercentageCellFormat = "0%";

        /// <summary>
        /// Names of built-in controls, for idMso, insertBeforeMso or insertAfterMso.
        /// </summary>
        public static class MsoId
        {
            public const string SheetRowsInsert = "SheetRowsInsert";
            public const string SheetColumnsInsert = "SheetColumnsInsert";
            public const string Paste = "Paste";
            public const string PasteGallery = "PasteGallery";
            public const string PasteGalleryMini = "PasteGalleryMini";
        }
    }
}
