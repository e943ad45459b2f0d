using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The copy / move sheet dialog: the destination workbook (empty for a new workbook), the sheet
    /// to place the sheets before (empty for the end) and whether to copy or move.
    /// </summary>
    public class CopyMoveSheetViewModel : INotifyPropertyChanged
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private string selectedBook;
        private string beforeSheet;
        private bool createCopy;

        public CopyMoveSheetViewModel(ISpreadsheetApplicationClient applicationClient, IApplicationDataStorage applicationDataStorage)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            if (applicationDataStorage == null)
            {
                throw new ArgumentNullException(nameof(applicationDataStorage));
            }

            // Workbooks whose stored definition is not loaded, and read-only or structure
            // protected ones, cannot take sheets.
            var books = applicationClient.GetAllOpenContainerClients()
                .Where(w => w.IsEditable && !w.IsStructureProtected && !applicationDataStorage.IsWorkbookMissingDocument(w))
                .Select(w => w.FullName)
                .ToList();

            // The first entry, empty, stands for a new workbook.
            this.Books = new[] { string.Empty }.Concat(books).ToList();
            this.selectedBook = applicationClient.GetActiveWorkbookClient()?.FullName;
            if (!this.Books.Contains(this.selectedBook))
            {
                this.selectedBook = string.Empty;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<string> Books { get; }

        public string SelectedBook
        {
            get => this.selectedBook;
            set
            {
                this.selectedBook = value ?? string.Empty;
                this.BeforeSheet = null;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.Sheets));
            }
        }

        /// <summary>
        /// The visible sheets of the destination workbook.
        /// </summary>
        public IEnumerable<string> Sheets => string.IsNullOrEmpty(this.selectedBook)
            ? Enumerable.Empty<string>()
            : this.applicationClient.GetContainerClient(this.selectedBook)?.AllVisibleSheetNames ?? Enumerable.Empty<string>();

        public string BeforeSheet
        {
            get => this.beforeSheet;
            set
            {
                this.beforeSheet = value;
                this.OnPropertyChanged();
            }
        }

        public bool CreateCopy
        {
            get => this.createCopy;
            set
            {
                this.createCopy = value;
                this.OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
