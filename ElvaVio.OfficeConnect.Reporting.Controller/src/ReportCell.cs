using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// A cell of a report: where a row and a column part cross, or a cell part of its own.
    /// </summary>
    public class ReportCell
    {
        public ReportCell(CellAddress cellAddress, ReportCellType intersectionType, bool hasReportDefinition)
        {
            CellAddress = cellAddress;
            IntersectionType = intersectionType;
            HasReportDefinition = hasReportDefinition;
        }

        public CellAddress CellAddress { get; }

        /// <summary>
        /// Gets what the cell shows: criteria values or a label.
        /// </summary>
        public ReportCellType IntersectionType { get; }

        /// <summary>
        /// Gets a value indicating whether the cell has a part of its own, which overrides its row and column.
        /// </summary>
        public bool HasReportDefinition { get; }

        public PartSuppressions RowSuppressions { get; set; }

        public PartSuppressions ColumnSuppressions { get; set; }

        public PartSuppressions CellSuppressions { get; set; }
    }
}
