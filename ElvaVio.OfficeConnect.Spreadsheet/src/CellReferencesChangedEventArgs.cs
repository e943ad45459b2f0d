using System;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// Raised by an <see cref="ICellReferenceInfoDataSource"/> when the references of a book have changed.
    /// </summary>
    public class CellReferencesChangedEventArgs : EventArgs
    {
        public string BookName { get; }

        public CellReferencesChangedEventArgs(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            BookName = bookName;
        }
    }
}
