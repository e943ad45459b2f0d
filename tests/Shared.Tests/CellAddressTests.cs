using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace Shared.Tests
{
    public class CellAddressTests
    {
        [Fact]
        public void AddressesSortByRowThenColumn_AndWorkAsKeys()
        {
            var addresses = new[] { new CellAddress(2, 1), new CellAddress(1, 5), new CellAddress(1, 2) };
            // Rows compare first: (1, 5) sorts before (2, 1) even though its column is larger.
            Assert.Equal(new[] { new CellAddress(1, 2), new CellAddress(1, 5), new CellAddress(2, 1) }, addresses.OrderBy(a => a));

            var lookup = new Dictionary<CellAddress, string> { [new CellAddress(3, 4)] = "x" };
            Assert.Equal("x", lookup[new CellAddress(3, 4)]);
            Assert.True(default(CellAddress) == CellAddress.Empty && CellAddress.Empty.IsEmpty);
            // A zero column marks a whole row and a zero row a whole column; a cell with both set
            // is neither.
            Assert.True(new CellAddress(7, 0).IsRow && new CellAddress(0, 7).IsColumn && !new CellAddress(7, 7).IsRow);
        }

        [Theory]
        [InlineData(true, 5, 3, 4)]   // rows in any order
        [InlineData(false, 3, 5)]     // a gap
        [InlineData(false, 3, 3)]     // the same row twice
        [InlineData(true, 8)]
        public void AreContiguous_TellsWhetherRowsFormOneRun(bool expected, params int[] rows)
        {
            Assert.Equal(expected, rows.Select(r => new CellAddress(r, 0)).AreContiguous());
        }
    }
}
