/*
 * Holds cell value items for one rectangular range in a jagged array indexed from the range's
 * start row and column. A private indexer does the offset arithmetic, allocates row arrays on
 * first write, and keeps Count in step with the number of non-null cells. The public members check
 * the range first, then read or write through that indexer. Enumeration returns items row by row
 * and left to right, skipping empty cells.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public class CellValueItemCollection : IEnumerable<CellValueItem>
    {
        /// <summary>
        /// The outer array has one slot per row in the range; a row's inner array stays null until
        /// a cell in that row is set.
        /// </summary>
        CellValueItem[][] cellValues;

        public RangeInfo RangeInfo { get; }

        public int Count { get; private set; }

        /// <summary>
        /// Does no range check of its own; every caller checks IsInRange first, because an
        /// out-of-range address would index outside the arrays.
        /// </summary>
        private CellValueItem this[int row, int column]
        {
            get
            {
                // Example: with a start of row 5 and column 3, cell (7, 4) maps to
                // cellValues[2][1].
                var index = row - RangeInfo.StartRow;
                if (cellValues[index] == null)
                {
                    return null;
                }
                return cellValues[index][column - RangeInfo.StartColumn];
            }
            set
            {
                var rowIndex = row - RangeInfo.StartRow;
                var columnIndex = column - RangeInfo.StartColumn;
                if (cellValues[rowIndex] == null)
                {
                    // Setting null on a row that was never allocated still allocates it; Count is
                    // not changed in that case.
                    cellValues[rowIndex] = new CellValueItem[RangeInfo.ColumnCount];
                }

                // Count only changes when a cell goes from empty to filled or from filled to
                // empty; replacing one item with another leaves it unchanged.
                bool hadOriginalValue = cellValues[rowIndex][columnIndex] != null;
                cellValues[rowIndex][columnIndex] = value;

                //If the original value was null then we are adding one, otherwise we are removing one
                if (hadOriginalValue)
                {
                    //If the property value is null then we are removing one from count because we are setting the value to null
                    if (value == null)
                    {
                        Count--;
                    }
                }
                else if (value != null)
                {
                    Count++;
                }
            }
        }

        public CellValueItemCollection(RangeInfo rangeInfo)
        {
            // An empty range is rejected, since the row count sizes the outer array.
            if (rangeInfo.IsEmpty) throw new ArgumentException("Value can't be empty.", nameof(rangeInfo));
            RangeInfo = rangeInfo;
            cellValues = new CellValueItem[rangeInfo.RowCount][];
        }

        #region public members
        /// <summary>
        /// Add a new cell value item to the location at the given row & column
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="item"></param>
        public void Add(int row, int column, CellValue item)
        {
            if(item == null) throw new ArgumentNullException(nameof(item));
            if(!RangeInfo.IsInRange(row, column))
            {
                throw new ArgumentOutOfRangeException(nameof(item), "Cell address is out of the range for this collection.");
            }

            // Add refuses to overwrite; use AddOrUpdate to replace an existing cell.
            if(this[row, column] != null) throw new ArgumentException("A cell value already exists at this row and column combination.", nameof(row));

            // The item's address is built from the row and column given here, so it always matches
            // its slot.
            this[row, column] = new CellValueItem(new CellAddress(row, column), item);
        }

        public void Add(CellValueItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (!RangeInfo.IsInRange(item.CellAddress.Row, item.CellAddress.Column))
            {
                throw new ArgumentOutOfRangeException(nameof(item), "Cell address is out of the range for this collection.");
            }

            // Items are placed by their own CellAddress, so two items with the same address cannot
            // both be added.
            if (this[item.CellAddress.Row, item.CellAddress.Column] != null) throw new ArgumentException("A cell value already exists at this row and column combination.");

            this[item.CellAddress.Row, item.CellAddress.Column] = item;
        }

        public void AddOrUpdate(CellValueItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (!RangeInfo.IsInRange(item.CellAddress.Row, item.CellAddress.Column))
            {
                throw new ArgumentOutOfRangeException(nameof(item), "Cell address is out of the range for this collection.");
            }

            // Replaces any existing item without error; Count only grows when the cell was empty.
            this[item.CellAddress.Row, item.CellAddress.Column] = item;
        }

        /// <summary>
        /// Null or empty input throws. Items are added one by one, so a duplicate or out-of-range
        /// item throws after the earlier ones have already been stored.
        /// </summary>
        public void AddRange(IEnumerable<CellValueItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(items));
            }

            foreach(var item in items)
            {
                Add(item);
            }
        }
        /// <summary>
        /// Returns the cell value item at the given row column combination
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public CellValue GetCellValue(int row, int column)
        {
            if(!RangeInfo.IsInRange(row, column))
            {
                throw new ArgumentOutOfRangeException(nameof(row), "The given row column combination is out of the range for this collection.");
            }
            // Returns null for an empty cell inside the range, and throws only when the address is
            // outside it.
            return this[row, column]?.CellValue;
        }

        public CellValueItem Get(int row, int column)
        {
            if (!RangeInfo.IsInRange(row, column))
            {
                throw new ArgumentOutOfRangeException(nameof(row), "The given row column combination is out of the range for this collection.");
            }
            return this[row, column];
        }
        /// <summary>
        /// If an entry is present at the given address then replace it otherwise add a new entry
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="item"></param>
        public void AddOrUpdate(int row, int column, CellValue item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (!RangeInfo.IsInRange(row, column))
            {
                throw new ArgumentOutOfRangeException(nameof(item), "Cell address is out of the range for this collection.");
            }

            this[row, column] = new CellValueItem(new CellAddress(row, column), item);
        }

        /// <summary>
        /// Remove the entry at the given position and return true if an entry was present at that position
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public bool RemoveAt(int row, int column)
        {
            if (!RangeInfo.IsInRange(row, column))
            {
                throw new ArgumentOutOfRangeException(nameof(row), "row and column combination is out of the range for this collection.");
            }

            // The old state is read before the cell is cleared, so the result tells whether
            // anything was removed and Count drops only in that case.
            var existingValue = this[row, column] != null;

            this[row, column] = null;

            return existingValue;
        }

        /// <summary>
        /// Clear all cell value items
        /// </summary>
        public void Clear()
        {
            // Replaces the whole outer array instead of clearing each row, so every row array is
            // dropped and allocated again on the next write.
            cellValues = new CellValueItem[RangeInfo.RowCount][];
            this.Count = 0;
        }
        #endregion

        #region Enumerator helpers

        public IEnumerator<CellValueItem> GetEnumerator()
        {
            
            // Walks rows and columns in order, so items come back sorted by row and then by
            // column, whatever order they were added in.
            for (int i = 0; i < RangeInfo.RowCount; i++)
            {
                var rowItems = cellValues[i];
                if (rowItems != null)
                {
                    for (int j = 0; j < RangeInfo.ColumnCount; j++)
                    {
                        var cellValueItem = rowItems[j];
                        if (cellValueItem != null)
                        {
                            yield return cellValueItem;
                        }
                    }
                }
            }
        }

        IEnumerator<CellValueItem> IEnumerable<CellValueItem>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
