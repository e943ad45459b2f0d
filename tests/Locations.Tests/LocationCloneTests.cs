/*
 * Checks that deep clones of row and column locations, built through LocationFactory, compare
 * equal to their sources and keep the book name.
 */
using System;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

namespace Locations.Tests
{
    public class LocationCloneTests
    {
        [Fact]
        public void RowAndColumnClonesKeepTheBookNameAndTheCategory()
        {
            var sheetInfo = new SheetInfo(Guid.NewGuid());
            foreach (var location in new[]
            {
                LocationFactory.Create(new RowLocationInfo(5, sheetInfo, "Book1.xlsx", LocationInfo.SuppressionCategory)),
                LocationFactory.Create(new ColumnLocationInfo(3, sheetInfo, "Book1.xlsx", LocationInfo.SuppressionCategory)),
            })
            {
                var clone = location.DeepClone();

                Assert.Equal(location, clone);
                // The null-conditional turns a clone without book info into a failed comparison
                // rather than a null reference exception.
                Assert.Equal("Book1.xlsx", ((CellLocationInfo)clone.LocationInfo).BookLocationInfo?.BookName);
            }
        }
    }
}
