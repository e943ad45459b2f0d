/*
 * Collects cell value items into a single collection whose range is the bounding box of every
 * added address.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public class CellValueItemAggregator : ICellValueItemAggregator
    {
        /// <summary>
        /// Items are kept in the order they were added and only copied into a collection when
        /// GetCellValueItems is called.
        /// </summary>
        readonly List<CellValueItem> cellValueItems = new List<CellValueItem>();

        private int minRow;
        private int minColumn;
        private int maxRow;
        private int maxColumn;

        public void AddItem(CellValueItem cellValueItem)
        {
            if (cellValueItem == null)
            {
                throw new ArgumentNullException(nameof(cellValueItem));
            }
            // Zero means nothing has been added yet, so the first item sets each bound and later
            // items widen it.
            minRow = minRow == 0 ? cellValueItem.CellAddress.Row : Math.Min(minRow, cellValueItem.CellAddress.Row);
            minColumn = minColumn == 0 ? cellValueItem.CellAddress.Column : Math.Min(minColumn, cellValueItem.CellAddress.Column);
            maxRow = maxRow == 0 ? cellValueItem.CellAddress.Row : Math.Max(maxRow, cellValueItem.CellAddress.Row);
            maxColumn = maxColumn == 0 ? cellValueItem.CellAddress.Column : Math.Max(maxColumn, cellValueItem.CellAddress.Column);

            cellValueItems.Add(cellValueItem);
        }
        public IEnumerable<CellValueItemCollection> GetCellValueItems()
        {
            // Returns null rather than an empty sequence when no items were added.
            if (cellValueItems.Count == 0) return null;

            var itemCollection = new CellValueItemCollection(new RangeInfo(minRow, minColumn, maxRow, maxColumn));
            itemCollection.AddRange(cellValueItems);

            return new[] { itemCollection };
        }
    }
}
