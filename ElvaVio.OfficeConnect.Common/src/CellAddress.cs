using System;
using System.Globalization;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// The one-based address of a cell, a whole row (column 0) or a whole column (row 0) in a sheet.
    /// Row 0 and column 0 together make the empty address, which is also the default value.
    /// </summary>
    [Serializable]
    public struct CellAddress : IEquatable<CellAddress>, IComparable<CellAddress>, IComparable
    {
        /// <summary>
        /// The address of no cell.
        /// </summary>
        public static readonly CellAddress Empty = new CellAddress(0, 0);

        public CellAddress(int row, int column)
        {
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Row and column have setters so that the address can be written as XML.
        /// </summary>
        public int Row { get; set; }

        public int Column { get; set; }

        public bool IsEmpty => Row == 0 && Column == 0;

        /// <summary>
        /// The address names a whole row.
        /// </summary>
        public bool IsRow => Row > 0 && Column == 0;

        /// <summary>
        /// The address names a whole column.
        /// </summary>
        public bool IsColumn => Column > 0 && Row == 0;

        /// <summary>
        /// Tells whether <paramref name="next"/> directly follows this address: the next row in the
        /// same column, or the next column in the same row.
        /// </summary>
        public bool IsContiguous(CellAddress next)
        {
            return (next.Column == Column && next.Row == Row + 1) ||
                   (next.Row == Row && next.Column == Column + 1);
        }

        public CellAddress DeepClone()
        {
            return new CellAddress(Row, Column);
        }

        /// <summary>
        /// Orders by row, then by column.
        /// </summary>
        public int CompareTo(CellAddress other)
        {
            int result = Row.CompareTo(other.Row);
            return result != 0 ? result : Column.CompareTo(other.Column);
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            if (!(obj is CellAddress))
                throw new ArgumentException("Value must be a CellAddress.", nameof(obj));

            return CompareTo((CellAddress)obj);
        }

        public bool Equals(CellAddress other)
        {
            return Row == other.Row && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            return obj is CellAddress other && Equals(other);
        }

        public override int GetHashCode()
        {
            return unchecked((Row * 397) ^ Column);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "R{0}C{1}", Row, Column);
        }

        public static bool operator ==(CellAddress left, CellAddress right) => left.Equals(right);

        public static bool operator !=(CellAddress left, CellAddress right) => !left.Equals(right);

        public static bool operator <(CellAddress left, CellAddress right) => left.CompareTo(right) < 0;

        public static bool operator >(CellAddress left, CellAddress right) => left.CompareTo(right) > 0;

        public static bool operator <=(CellAddress left, CellAddress right) => left.CompareTo(right) <= 0;

        public static bool operator >=(CellAddress left, CellAddress right) => left.CompareTo(right) >= 0;
    }
}
