using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// This class describes the results for a single cell in a calc
    /// </summary>
    public class CellResult : IComparable, ICloneable
    {
        private readonly decimal cellValue;
        private readonly CellResultStringValue cellResultStringValue;
        private readonly bool isNull;
        private ElvaVio.OfficeConnect.Common.CellAddress cellAddress;

        /// <summary>
        /// The row and column live inside cellAddress, so the constructors set them through these
        /// setters.
        /// </summary>
        [XmlIgnore]
        internal int RowId { get => cellAddress.Row;
            private set => cellAddress.Row = value;
        }

        [XmlIgnore]
        internal int ColumnId { get => cellAddress.Column;
            private set => cellAddress.Column = value;
        }

        private CellResult(CellResult copy)
        {
            this.cellAddress = copy.cellAddress;
            this.cellValue = copy.cellValue;
            this.isNull = copy.isNull;
            this.cellResultStringValue = Utilities.GetClone(copy.cellResultStringValue);
        }

        /// <summary>
        /// No string value is set, and isNull defaults to false.
        /// </summary>
        public CellResult(int columnId, int rowId, decimal cellValue)
        {
            ColumnId = columnId;
            RowId = rowId;
            this.cellValue = cellValue;
        }

        public CellResult(int columnId, int rowId, decimal cellValue, bool isNull)
        {
            ColumnId = columnId;
            RowId = rowId;
            this.cellValue = cellValue;
            this.isNull = isNull;
        }

        #region Implementation of IComparable

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates 
        /// whether the current instance precedes, follows, or occurs in the same position in the sort order 
        /// as the other object.
        /// </summary>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. 
        /// The return value has these meanings: Less than zero means this instance precedes obj in the sort order. 
        /// Zero means this instance occurs in the same position in the sort order as obj. 
        /// Greater than zero means this instance follows obj in the sort order. 
        /// </returns>
        /// <param name="obj">An object to compare with this instance.</param>
        public int CompareTo(object obj)
        {
            // Orders by row and then by column. A null or non-CellResult argument throws
            // NullReferenceException.
            var other = obj as CellResult;
            var result = RowId.CompareTo(other.RowId);
            return result != 0 ? result : ColumnId.CompareTo(other.ColumnId);
        }

        #endregion

        public override bool Equals(object obj)
        {
            var target = obj as CellResult;
            if (target == null)
                return false;

            if (!cellAddress.Equals(target.cellAddress))
                return false;

            if (isNull != target.isNull)
                return false;

            if (cellValue != target.cellValue)
                return false;

            if (!Utilities.CheckEquals(cellResultStringValue, target.cellResultStringValue))
                return false;

            return true;
        }

        /// <summary>
        /// GetHashCode is based on reference identity, so equal results can hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            var val = cellAddress.ToString() ;
            // Null cells print "no data" instead of the stored decimal, which is usually 0.
            if (isNull)
                val += "\t" + "no data";
            else val += "\t" + cellValue.ToString(CultureInfo.CurrentCulture);

            return val;
        }


        #region Implementation of ICloneable

        public object Clone()
        {
            return new CellResult(this);
        }
        #endregion
    }
}
