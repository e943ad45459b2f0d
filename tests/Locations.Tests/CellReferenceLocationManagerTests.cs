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
        public void ReferencesFollowInsertedRowsAndGoWithDeletedOnes()
        {
            var row = manager.GetLocation(Info(5, 0), true);
            var cell = manager.GetLocation(Info(8, 2), true);
            var changedBooks = new List<string>();
            manager.LocationsChanged += (s, e) => changedBooks.Add(((SpreadsheetLocationsChangedEventArgs)e).BookName);

            source.InsertRows(Book, SheetKey, 3, 2);
            Assert.Equal(new CellAddress(7, 0), Find(row).GetCellAddress());
            Assert.Equal(new[] { Book }, changedBooks);

            source.DeleteRows(Book, SheetKey, 7, 1);
            Assert.True(Find(row).GetCellAddress().IsEmpty);
            Assert.Equal(new CellAddress(9, 2), Find(cell).GetCellAddress());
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

        [Fact]
        public void CachedLookUpsTakeTheFirstOfDuplicateEntriesAndReportTheRestOnce()
        {
            source.AddRaw(Book, SheetKey, 1, new CellAddress(4, 0));
            source.AddRaw(Book, SheetKey, 2, new CellAddress(4, 0));
            var duplicates = new List<ILocationInfo>();
            manager.DuplicateLocationsFound += (s, e) => duplicates.AddRange(e.DuplicateLocations);

            var cache = manager.CreateCache();
            var first = manager.GetLocation(Info(4, 0), cache);
            var second = manager.GetLocation(Info(4, 0), cache);

            Assert.Equal(1, ((CellReferenceLocation)first).Key);
            Assert.Equal(first, second);
            Assert.Equal(2, ((CellReferenceLocationInfo)Assert.Single(duplicates)).Key);
        }
    }
}
