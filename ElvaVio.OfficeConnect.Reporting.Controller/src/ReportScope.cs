using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Specifies the portion of a document to apply a report to.
    /// </summary>
    public sealed class ReportScope : IEquatable<ReportScope>
    {
        private IEnumerable<int> rows;
        private IEnumerable<int> columns;

        private HashSet<Guid> sheetIds;
        private int sheetCount;

        /// <summary>
        /// Additionally restrict the report scope to a set of rows, for instance to preview the report for a single
        /// line in the report. Values in rows belonging to other sheets will be ignored.
        /// </summary>
        /// <remarks>A single sheet must be included as well. Column restrictions cannot be combined with rows.</remarks>
        /// <exception cref="InvalidOperationException">Attempting to combine rows with
        /// columns or indicate rows for multiple sheets. </exception>
        public IEnumerable<int> Rows
        {
            get => this.rows;
            set
            {
                // Rows and columns are mutually exclusive. Setting a value, including null, throws
                // once the other side is non-null.
                if (this.columns is object)
                {
                    throw new InvalidOperationException("This context is already restricted to a set of sheets or " +
                        "columns. The context can only be restricted to either a set of rows OR a set of columns.");
                }
                // Limited to at most one sheet; a count of zero (all sheets) is allowed here.
                if (this.sheetCount > 1)
                {
                    throw new InvalidOperationException("This context contains multiple sheets. " +
                        "Row restrictions can only be used with a single sheet.");
                }

                this.rows = value;
            }
        }

        /// <summary>
        /// Additionally restrict the report scope to a set of columns, for instance to preview the report for a single
        /// period in the report. Values in columns belonging to other sheets will be ignored.
        /// </summary>
        /// <remarks>A single sheet must be included as well. Row restrictions cannot be combined with columns.</remarks>
        /// <exception cref="InvalidOperationException">Attempting to combine columns with
        /// rows or indicate columns for multiple sheets</exception>
        public IEnumerable<int> Columns
        {
            get => this.columns;
            set
            {
                if (this.rows is object)
                {
                    throw new InvalidOperationException("This context is already restricted to a set of sheets or " +
                        "rows. The context can only be restricted to either a set of rows OR a set of columns.");
                }
                if (sheetCount > 1)
                {
                    throw new InvalidOperationException("This context contains multiple sheets. " +
                        "Column restrictions can only be used with a single sheet.");
                }

                this.columns = value;
            }
        }

        /// <summary>
        /// The sheets to restrict the data generation to. Empty indicates all sheets should be processed. If rows or
        /// columns are restricted, only the first sheet in this list will be processed.
        /// </summary>
        public IEnumerable<Guid> SheetIds
        {
            get => sheetIds;
            set
            {
                // convert to hashset in case there are duplicate ids for whatever reason
                HashSet<Guid> hashSet = value is null ? null : new HashSet<Guid>(value);
                int count = hashSet?.Count ?? 0;

                // Enforced from this side as well, so the single-sheet rule holds whichever
                // property is set first.
                if ((rows != null || columns != null) && count > 1)
                {
                    throw new InvalidOperationException("This context is already restricted to a set of rows or " +
                        "columns. For a context that's restricted to rows or columns, " +
                        "only a single sheet can be included.");
                }

                this.sheetIds = hashSet;
                this.sheetCount = count;
            }
        }

        /// <summary>
        /// Indicates the size of a report being processed, to differentiate between partial generation or a full one.
        /// </summary>
        public bool IsPartialScope => rows != null || columns != null;

        /// <summary>
        /// Indicates that the report scope will contain all sheets.  
        /// </summary>
        public bool IsAllSheets => this.sheetCount == 0;

        /// <summary>
        /// Specifies whether this report scope contains the given sheet.
        /// </summary>
        public bool ContainsSheet(Guid sheetId) => this.sheetCount == 0 || this.sheetIds.Contains(sheetId);

        public override bool Equals(object obj)
        {
            return Equals(obj as ReportScope);
        }

        public bool Equals(ReportScope other)
        {
            // Sheet ids are compared as HashSet sequences, so the result depends on enumeration
            // order, not on set equality.
            return this == other ||
                other != null &&
                SequenceEquals(this.rows, other.rows) &&
                SequenceEquals(this.columns, other.columns) &&
                SequenceEquals(this.sheetIds, other.sheetIds);
        }

        private static bool SequenceEquals<T>(IEnumerable<T> sequence1, IEnumerable<T> sequence2)
        {
            // Reference-equal sequences, including two nulls, are equal; a null sequence never
            // equals a non-null one, even an empty one.
            if (sequence1 == sequence2)
            {
                return true;
            }
            else if (sequence1 == null)
            {
                return sequence2 == null;
            }
            else
            {
                return sequence2 != null && sequence1.SequenceEqual(sequence2);
            }
        }

        public override int GetHashCode() =>
            GeneralUtility.CombineHashCodes(this.rows, this.columns, this.sheetIds);
    }
}
