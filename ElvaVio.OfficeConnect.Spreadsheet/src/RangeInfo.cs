/*
 * Describes a rectangular block of spreadsheet cells by inclusive start and end row and column
 * numbers, and the constructor rejects a start greater than its end. Sizes, membership tests and
 * equality are all derived from those four bounds, and the empty check relies on equality.
 */
namespace ElvaVio.OfficeConnect.Spreadsheet
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{DebuggerDisplay, nq}")]
    public struct RangeInfo : IEquatable<RangeInfo>
    {
        /// <summary>
        /// Left at its default value, so all four bounds are zero; any range built as (0, 0, 0, 0)
        /// also reports IsEmpty.
        /// </summary>
        public static readonly RangeInfo Empty;

        public int StartRow { get; }

        public int StartColumn { get; }

        public int EndRow { get; }

        public int EndColumn { get; }

        /// <summary>
        /// Bounds are inclusive: rows 2 to 5 give 5 - 2 + 1 = 4 rows.
        /// </summary>
        public int RowCount => EndRow - StartRow + 1;

        public int ColumnCount => EndColumn - StartColumn + 1;

        public int CellCount => RowCount * ColumnCount;

        public bool IsEmpty => this == Empty;

        private string DebuggerDisplay => FormattableString.Invariant($"RangeInfo: ({StartRow}, {StartColumn}, {EndRow}, {EndColumn})");

        public RangeInfo(int startRow, int startColumn, int endRow, int endColumn)
        {
            // An equal start and end is allowed and describes a single row or column; negative
            // numbers are not rejected.
            if (startRow > endRow)
            {
                throw new ArgumentOutOfRangeException(nameof(startRow), "Row start number can't be greater than the end");
            }

            if (startColumn > endColumn)
            {
                throw new ArgumentOutOfRangeException(nameof(startColumn), $"Column start number can't be greater than the end.");
            }

            this.StartRow = startRow;
            this.StartColumn = startColumn;
            this.EndRow = endRow;
            this.EndColumn = endColumn;
        }

        public bool IsInRange(CellAddress cellAddress) => this.IsInRange(cellAddress.Row, cellAddress.Column);

        /// <summary>
        /// Every bound is inclusive, so cells on the edges count as inside.
        /// </summary>
        public bool IsInRange(int row, int column)
            => row >= StartRow && column >= StartColumn && row <= EndRow && column <= EndColumn;

        public override bool Equals(object obj)
        {
            // Null or any other type yields false before the unboxing cast.
            if (!(obj is RangeInfo))
            {
                return false;
            }

            return Equals((RangeInfo)obj);
        }

        public bool Equals(RangeInfo other) => StartRow == other.StartRow && StartColumn == other.StartColumn && EndRow == other.EndRow && EndColumn == other.EndColumn;

        /// <summary>
        /// Hashes the same four fields that Equals compares, so equal ranges get equal hash codes.
        /// </summary>
        public override int GetHashCode() => GeneralUtility.CombineHashCodes(StartRow, StartColumn, EndRow, EndColumn);

        public static bool operator ==(RangeInfo left, RangeInfo right) => left.Equals(right);

        public static bool operator !=(RangeInfo left, RangeInfo right) => !left.Equals(right);
    }
}
