using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The find and replace pane of one workbook: the element trees to find and to replace with,
    /// the scope, the commands, and the result list of find-all and replace-all.
    /// </summary>
    public class FindReplaceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The columns are filled by position in AddResultRow, so their order here and the value
        /// order there must change together.
        /// </summary>
        public const string SheetColumnName = "Sheet";
        public const string CellColumnName = "Cell";
        public const string MessageColumnName = "Message";
        public const string LocationPartColumnName = "LocationPart";

        private readonly IWorkbookClient workbookClient;
        private bool isReplaceMode;
        private bool isReplaceResult;
        private bool findInWorkbook = true;
        private bool removeOnReplace;
        private IEnumerable<TreeItem> selectedFindItems = Enumerable.Empty<TreeItem>();
        private IEnumerable<TreeItem> selectedReplaceItems = Enumerable.Empty<TreeItem>();

        /// <param name="replaceTree">The tree to replace with; null builds it from the find tree.</param>
        public FindReplaceViewModel(
            ITaskPaneContainerClient<FindReplaceViewModel> taskPaneContainerClient,
            IFindReplaceService findReplaceService,
            IDialogClient dialogClient,
            IWorkbookClient workbookClient,
            ICollection<ITreeItem> findTree,
            ICollection<ITreeItem> replaceTree)
        {
            if (taskPaneContainerClient == null)
            {
                throw new ArgumentNullException(nameof(taskPaneContainerClient));
            }

            if (findReplaceService == null)
            {
                throw new ArgumentNullException(nameof(findReplaceService));
            }

            if (dialogClient == null)
            {
                throw new ArgumentNullException(nameof(dialogClient));
            }

            if (findTree == null)
            {
                throw new ArgumentNullException(nameof(findTree));
            }

            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));

            // Two separate sets of tree items, so selecting in one tree leaves the other alone.
            this.FindTree = new TreeHelper().BuildTree(findTree).TreeItems;
            this.ReplaceTree = new TreeHelper().BuildTree(replaceTree ?? findTree).TreeItems;
            this.Results = CreateResultsTable();

            this.FindNextCommand = new FindNextCommand(findReplaceService, workbookClient, dialogClient);
            // A null result casts to null and shows as an empty list; a parameter of any other
            // type throws InvalidCastException.
            this.FindAllCommand = new FindAllCommand(findReplaceService, dialogClient, p => this.ShowFindResults((IEnumerable<Location>)p));
            this.ReplaceCommand = new ReplaceCommand(findReplaceService, workbookClient, dialogClient);
            this.ReplaceAllCommand = new ReplaceAllCommand(findReplaceService, dialogClient, p => this.ShowReplaceResults((IEnumerable<ReportPartReplaceResult>)p));
            this.SelectLocationCommand = new SelectLocationCommand(workbookClient);
            // The close command is tied to this workbook's identity.
            this.CloseCommand = new CloseFindReplaceCommand(taskPaneContainerClient, workbookClient.Identity);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TreeItem> FindTree { get; }

        public ObservableCollection<TreeItem> ReplaceTree { get; }

        /// <summary>
        /// One row per found location or replace result; the LocationPart column holds the
        /// location the row selects.
        /// </summary>
        public DataTable Results { get; }

        public ICommand FindNextCommand { get; }

        public ICommand FindAllCommand { get; }

        public ICommand ReplaceCommand { get; }

        public ICommand ReplaceAllCommand { get; }

        public ICommand SelectLocationCommand { get; }

        public ICommand CloseCommand { get; }

        public bool IsReplaceMode
        {
            get => this.isReplaceMode;
            set => this.SetField(ref this.isReplaceMode, value);
        }

        /// <summary>
        /// True while the results come from replace-all, which adds the message column.
        /// </summary>
        public bool IsReplaceResult
        {
            get => this.isReplaceResult;
            private set => this.SetField(ref this.isReplaceResult, value);
        }

        public bool FindInWorkbook
        {
            get => this.findInWorkbook;
            set => this.SetField(ref this.findInWorkbook, value);
        }

        public bool RemoveOnReplace
        {
            get => this.removeOnReplace;
            set => this.SetField(ref this.removeOnReplace, value);
        }

        public IEnumerable<TreeItem> SelectedFindItems
        {
            get => this.selectedFindItems;
            set
            {
                // Null is stored as empty, so FindParameter and ReplaceParameter can always call
                // ToList. The event is raised even when the value is unchanged.
                this.selectedFindItems = value ?? Enumerable.Empty<TreeItem>();
                this.OnPropertyChanged();
            }
        }

        public IEnumerable<TreeItem> SelectedReplaceItems
        {
            get => this.selectedReplaceItems;
            set
            {
                this.selectedReplaceItems = value ?? Enumerable.Empty<TreeItem>();
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The parameter of the find commands: the scope and the items to find.
        /// </summary>
        public object[] FindParameter => new object[] { this.FindInWorkbook, this.SelectedFindItems.ToList() };

        /// <summary>
        /// The parameter of the replace commands: the scope, the items to find, the items to
        /// replace them with, and whether the found items are removed instead.
        /// </summary>
        public object[] ReplaceParameter => new object[] { this.FindInWorkbook, this.SelectedFindItems.ToList(), this.SelectedReplaceItems.ToList(), this.RemoveOnReplace };

        private void ShowFindResults(IEnumerable<Location> locations)
        {
            // Each find-all replaces the previous list instead of adding to it; a null result
            // leaves the table empty.
            this.Results.Rows.Clear();
            foreach (var location in locations ?? Enumerable.Empty<Location>())
            {
                this.AddResultRow(location, null);
            }

            // The flag is set after the rows are filled, so listeners see it change only once the
            // new rows are in place.
            this.IsReplaceResult = false;
        }

        private void ShowReplaceResults(IEnumerable<ReportPartReplaceResult> replaceResults)
        {
            this.Results.Rows.Clear();
            foreach (var replaceResult in replaceResults ?? Enumerable.Empty<ReportPartReplaceResult>())
            {
                // A result whose location is null is skipped by AddResultRow, so there can be
                // fewer rows than results.
                this.AddResultRow(replaceResult.Location, replaceResult.ReplaceResult.ToString());
            }

            this.IsReplaceResult = true;
        }

        private void AddResultRow(Location location, string message)
        {
            // Null locations are dropped silently rather than shown as an empty row.
            if (location == null)
            {
                return;
            }

            var sheetKey = location.GetSheetInfo().SheetKey;
            // A sheet with no worksheet client still gets a row, with an empty sheet name.
            var sheetName = this.workbookClient.GetWorksheetClient(sheetKey)?.SheetName ?? string.Empty;
            var cellAddress = location.GetCellAddress();
            // Find rows get an empty message, never null, so the message column holds only
            // strings.
            this.Results.Rows.Add(sheetName, cellAddress.ToString(), message ?? string.Empty, location);
        }

        private static DataTable CreateResultsTable()
        {
            // The table's Locale sets the culture its string comparisons use when it is sorted or
            // filtered.
            var table = new DataTable { Locale = CultureInfo.CurrentCulture };
            table.Columns.Add(SheetColumnName, typeof(string));
            table.Columns.Add(CellColumnName, typeof(string));
            table.Columns.Add(MessageColumnName, typeof(string));
            table.Columns.Add(LocationPartColumnName, typeof(Location));
            return table;
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An unchanged value raises no event, so bound controls are not refreshed for nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
