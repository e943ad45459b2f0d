using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Holds the data instance, defaults and hierarchy for one report query, optionally restricted
    /// to rows or to columns, never both.
    /// </summary>
    public class ReportContext
    {
        private HashSet<int> rows;
        private HashSet<int> columns;

        /// <summary>
        /// Gets the data instance
        /// </summary>
        public DataInstance DataInstance { get; }

        /// <summary>
        /// Gets the hierarchy result
        /// </summary>
        public HierarchyResult HierarchyResult { get; }

        /// <summary>
        /// Gets the default report element ids
        /// </summary>
        public IEnumerable<ReportElementIdentity> Defaults { get; }

        /// <summary>
        /// Gets the element result provider
        /// </summary>
        public IReportElementResultProvider ElementResultProvider { get; }

        /// <summary>
        /// Element date for current node - used for evaluating Date expressions
        /// </summary>
        public DateTime ReportDate { get; set; }

        /// <summary>
        /// If specified, only the given set of rows of the sheet will be used in the context query
        /// </summary>
        public IEnumerable<int> Rows
        {
            get
            {
                return this.rows;
            }

            // Setting null always succeeds and lifts the restriction, which is the only way to
            // switch a context from rows to columns.
            set
            {
                if (value != null && this.columns != null)
                {
                    throw new InvalidOperationException("This context is already restricted to a set of columns. The context can only be restricted to either a set of rows OR a set of columns, not both.");
                }

                // The values are copied into a set, so later changes to the caller's sequence have
                // no effect and duplicates collapse.
                this.rows = value != null ? new HashSet<int>(value) : null;
            }
        }

        /// <summary>
        /// If specified, only the given set of columns of the sheet will be used in the context query
        /// </summary>
        public IEnumerable<int> Columns
        {
            get
            {
                return this.columns;
            }

            set
            {
                if (value != null && this.rows != null)
                {
                    throw new InvalidOperationException("This context is already restricted to a set of rows. The context can only be restricted to either a set of rows OR a set of columns, not both.");
                }

                this.columns = value != null ? new HashSet<int>(value) : null;
            }
        }

        /// <summary>
        /// Checks whether the row is in the report context
        /// </summary>
        /// <param name="row">Row to check for containment</param>
        /// <returns>True if rows are not restricted or the row is in the restricted set, false otherwise</returns>
        public bool ContainsRow(int row)
        {
            // With no restriction every row counts as contained, while an empty set contains none.
            return this.rows?.Contains(row) ?? true;
        }

        /// <summary>
        /// Checks whether the column is in the report context
        /// </summary>
        /// <param name="column">Column to check for containment</param>
        /// <returns>True if columns are not restricted or the column is in the restricted set, false otherwise</returns>
        public bool ContainsColumn(int column)
        {
            return this.columns?.Contains(column) ?? true;
        }

        /// <summary>
        /// CriteriaProviderOptions passed to the CriteriaProvider when the CriteriaProvider is 
        /// called on the element associated with this report context
        /// </summary>
        public CriteriaProviderOptions CriteriaProviderOptions { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataInstance">Data instance</param>
        /// <param name="elementResult">Element result</param>
        public ReportContext(DataInstance dataInstance, IReportElementResultProvider elementResult)
            : this(dataInstance, elementResult, false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataInstance">Data instance</param>
        /// <param name="elementResult">Element result</param>
        /// <param name="includeAllRestrictedAsDefault">if true, In addition to all the default elements, all the restricted elements are included. 
        /// Otherwise just the default elements are used as default</param>
        public ReportContext(DataInstance dataInstance, IReportElementResultProvider elementResult, bool includeAllRestrictedAsDefault)
        {
            GeneralUtility.CheckNotNull(dataInstance, "dataInstance");
            GeneralUtility.CheckNotNull(elementResult, "elementResult");

            DataInstance = dataInstance;
            // Defaults is a deferred query over the provider, so it is re-evaluated on each
            // enumeration and reflects the provider's state at that time.
            Defaults = elementResult.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>();
            if (includeAllRestrictedAsDefault)
            {
                // Restricted root elements are appended without de-duplication, so an id in both
                // lists appears twice.
                Defaults = Defaults.Concat(
                    elementResult.RestrictedRootElements.Select(e => e.Id));
            }

            HierarchyResult = elementResult.HierarchyResult;
            ElementResultProvider = elementResult;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataInstance">Data instance</param>
        /// <param name="defaults">Default list</param>
        /// <param name="hierarchyResult">Hierarchy result</param>
        public ReportContext(DataInstance dataInstance, IEnumerable<ReportElementIdentity> defaults, HierarchyResult hierarchyResult)
        {
            // Only dataInstance is checked; a null hierarchyResult is kept and
            // ElementResultProvider stays null with this constructor.
            GeneralUtility.CheckNotNull(dataInstance, "dataInstance");

            DataInstance = dataInstance;
            Defaults = defaults ?? Enumerable.Empty<ReportElementIdentity>();
            HierarchyResult = hierarchyResult;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataInstance">Data instance</param>
        /// <param name="elementResult">Element result</param>
        /// <param name="restrictedTypes">Restricted types</param>
        public ReportContext(DataInstance dataInstance, IReportElementResultProvider elementResult, IEnumerable<ReportElementType> restrictedTypes)
        {
            GeneralUtility.CheckNotNull(dataInstance, "dataInstance");
            GeneralUtility.CheckNotNull(elementResult, "elementResult");

            DataInstance = dataInstance;
            Defaults = elementResult.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>();
            // Only types the provider reports as restricted add their restricted elements; a null
            // or empty list leaves just the defaults.
            if (!restrictedTypes.IsNullOrEmpty())
            {
                Defaults = Defaults.Concat(
                    restrictedTypes.Where(t => elementResult.IsTypeRestricted(t)).SelectMany(t => elementResult.GetRestrictedElements(t)).
                        Select(e => e.Id));
            }

            HierarchyResult = elementResult.HierarchyResult;
            ElementResultProvider = elementResult;
        }
    }
}
