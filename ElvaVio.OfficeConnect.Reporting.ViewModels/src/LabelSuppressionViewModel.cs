/*
 * Backs a dialog that lists the cells chosen as label suppressions for one report row and keeps
 * that list in step with the worksheet selection. SetSelectedLocation loads the suppression
 * locations already stored on the row's report part, keeping only cells in column 0 that are not
 * in row 0, and then appends an empty row for new input. While the dialog is open, worksheet
 * SelectionChanged events fill, split, insert or delete rows around CurrentRowIndex, so the view
 * must keep CurrentRow and CurrentRowIndex pointing at the same entry. CommitChanges writes the
 * cells of valid rows back through an action, and Cleanup restores the selection and detaches the
 * handler.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Defines the view model for the label suppression dialog.
    /// </summary>
    public class LabelSuppressionViewModel : INotifyPropertyChanged
    {
        private readonly IWorkbookClient workbookClient;
        private readonly IWorksheetClient worksheetClient;
        private readonly DocumentManager documentManager;
        private readonly DateTime reportDate;
        private readonly int adapterId;
        /// <summary>
        /// Backing list for the grid; its last entry is normally an empty row for entering a new
        /// label, appended by SetSelectedLocation and again by PopulateCurrentRow when that last
        /// row receives cells.
        /// </summary>
        private readonly BindingList<LabelSuppressionRow> labelSuppressions = new BindingList<LabelSuppressionRow>();
        /// <summary>
        /// The report row the dialog edits; it is passed to the commit action and re-selected in
        /// Cleanup.
        /// </summary>
        private ILocationInfo selectedLocation;
        private string title;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelSuppressionViewModel"/> class.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="reportDate">The report date.</param>
        /// <param name="adapterId">The adapter id.</param>
        /// <param name="selectedLocation">The selected location.</param>
        /// <exception cref="ArgumentNullException">selectedLocation</exception>
        public LabelSuppressionViewModel(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, DateTime reportDate, int adapterId, ILocationInfo selectedLocation)
        {
            // Checked before anything is stored; SetSelectedLocation rejects null too, but it only
            // runs after the clients have been assigned.
            if (selectedLocation == null)
            {
                throw new ArgumentNullException(nameof(selectedLocation));
            }

            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.reportDate = reportDate;
            this.adapterId = adapterId;

            // Rows are loaded before the handler is attached, so no selection event can edit the
            // list while it is being filled.
            this.SetSelectedLocation(selectedLocation);

            // The handler stays attached until Cleanup, and until then every worksheet selection
            // change rewrites rows of this view model.
            this.worksheetClient.SelectionChanged += this.SelectionChanged;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the selection update has started.
        /// </summary>
        public event EventHandler SelectionUpdateStarting;

        /// <summary>
        /// Occurs when the selection update has completed.
        /// </summary>
        public event EventHandler SelectionUpdateCompleted;

        /// <summary>
        /// Gets the label suppressions.
        /// </summary>
        public IEnumerable<LabelSuppressionRow> LabelSuppressions => this.labelSuppressions;

        /// <summary>
        /// Gets or sets the current row.
        /// </summary>
        public LabelSuppressionRow CurrentRow { get; set; }

        /// <summary>
        /// Gets or sets the index of the current row.
        /// </summary>
        public int CurrentRowIndex { get; set; }

        /// <summary>
        /// Gets a value indicating whether all rows are valid.
        /// </summary>
        public bool IsValid => this.labelSuppressions.All(s => s.IsValid);

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                // Ordinal comparison; while the stored title is null, any value, including null,
                // is stored and raises PropertyChanged.
                if (this.title == null || !this.title.Equals(value, StringComparison.Ordinal))
                {
                    this.title = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sets the selected location.
        /// </summary>
        /// <param name="locationInfo">The new location.</param>
        /// <exception cref="ArgumentNullException">locationInfo</exception>
        public void SetSelectedLocation(ILocationInfo locationInfo)
        {
            this.selectedLocation = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));

            // The title shows the row number of the selected cell, formatted into a resource
            // string.
            this.Title = string.Format(
                CultureInfo.CurrentCulture,
                Resources.LabelSuppressionTitleFormat,
                LocationHelper.GetCellAddress(this.selectedLocation).Row);

            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());

            var sheet = document?.GetSheet(this.worksheetClient.GetSheetId());
            // Without a document or sheet in the model there is nothing to load, so only the empty
            // entry row is added.
            if (sheet == null)
            {
                this.AddRow();
                return;
            }

            var modelLocationManager = this.workbookClient.LocationManager;
            // A null model location means the cell has no counterpart in the model, so no report
            // part is looked up.
            var currentModelLocation = modelLocationManager.GetLocation(locationInfo);
            var currentRowModel = currentModelLocation == null ?
                              null :
                              sheet.GetReportPart(currentModelLocation);

            // A missing part, suppressions object or location list, or an empty list, all skip
            // loading.
            if (currentRowModel?.Suppressions?.SuppressionLocations?.Count > 0)
            {
                var localLocations = modelLocationManager.GetLocations(
                    currentRowModel.Suppressions.SuppressionLocations.Select(l => l.LocationInfo));

                // Rows appear top to bottom: suppressions in rows 9, 4 and 7 give list entries for
                // 4, 7 and 9. Entries are appended to whatever the list already holds; Clear
                // empties it.
                foreach (var (cellAddress, location) in localLocations.Select(l => (cellAddress: LocationHelper.GetCellAddress(l), location: l)).OrderBy(v => v.cellAddress.Row))
                {
                    // Each loaded entry holds exactly one cell.
                    if (cellAddress.Row != 0 && cellAddress.Column == 0)
                    {
                        this.labelSuppressions.Add(new LabelSuppressionRow(new[] { LocationHelper.GetCellAddress(location.LocationInfo) }));
                    }
                }
            }

            // Add dummy row at end to start adding new label.
            this.AddRow();
        }

        /// <summary>
        /// Adds the row.
        /// </summary>
        public void AddRow()
        {
            this.labelSuppressions.Add(new LabelSuppressionRow());
        }

        /// <summary>
        /// Commits any changes.
        /// </summary>
        public void CommitChanges()
        {
            // Only rows reporting IsValid contribute, and the cells of all of them are flattened
            // into one sequence for the action.
            var locations = this.labelSuppressions.Where(s => s.IsValid).SelectMany(s => s.SelectedCells);
            var action = new AddOrUpdatePartSuppressionLocationsAction(this.workbookClient, this.worksheetClient, this.documentManager, this.reportDate, this.adapterId, locations, this.selectedLocation);

            action.Execute();
        }

        /// <summary>
        /// Cleans up anything necessary.
        /// </summary>
        public void Cleanup()
        {
            // The selection goes back to the report row the dialog was opened for before the
            // handler is detached.
            this.worksheetClient.SelectLocation(this.selectedLocation);
            this.worksheetClient.SelectionChanged -= this.SelectionChanged;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear() => this.labelSuppressions.Clear();

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Starting Selection update.
            this.SelectionUpdateStarting?.Invoke(this, EventArgs.Empty);

            // The finally block raises SelectionUpdateCompleted even when the update throws, so
            // every Starting is paired with a Completed.
            try
            {
                // Only an update that has a previous selection is compared cell by cell; otherwise
                // the whole new selection replaces the current row's cells.
                if (e.IsUpdate && e.PreviousSelection != null)
                {
                    // Compute new and removed cells.
                    var previousSelectionLookup = new HashSet<CellAddress>(e.PreviousSelection.Select(l => LocationHelper.GetCellAddress(l)));
                    var newSelectionLookup = new HashSet<CellAddress>(e.NewSelection.Select(l => LocationHelper.GetCellAddress(l)));
                    var updatedSelection = newSelectionLookup.Where(l => !previousSelectionLookup.Contains(l));
                    // Example: previous {A1, A2} and new {A1} give removed {A2} and nothing added.
                    var removedSelection = new HashSet<CellAddress>(previousSelectionLookup.Where(l => !newSelectionLookup.Contains(l)));

                    // If all cells of the current row are deselected, delete the row.
                    if (removedSelection.Any() && this.CurrentRow != null)
                    {
                        // With removed {A2}, a current row holding only A2 is deleted. A row
                        // holding {A1, A2} keeps A1. A row holding A5, which was not in the
                        // previous selection, is left unchanged.
                        if (this.CurrentRow.SelectedCells.All(a => removedSelection.Contains(a)))
                        {
                            // Deleted the row.
                            this.labelSuppressions.RemoveAt(this.CurrentRowIndex);
                        }
                        else if (this.CurrentRow.SelectedCells.All(a => previousSelectionLookup.Contains(a)))
                        {
                            // Just update row.
                            this.PopulateCurrentRow(this.CurrentRow.SelectedCells.Where(a => !removedSelection.Contains(a)));
                        }
                    }
                    else if (updatedSelection.Any())
                    {
                        // An empty current row takes the added cells. A row that already has a
                        // value keeps it, and the added cells go into a new row directly after it.
                        if (string.IsNullOrEmpty(this.CurrentRow?.Value))
                        {
                            this.PopulateCurrentRow(updatedSelection);
                        }
                        else
                        {
                            this.labelSuppressions.Insert(this.CurrentRowIndex + 1, new LabelSuppressionRow(updatedSelection));
                        }
                    }
                    else
                    {
                        // Reached when nothing was added or removed, or cells were removed with no
                        // current row; the full new selection is re-applied.
                        this.PopulateCurrentRow(e.NewSelection);
                    }
                }
                else
                {
                    this.PopulateCurrentRow(e.NewSelection);
                }
            }
            finally
            {
                // Completed selection update.
                this.SelectionUpdateCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        private void PopulateCurrentRow(IEnumerable<ILocationInfo> selection)
        {
            this.PopulateCurrentRow(selection.Select(i => LocationHelper.GetCellAddress(i)));
        }

        private void PopulateCurrentRow(IEnumerable<CellAddress> selection)
        {
            var currentRow = this.CurrentRow;
            if (currentRow != null)
            {
                // Filling the last entry appends a fresh empty row first, so an entry row always
                // stays at the end.
                if (this.CurrentRowIndex == (this.labelSuppressions.Count - 1) && selection.Any())
                {
                    this.AddRow();
                }

                // Selection A1, A2, A4 gives groups {A1, A2} and {A4}. The current row takes the
                // first group and {A4} is inserted after it. An empty selection gives no groups
                // and leaves the row unchanged.
                var groupings = GetCellGroupings(selection).ToList();
                if (groupings.Count > 0)
                {
                    currentRow.SetSelectedCells(groupings[0]);

                    var index = this.CurrentRowIndex;
                    foreach (var group in groupings.Skip(1))
                    {
                        var lsr = new LabelSuppressionRow(group);
                        // The pre-increment places each further group after the previous one,
                        // keeping their order, all ahead of the empty entry row.
                        this.labelSuppressions.Insert(++index, lsr);
                    }
                }
            }
        }

        /// <summary>
        /// Cells are sorted by row then column, and a new group starts when a cell's row distance
        /// plus column distance from the previous sorted cell exceeds 1. Only that previous cell is
        /// compared: cells (1,0), (1,1) and (2,0) sort in that order, and the last step has a
        /// distance of 2, so (2,0) starts its own group even though it touches (1,0). Diagonal
        /// neighbours also split.
        /// </summary>
        private static IEnumerable<IEnumerable<CellAddress>> GetCellGroupings(IEnumerable<CellAddress> selection)
        {
            // The starting value never causes a split, because the count check blocks splitting
            // before the first cell is pooled.
            CellAddress lastPooledAddress = CellAddress.Empty;
            var pooledAddresses = new List<CellAddress>();
            foreach (var address in selection.OrderBy(a => a.Row).ThenBy(a => a.Column))
            {
                if (Math.Abs(address.Row - lastPooledAddress.Row) + Math.Abs(address.Column - lastPooledAddress.Column) > 1 && pooledAddresses.Count > 0)
                {
                    yield return pooledAddresses;
                    pooledAddresses = new List<CellAddress>();
                }

                pooledAddresses.Add(address);
                lastPooledAddress = address;
            }

            // Emits the last group, which the loop never yields itself.
            if (pooledAddresses.Count > 0)
            {
                yield return pooledAddresses;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Null or empty names are dropped, so this class never raises a notification for all
            // properties.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
