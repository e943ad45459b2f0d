using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides the outcome of opening the extracted parts of a report in CellExplorer.
    /// </summary>
    public class CellExplorerResult
    {
        /// <summary>
        /// Gets or sets the Uri associated with the result.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Specifies whether the opening of the extracted parts in the report to CellExplorer is successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Provides an error message indicator for a failure in opening the extracted parts of the report in CellExplorer.
        /// </summary>
        public string Message { get; set; }
    }
}
