/*
 * Splits a fixed area into horizontal bands of full width, each sized to hold about batchCellCount
 * cells, and sorts added items into their band. A row-indexed array maps each row straight to its
 * band, so AddItem does no search. GetCellValueItems returns one collection for each band that
 * received items.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public class CellValueItemBatchAggregator : ICellValueItemAggregator
    {
        /// <summary>
        /// One list per band, keyed by the band's range; every band is created up front, so lookups
        /// by key always find an entry.
        /// </summary>
        readonly Dictionary<RangeInfo, List<CellValueItem>> cellValueItems = new Dictionary<RangeInfo, List<CellValueItem>>();
        /// <summary>
        /// Index is row minus minRow, and each slot holds the same RangeInfo instance that keys the
        /// band's list.
        /// </summary>
        private readonly RangeInfo[] rowToRangeMap;

        private int minRow;
        private int minColumn;
        private int maxRow;
        private int maxColumn;
        private readonly int rowCount;


        readonly int batchCellCount;

        public CellValueItemBatchAggregator(int minRow, int minColumn, int maxRow, int maxColumn, int batchCellCount)
        {
            this.batchCellCount = batchCellCount;
            this.minRow = minRow;
            this.minColumn = minColumn;
            this.maxRow = maxRow;
            this.maxColumn = maxColumn;
            // Equal min and max rows give one row; the map's length must equal the row span, or
            // FindRange indexes past its end.
            this.rowCount = (this.maxRow - this.minRow) <= 0 ? 1 : (this.maxRow - this.minRow) + 1;

            this.rowToRangeMap = new RangeInfo[rowCount];
            
            // Bands and the row map must exist before AddItem is called, so they are built here in
            // the constructor.
            CalculateBatches();
        }

        public void AddItem(CellValueItem cellValueItem)
        {
            if (cellValueItem == null)
            {
                throw new ArgumentNullException(nameof(cellValueItem));
            }

            // Only the row picks the band; the column is not checked until GetCellValueItems
            // builds the collection, where an out-of-range column throws.
            var range = this.FindRange(cellValueItem.CellAddress);
            cellValueItems[range].Add(cellValueItem);
        }

        public IEnumerable<CellValueItemCollection> GetCellValueItems()
        {
            if(cellValueItems.Count == 0)
            {
                yield return null;
            }

            foreach (var rangeCellValue in cellValueItems)
            {
                if (!rangeCellValue.Value.IsNullOrEmpty())
                {
                    var itemCollection = new CellValueItemCollection(rangeCellValue.Key);
                    itemCollection.AddRange(rangeCellValue.Value);

                    yield return itemCollection;
                }
            }
        }

        #region Private Methods

        private void CalculateBatches()
        {
            int columnCount = (maxColumn - minColumn) <= 0 ? 1 : (maxColumn - minColumn) + 1;
            int totalRowCount = (maxRow - minRow) <= 0 ? 1 : (maxRow - minRow) + 1;
            // The number of rows per band. For example, 1000 cells over 30 columns gives
            // ceil(33.3) = 34 rows.
            int rowCountInOneBatch = (int)Math.Ceiling((float)batchCellCount / columnCount);
            // Example: 100 rows at 34 rows per band gives ceil(2.94) = 3 bands, covering rows
            // 1-34, 35-68 and 69-100 when minRow is 1.
            int batchCount = (totalRowCount > rowCountInOneBatch) ? (int)Math.Ceiling((float)totalRowCount / rowCountInOneBatch) : 1;
            int startRow = minRow;
            int endRow = Math.Min(maxRow, startRow + rowCountInOneBatch - 1);

            int startColumn = minColumn;
            int endColumn = maxColumn;

            for (int i = 0; i < batchCount; i++)
            {
                var rangeInfo = new RangeInfo(startRow, startColumn, endRow, endColumn);
                cellValueItems.Add(rangeInfo, new List<CellValueItem>());

                PopulateMap(startRow, endRow, rangeInfo);
                // The clamps keep the next band's start and end rows within maxRow.
                startRow = endRow + 1;
                if (startRow > maxRow)
                {
                    startRow = maxRow;
                }

                endRow = startRow + rowCountInOneBatch - 1;
                if (endRow > maxRow)
                {
                    endRow = maxRow;
                }
            }
        }

        private RangeInfo FindRange(CellAddress address)
        {
            // A row outside minRow to maxRow indexes outside the array and throws
            // IndexOutOfRangeException.
            int index = address.Row - minRow;

            return rowToRangeMap[index];
        }

        private void PopulateMap(int startRow, int endRow, RangeInfo rangeInfo)
        {
            for (var row = startRow; row <= endRow; row++)
            {
                int index = row - minRow;
                rowToRangeMap[index] = rangeInfo;
            }
        }
        #endregion
    }
}
