using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using Xunit;

namespace Locations.Tests
{
    public class CellReferenceLocationManagerTests
    {
        private const string Book = "Book1.xlsx";
        private static readonly Guid SheetKey = Guid.NewGuid();
        private readonly MemoryCellReferenceDataSource source = new MemoryCellReferenceDataSource();
        private readonly CellReferenceLocationManager manager;

        public CellReferenceLocationManagerTests()
        {
            manager = new CellReferenceLocationManager(source);
            LocationManager.Instance = manager;
        }

        private static ILocationInfo Info(int row, int column) => LocationHelper.GetLocationInfo(Book, SheetKey, new CellAddress(row, column));

        private Location Find(Location location) => manager.GetLocation(LocationHelper.GetLocationInfo(Book, SheetKey, location.LocationInfo));

        [Fact]
        public void RowsColumnsAndCellsAreCreatedInInputOrderAndFoundAgain()
        {
            var existingRow = LocationHelper.CreateLocation(Info(2, 0));

            var locations = manager.GetLocations(new[] { Info(0, 3), Info(2, 0), Info(4, 5) }, true).ToList();

            Assert.Equal(new[] { LocationType.Column, LocationType.Row, LocationType.Cell }, locations.Select(l => l.GetCellType()).ToArray());
            Assert.Equal(existingRow, locations[1]);
            Assert.DoesNotContain(locations, l => ((CellReferenceLocation)l).Key == 0);
            Assert.Equal(locations[2], LocationHelper.GetLocation(Book, SheetKey, 4, 5));
            Assert.True(manager.ContainsLocation(new[] { Info(0, 3) }));
        }

        [Fact]
        public void RemovedReferencesAreGoneAndOtherLocationsAreRefused()
        {
            var first = manager.GetLocation(Info(1, 1), true);
            var second = manager.GetLocation(Info(2, 0), true);

            manager.RemoveLocations(new[] { first, second });

            Assert.False(manager.ContainsLocation(new[] { Info(1, 1), Info(2, 0) }));
            Assert.True(Find(first).GetCellAddress().IsEmpty);
            Assert.Throws<ArgumentException>(() => manager.RemoveLocation(new SheetLocation(new SheetLocationInfo(new SheetInfo(SheetKey), Book))));
        }
    }
}
