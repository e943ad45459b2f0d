using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

namespace Locations.Tests
{
    public class CellValueTests
    {
        [Fact]
        public void BatchAggregatorSplitsTheRangeIntoRowBandsOfAboutTheBatchSize()
        {
            var aggregator = new CellValueItemBatchAggregator(1, 1, 100, 30, 1000);
            foreach (var row in new[] { 1, 34, 35, 100 })
            {
                aggregator.AddItem(new CellValueItem(new CellAddress(row, 2), new CellValue<int>(row)));
            }

            var batches = aggregator.GetCellValueItems().ToList();

            Assert.Equal(new[] { new RangeInfo(1, 1, 34, 30), new RangeInfo(35, 1, 68, 30), new RangeInfo(69, 1, 100, 30) }, batches.Select(b => b.RangeInfo));
            Assert.Equal(new[] { 2, 1, 1 }, batches.Select(b => b.Count));
        }

        [Fact]
        public void AggregatorBoundsTheItemsItWasGiven()
        {
            var aggregator = new CellValueItemAggregator();
            aggregator.AddItem(new CellValueItem(new CellAddress(3, 2), new CellValue<string>("a")));
            aggregator.AddItem(new CellValueItem(new CellAddress(5, 7), new CellValue<string>("b"), CellFormatting.Label));

            var collection = Assert.Single(aggregator.GetCellValueItems());

            Assert.Equal(new RangeInfo(3, 2, 5, 7), collection.RangeInfo);
            Assert.Equal("b", collection.GetCellValue(5, 7).GetValue<string>());
        }

        [Fact]
        public void RangeUpdaterWritesInChunksAndKeepsFilledCellsUnlessOverwriting()
        {
            var updater = new GridUpdater(4);
            updater.Grid[new CellAddress(1, 1)] = "kept";
            var values = new CellValueItemCollection(new RangeInfo(1, 1, 3, 3));
            for (int row = 1; row <= 3; row++)
            {
                for (int column = 1; column <= 3; column++)
                {
                    values.Add(row, column, new CellValue<object>(row * 10 + column));
                }
            }

            updater.Update(values);

            Assert.Equal(new[] { new RangeInfo(1, 1, 2, 2), new RangeInfo(1, 3, 2, 3), new RangeInfo(3, 1, 3, 2), new RangeInfo(3, 3, 3, 3) }, updater.Writes);
            Assert.Equal("kept", updater.Grid[new CellAddress(1, 1)]);
            Assert.Equal(33, updater.Grid[new CellAddress(3, 3)]);

            updater.Overwrite = true;
            updater.Update(values);
            Assert.Equal(11, updater.Grid[new CellAddress(1, 1)]);
        }

        /// <summary>
        /// Test sheet: a dictionary of cell values, recording each range written.
        /// </summary>
        private sealed class GridUpdater : RangeUpdater
        {
            public Dictionary<CellAddress, object> Grid { get; } = new Dictionary<CellAddress, object>();

            public List<RangeInfo> Writes { get; } = new List<RangeInfo>();

            public GridUpdater(int maxCellCount) : base(maxCellCount)
            {
            }

            protected override CellValueItemCollection GetCellValues(RangeInfo rangeInfo)
            {
                var values = new CellValueItemCollection(rangeInfo);
                foreach (var cell in Grid.Where(c => rangeInfo.IsInRange(c.Key)))
                {
                    values.Add(cell.Key.Row, cell.Key.Column, new CellValue<object>(cell.Value));
                }

                return values;
            }

            protected override void SetCellValues(CellValueItemCollection cellValues, IEnumerable<CellAddress> changedCellAddresses)
            {
                Writes.Add(cellValues.RangeInfo);
                foreach (var address in changedCellAddresses)
                {
                    Grid[address] = cellValues.GetCellValue(address.Row, address.Column).GetValue<object>();
                }
            }
        }
    }
}
