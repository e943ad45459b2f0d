using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// This class handles which criteria to take from between cell, row and column, if the properties coming from row and column are not completely overridden by cell properties.
    /// </summary>
    public class CombinedProperties
    {
        /// <summary>
        /// Gets the user default criteria.
        /// </summary>
        public ReportCriteria UserDefaultCriteria { get; }

        /// <summary>
        /// Gets the book criteria.
        /// </summary>
        public ReportCriteria BookCriteria { get; }
        
        /// <summary>
        /// Gets the sheet criteria.
        /// </summary>
        public ReportCriteria SheetCriteria { get; }

        /// <summary>
        /// Gets the properties representing the Column coordinate.
        /// </summary>
        public CoordinateProperties ColumnProperties { get; }

        /// <summary>
        /// Gets the properties representing the Cell coordinate.
        /// </summary>
        public CoordinateProperties CellProperties { get; }

        /// <summary>
        /// Gets the properties representing the Row coordinate.
        /// </summary>
        public CoordinateProperties RowProperties { get; }

        /// <summary>
        /// Gets the properties that should be used to retrieve data.
        /// </summary>
        public CoordinateProperties Properties { get; }

        /// <summary>
        /// Gets the cell address of the data being retrieved.
        /// </summary>
        public CellAddress CellAddress { get; }

        /// <summary>
        /// Gets a value indicating whether the row and column both have override overrides.
        /// </summary>
        public bool HasRowOverrides { get; }

        /// <summary>
        /// Gets a value indicating whether there is exactly one coordinate property present.
        /// </summary>
        public bool HasSingleCoordinateProperties => Convert.ToInt32(RowProperties != null) + Convert.ToInt32(ColumnProperties != null) + Convert.ToInt32(CellProperties != null) == 1;

        /// <summary>
        /// Gets a value indicating whether the row, column or cell contain any date-parts, and thus also indicating whether the text should likely be formatted as a date.
        /// </summary>
        public bool HasDateParts
        {
            get
            {
                // Each coordinate may be null, so a missing row, column or cell counts as having
                // no date parts rather than throwing.
                return (RowProperties?.HasDateParts ?? false) ||
                    (ColumnProperties?.HasDateParts ?? false) ||
                    (CellProperties?.HasDateParts ?? false);
            }
        }

        /// <summary>
        /// Only the combined properties are required; any of cell, row and column may be null, as
        /// may the three criteria levels.
        /// </summary>
        internal CombinedProperties(CellAddress cellAddress, CoordinateProperties cellProperties, CoordinateProperties rowProperties, CoordinateProperties columnProperties, CoordinateProperties combinedProperties, ReportCriteria sheetCriteria, ReportCriteria userDefaultCriteria, ReportCriteria bookCriteria)
        {
            // Properties is what data retrieval uses, so a null here would only fail later;
            // rejecting it at construction surfaces the error at its source.
            this.Properties = combinedProperties ?? throw new ArgumentNullException(nameof(combinedProperties));
            this.CellAddress = cellAddress;
            this.RowProperties = rowProperties;
            this.ColumnProperties = columnProperties;
            this.CellProperties = cellProperties;
            this.UserDefaultCriteria = userDefaultCriteria;
            this.BookCriteria = bookCriteria;
            this.SheetCriteria = sheetCriteria;

            // HasRowOverrides stays false unless both row and column are present.
            if (this.RowProperties != null && this.ColumnProperties != null)
            {
                // True only when both sides have element sets and share at least one element type,
                // so the row and column criteria name the same type. For example, a row and a
                // column that both filter on one dimension type give true.
                this.HasRowOverrides = this.RowProperties.Criteria?.HasElementSets == true &&
                    this.ColumnProperties.Criteria?.HasElementSets == true &&
                    this.RowProperties.Criteria.HasTypesInCommonWith(this.ColumnProperties.Criteria);
            }
        }
    }
}
