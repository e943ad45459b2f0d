/*
 * Holds one result message for display, optionally tied to a sheet cell. The short constructor
 * fills only type, text and index, leaving the location members at their defaults (null sheet
 * name, empty sheet key, null Row). The longer one adds a validated location and keeps both the
 * raw row number and a nullable row for display.
 */
using System;
using ElvaVio.Common;
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ReportMessageViewModel
    {
        public ResultMessageType MessageType { get; }
        public string Message { get; }
        public string Sheet { get; }
        public Guid SheetKey { get; }
        public int? Row { get; }
        public string Column { get; }
        public int Index { get; }
        public int RowNumber { get; }
        public int ColumnNumber { get; }
        public ReportMessageViewModel(ResultMessageType type, string message, int index)
        {
            // None is rejected, so every message carries a real type.
            if (type == ResultMessageType.None) throw new ArgumentException("Value can't be None.", "type");
            if (string.IsNullOrEmpty(message)) throw new ArgumentException("Value can't be null or empty.", "message");
            MessageType = type;
            Message = message;
            Index = index;
        }
        public ReportMessageViewModel(ResultMessageType type, string message, int index, string sheetName, Guid sheetId, int row, int column, string columName) : this(type, message, index)
        {
            if (string.IsNullOrEmpty(sheetName)) throw new ArgumentException("Value can't be null or empty.", "sheetName");
            if (sheetId == Guid.Empty) throw new ArgumentException("Value can't be empty.", "sheetId");
            if (row < 0) throw new ArgumentOutOfRangeException("row", "Value must be greater than or equal to 0.");
            if (column < 0) throw new ArgumentOutOfRangeException("column", "Value must be greater than or equal to 0.");
            RowNumber = row;
            // Row 0 is shown as no row: row 0 gives Row null and RowNumber 0, while row 5 gives
            // both 5.
            Row = RowNumber == 0 ? default(int?) : RowNumber;
            ColumnNumber = column;
            // The column display name is stored as given and is not checked, so it may be null or
            // empty, unlike the sheet name.
            Column = columName;
            Sheet = sheetName;
            SheetKey = sheetId;
        }
    }
}
