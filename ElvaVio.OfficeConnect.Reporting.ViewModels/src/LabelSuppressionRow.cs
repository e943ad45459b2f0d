/*
 * A bindable row that holds a label suppression reference as text and works out which cells that
 * text points to. Value is either typed directly or built by SetSelectedCells from the bounding
 * rectangle of a cell selection. Validate then parses Value as a single row number or a
 * "begin:end" row range, fills SelectedCells with column-0 addresses and sets IsValid and
 * ValueDescription. Setting Value alone does not re-run Validate, so SelectedCells stays as it was
 * until Validate is called.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    public class LabelSuppressionRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Used both to join the two corners of a selection label and to split Value when parsing.
        /// </summary>
        const char RangeDivider = ':';

        private string value;

        private string valueDescription;

        /// <summary>
        /// Filled only by Validate, which clears it first on each call.
        /// </summary>
        private readonly List<CellAddress> selectedCells = new List<CellAddress>();

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<CellAddress> SelectedCells => this.selectedCells;

        /// <summary>
        /// Starts true, so a new row reports valid before any Validate call.
        /// </summary>
        public bool IsValid { get; private set; } = true;

        public string Value
        {
            get => this.value;
            set
            {
                // While the stored value is null, every assignment (including null) stores it and
                // raises PropertyChanged; the comparison is ordinal, so a change in case counts as
                // a change.
                if (this.value == null || !this.value.Equals(value, StringComparison.Ordinal))
                {
                    this.value = value;
                    this.OnPropertyChanged(nameof(Value));
                }
            }
        }

        public string ValueDescription
        {
            get => this.valueDescription;
            private set
            {
                if (this.valueDescription == null || !this.valueDescription.Equals(value, StringComparison.Ordinal))
                {
                    this.valueDescription = value;
                    this.OnPropertyChanged(nameof(ValueDescription));
                }
            }
        }

        public LabelSuppressionRow() { }

        public LabelSuppressionRow(IEnumerable<CellAddress> selectedCells)
        {
            if (selectedCells == null)
            {
                throw new ArgumentNullException(nameof(selectedCells));
            }

            SetSelectedCells(selectedCells);
        }

        internal void SetSelectedCells(IEnumerable<CellAddress> selectedCells)
        {
            if (selectedCells == null)
            {
                throw new ArgumentNullException(nameof(selectedCells));
            }

            // The Value setter raises PropertyChanged before Validate runs, so listeners at that
            // moment still see the previous SelectedCells.
            Value = GetSelectionLabel(selectedCells);

            Validate();
        }

        // Determine the referenced cells from the Value and populate selectedCells.
        public void Validate()
        {
            this.selectedCells.Clear();
            this.IsValid = true;

            if (this.Value == null)
            {
                ValueDescription = null;
                return;
            }

            // "7" gives one cell at row 7 with description "7"; "9:4" gives rows 4 through 9 with
            // description "4:9". Text with more than one divider, or a part that is not an
            // integer, is invalid.
            var values = this.Value.Split(RangeDivider);
            if (values.Length == 1 && int.TryParse(values[0], out var row))
            {
                this.selectedCells.Add(new CellAddress(row, 0));
                ValueDescription = row.ToString(CultureInfo.CurrentCulture);
            }
            else if (values.Length == 2 && int.TryParse(values[0], out var begin) && int.TryParse(values[1], out var end))
            {
                // Either order is accepted; the range and description are normalized to ascending
                // order.
                var minimum = Math.Min(begin, end);
                var maximum = Math.Max(begin, end);
                for (var index = minimum; index <= maximum; ++index)
                {
                    this.selectedCells.Add(new CellAddress(index, 0));
                }

                ValueDescription = minimum.ToString(CultureInfo.CurrentCulture) + RangeDivider +
                                   maximum.ToString(CultureInfo.CurrentCulture);

            }
            else
            {
                this.IsValid = false;
            }

            if (!this.IsValid)
            {
                // On invalid text SelectedCells stays empty and the description becomes the
                // resource message instead.
                this.ValueDescription = Resources.InvalidLabelSuppressionReference;
            }
        }

        // The label covers the bounding rectangle of the selection; non-contiguous ranges are not supported.
        private static string GetSelectionLabel(IEnumerable<CellAddress> cells)
        {
            // Bounding box of all cells: for cells (row 3, column 2) and (row 5, column 1) the
            // corners are (3,1) and (5,2), giving "A3:B5".
            var top = int.MaxValue;
            var left = int.MaxValue;
            var bottom = int.MinValue;
            var right = int.MinValue;

            foreach (var cell in cells)
            {
                if (top > cell.Row) top = cell.Row;
                if (left > cell.Column) left = cell.Column;

                if (bottom < cell.Row) bottom = cell.Row;
                if (right < cell.Column) right = cell.Column;
            }

            var topLeft = new CellAddress(top, left);
            var bottomRight = new CellAddress(bottom, right);

            // One cell, or all cells at the same address, yields a label with no divider.
            if (topLeft == bottomRight)
            {
                return GetExcelCellName(topLeft);
            }
            else
            {
                return GetExcelCellName(topLeft) + RangeDivider + GetExcelCellName(bottomRight);
            }
        }

        // Builds the Excel style cell name (column letters followed by the row number).
        private static string GetExcelCellName(CellAddress cellAddress)
        {
            var dividend = cellAddress.Column;
            var columnName = string.Empty;

            // Bijective base 26: column 28 gives modulo 1 ('B') and dividend 1, then modulo 0
            // ('A'), giving "AB". Column 0 or below produces no letters.
            while (dividend > 0)
            {
                var modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo) + columnName;
                dividend = (dividend - modulo) / 26;
            }

            // Row 0 or below is omitted, so (row 7, column 0) gives "7", a form Validate can parse
            // back.
            return columnName + (cellAddress.Row > 0 ? cellAddress.Row.ToString(CultureInfo.CurrentCulture) : String.Empty);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName)) return;

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
