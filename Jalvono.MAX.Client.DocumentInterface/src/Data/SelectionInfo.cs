/*
 * Wraps a RegionKey that holds either a cell address or a detail block key, and answers what kind
 * of Excel selection it stands for and how to describe it. Row and Column read straight through to
 * the key's cell address, with zero meaning a whole column or row. Equality and the IComparable
 * order both defer to RegionKey; the two nested sorters order by row then column instead, forward
 * or reversed.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    [Serializable]
    public class SelectionInfo : IComparable<SelectionInfo>
    {
        /// <summary>
        /// Starts as a new RegionKey so the constructors that take an address or block key have an
        /// instance to set it on.
        /// </summary>
        private RegionKey selectedRegion = new RegionKey();

        public SelectionInfo()
        {
        }

        public SelectionInfo(int row, int col)
            : this(new CellAddress(row, col))
        {
        }

        public SelectionInfo(CellAddress ca)
        {
            selectedRegion.MyCellAddress = ca;
        }

        public SelectionInfo(DetailBlockKey blockKey)
        {
            selectedRegion.MyBlockKey = blockKey;
        }

        public SelectionInfo(RegionKey regionKey)
        {
            selectedRegion = regionKey;
        }

        public RegionKey TheRegion
        {
            get { return selectedRegion; }
        }

        public CellAddress Address
        {
            get { return selectedRegion.MyCellAddress; }
            set { selectedRegion.MyCellAddress = value; }
        }
        public DetailBlockKey BlockKey
        {
            get { return (DetailBlockKey) selectedRegion.MyBlockKey; }
            set { selectedRegion.MyBlockKey = value; }
        }

        public int Row
        {
            get { return selectedRegion.MyCellAddress.Row; }
        }

        public int Column
        {
            get { return selectedRegion.MyCellAddress.Column; }
        }

        public RegionType MyRegionType
        {
            get { return selectedRegion.MyRegionType; }
        }

        #region Excel functionality

        /// <summary>
        /// Checked in order: a block key with a noteblock id counts as a cell; then row and column
        /// both zero is the whole Book, row zero alone a column, column zero alone a row, and
        /// anything else a cell. E.g. (0,3) is Col and (7,0) is Row.
        /// </summary>
        public ExcelSelection MyExcelSelection
        {
            get
            {
                if (BlockKey != null && BlockKey.NoteblockId != string.Empty)
                {
                    return ExcelSelection.Cell;
                }

                if (Address.Row == 0 && Address.Column == 0)
                {
                    return ExcelSelection.Folio;
                }
                if (Address.Row == 0)
                {
                    return ExcelSelection.Col;
                }
                if (Address.Column == 0)
                {
                    return ExcelSelection.Row;
                }
                return ExcelSelection.Cell;
            }
        }

        /// <summary>
        /// Returns a friendly description for the Excel selection (row, column, cell) being made...
        /// </summary>
        /// <returns></returns>
        public string GetExcelSelectionDescription()
        {
            // Dollar signs are stripped, and the Col and Row cases keep only the text before any
            // colon. Column 3 with row 0 gives address C and so Column C; row 7 with column 0
            // gives 7 and so Row 7.
            var excelAddress = MarkupDisplay.GetExcelAddress(Row, Column).Replace("$", string.Empty);

            // Only Range regions are described by address; a Noteblock region shows its block id,
            // and any other region type is reported as invalid.
            if (selectedRegion.MyRegionType == RegionType.Range)
            {
                switch (MyExcelSelection)
                {
                    case ExcelSelection.Cell:
                        return String.Format("Cell {0}", excelAddress);

                    case ExcelSelection.Col:
                        var cols = excelAddress.Split(':');
                        return String.Format("Column {0}", cols[0]);

                    case ExcelSelection.Folio:
                        return String.Format("Book");

                    case ExcelSelection.Row:
                        var rows = excelAddress.Split(':');
                        return String.Format("Row {0}", rows[0]);
                    default:
                        return "Invalid Excel Range";

                }

            }
            else if (selectedRegion.MyRegionType == RegionType.Noteblock)
            {
                return String.Format("Noteblock: {0}", selectedRegion.MyBlockKey.NoteblockId);
            }

            return "Invalid Selection";
        }

        public string GetExcelAddress()
        {
            return MarkupDisplay.GetExcelAddress(Row, Column);
        }

        /// <summary>
        /// Unlike GetExcelAddress, a whole row or column comes back as a range such as 7:7 or C:C.
        /// </summary>
        public string GetExcelSingleCellAddress()
        {
            return MarkupDisplay.GetExcelSingleCellAddress(Row, Column);
        }

        #endregion Excel functionality

        #region Equal

        /// <summary>
        /// Equal when the wrapped RegionKeys are equal; the cast throws for other types and a null
        /// argument throws on the field access.
        /// </summary>
        public override bool Equals(object obj)
        {
            SelectionInfo casted = (SelectionInfo)obj;

            if (!this.selectedRegion.Equals(casted.selectedRegion))
                return false;

            //have our own logic.
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion Equal

        #region Comparable

        public int CompareTo(SelectionInfo other)
        {
            return selectedRegion.CompareTo(other.selectedRegion);
        }

        #region IComparer
        //Compare both row and column if row equal then column.
        public sealed class ForwardRangeSorter : IComparer<SelectionInfo>
        {
            /// <summary>
            /// Row first, column as tie-break: (2,5) sorts before (3,1), and (2,1) before (2,5).
            /// </summary>
            public int Compare(SelectionInfo x, SelectionInfo y)
            {
                int result = x.Row.CompareTo(y.Row);
                if (result == 0)
                    result = x.Column.CompareTo(y.Column);
                return result;
            }
        }

        public sealed class ReverseRangeSorter : IComparer<SelectionInfo>
        {
            public int Compare(SelectionInfo x, SelectionInfo y)
            {
                // Arguments are swapped to give the exact reverse of ForwardRangeSorter, so (3,1)
                // comes before (2,5).
                int result = y.Row.CompareTo(x.Row);
                if (result == 0)
                    result = y.Column.CompareTo(x.Column);
                return result;
            }
        }
        #endregion IComparer

        #endregion Comparable
    }
}
