using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Keeps a partial report scope in step with report parts that were added or removed.
    /// </summary>
    public static class ReportScopeHelper
    {
        /// <summary>
        /// Returns a new scope for the same sheets whose rows (or columns) gain those of the added
        /// addresses and lose those of the removed ones. A scope of whole sheets is returned as it is.
        /// </summary>
        public static ReportScope UpdateScope(ReportScope reportScope, IEnumerable<CellAddress> addedAddresses, IEnumerable<CellAddress> removedAddresses)
        {
            if (reportScope == null)
            {
                throw new ArgumentNullException(nameof(reportScope));
            }

            if (!reportScope.IsPartialScope)
            {
                return reportScope;
            }

            var added = addedAddresses ?? Enumerable.Empty<CellAddress>();
            var removed = removedAddresses ?? Enumerable.Empty<CellAddress>();
            var result = new ReportScope { SheetIds = reportScope.SheetIds };

            if (reportScope.Rows != null)
            {
                result.Rows = Update(reportScope.Rows, added.Select(a => a.Row), removed.Select(a => a.Row));
            }
            else
            {
                result.Columns = Update(reportScope.Columns, added.Select(a => a.Column), removed.Select(a => a.Column));
            }

            return result;
        }

        /// <summary>
        /// Index 0 stands for a whole column (or row) and names no row (or column): it is skipped.
        /// </summary>
        private static IEnumerable<int> Update(IEnumerable<int> indexes, IEnumerable<int> added, IEnumerable<int> removed)
        {
            var removedSet = new HashSet<int>(removed.Where(i => i > 0));
            return indexes.Concat(added.Where(i => i > 0))
                .Distinct()
                .Where(i => !removedSet.Contains(i))
                .ToList();
        }
    }
}
