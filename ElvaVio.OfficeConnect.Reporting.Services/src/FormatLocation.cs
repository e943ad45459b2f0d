using ElvaVio.OfficeConnect.Locations;
using System;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    /// <summary>
    /// An instance holds either a single cell location, or a row and column pair, never both; the
    /// properties that belong to the other form stay null.
    /// </summary>
    [DebuggerDisplay("Cell:{CellLocation},Row:{RowLocation},Col:{ColumnLocation}")]
    public class FormatLocation {
        /// <summary>
        /// Gets the Cell Location.
        /// </summary>
        public Location CellLocation { get; }

        /// <summary>
        /// Gets the Row Location.
        /// </summary>
        public Location RowLocation { get; }

        /// <summary>
        /// Gets the Column Location.
        /// </summary>
        public Location ColumnLocation { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="FormatLocation"/> class.
        /// </summary>
        public FormatLocation(Location cellLocation) {
            // Constructing from a single cell leaves RowLocation and ColumnLocation null.
            if (cellLocation == null) {
                throw new ArgumentNullException("cellLocation");
            }
            CellLocation = cellLocation;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FormatLocation"/> class.
        /// </summary>
        public FormatLocation(Location rowLocation, Location columnLocation) {
            // Both halves are required, and CellLocation stays null in this form.
            if (rowLocation == null) {
                throw new ArgumentNullException("rowLocation");
            }

            if (columnLocation == null) {
                throw new ArgumentNullException("columnLocation");
            }

            RowLocation = rowLocation;
            ColumnLocation = columnLocation;
        }
    }
}
