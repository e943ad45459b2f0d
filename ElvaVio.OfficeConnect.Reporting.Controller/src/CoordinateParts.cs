/*
 * Bundles the report parts found at one cell address (the cell's own part and the row and column
 * parts that cross it) with each axis's group element and hierarchy flag, as values set only
 * through its constructors.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class CoordinateParts
    {
        public CellAddress CellAddress { get; }

        public ReportPart Cell { get; }

        public ReportPart Row { get; }
        
        public ReportElementIdentity RowGroupElement { get; }

        public ReportPart Column { get; }

        public ReportElementIdentity ColumnGroupElement { get; }

        public bool RowIsInHierarchy { get; }

        public bool ColumnIsInHierarchy { get; }

        public CoordinateParts(CellAddress cellAddress, ReportPart cell, ReportPart row, ReportPart column)
        {
            this.CellAddress = cellAddress;
            this.Cell = cell;
            this.Row = row;
            this.Column = column;
        }

        /// <summary>
        /// Chains to the shorter constructor for the address and parts; when only that one is
        /// called, both group elements stay null and both hierarchy flags stay false.
        /// </summary>
        public CoordinateParts(CellAddress cellAddress, ReportPart cell, ReportPart row, ReportElementIdentity rowGroupElement, bool rowIsInHierarchy, ReportPart column, ReportElementIdentity columnGroupElement, bool columnIsInHierarchy)
            : this(cellAddress, cell, row, column)
        {
            RowGroupElement = rowGroupElement;
            ColumnGroupElement = columnGroupElement;
            RowIsInHierarchy = rowIsInHierarchy;
            ColumnIsInHierarchy = columnIsInHierarchy;
        }
    }
}
