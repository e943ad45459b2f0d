using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace Locations.Tests
{
    /// <summary>
    /// Test data source: keeps cell references per book, sheet and category in memory, and moves
    /// them when rows are inserted, as the formulas on Excel's hidden sheet do.
    /// </summary>
    internal sealed class MemoryCellReferenceDataSource : ICellReferenceInfoDataSource
    {
        private sealed class Entry
        {
            public string Book;
            public Guid SheetKey;
            public LocationCategory Category;
            public int Key;
            public CellAddress Address;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private int lastKey;

        public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        public void InsertRows(string book, Guid sheetKey, int row, int count)
        {
            foreach (var e in Entries(book, sheetKey).Where(e => e.Address.Row >= row))
            {
                e.Address = new CellAddress(e.Address.Row + count, e.Address.Column);
            }

            CellReferencesChanged?.Invoke(this, new CellReferencesChangedEventArgs(book));
        }

        private IEnumerable<Entry> Entries(string book, Guid sheetKey) => entries.Where(e => e.Book == book && e.SheetKey == sheetKey);

        private IEnumerable<Entry> Entries(string book, SheetInfo sheetInfo, LocationCategory category) =>
            Entries(book, sheetInfo.SheetKey).Where(e => e.Category == category);

        private static CellReferenceLocationInfo ToInfo(Entry e, SheetInfo sheetInfo) =>
            new CellReferenceLocationInfo(e.Key, LocationHelper.GetTargetLocationInfo(e.Book, sheetInfo, e.Address, e.Category));

        public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo) =>
            GetLocationInfoCollection(bookName, sheetInfo, LocationInfo.DefaultLocationCategory);

        public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
        {
            var collection = new CellReferenceLocationInfoCollection();
            foreach (var e in Entries(bookName, sheetInfo, cellCategory))
            {
                if (collection.Contains(e.Key) || collection.Contains(e.Address))
                {
                    collection.AddDuplicateLocation(ToInfo(e, sheetInfo));
                }
                else
                {
                    collection.Add(ToInfo(e, sheetInfo));
                }
            }

            return collection;
        }

        public CellReferenceLocationInfo AddLocation(CellReferenceLocationInfo locationInfo) => AddLocations(new[] { locationInfo }).Single();

        public IEnumerable<CellReferenceLocationInfo> AddLocations(IEnumerable<CellReferenceLocationInfo> locationInfo) =>
            AddLocations(locationInfo.Select(l => new CreateCellReferenceArguments<int>(l))).Select(a => a.LocationInfo).ToList();

        public IEnumerable<CreateCellReferenceArguments<T>> AddLocations<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
        {
            var added = new List<CreateCellReferenceArguments<T>>();
            foreach (var item in locationInfo)
            {
                var cell = item.LocationInfo.CellLocationInfo;
                entries.Add(new Entry
                {
                    Book = cell.BookLocationInfo.BookName,
                    SheetKey = cell.SheetLocationInfo.SheetInfo.SheetKey,
                    Category = cell.Category,
                    Key = ++lastKey,
                    Address = cell.CellAddress
                });
                item.LocationInfo = new CellReferenceLocationInfo(lastKey, cell);
                added.Add(item);
            }

            return added;
        }

        public void DeleteLocation(CellReferenceLocationInfo locationInfo) => DeleteLocations(new[] { locationInfo });

        public void DeleteLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            var keys = new HashSet<int>(locationInfo.Select(l => l.Key));
            entries.RemoveAll(e => keys.Contains(e.Key));
        }

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress) =>
            GetLocation(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory);

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key) =>
            GetLocation(bookName, sheetInfo, key, LocationInfo.DefaultLocationCategory);

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
        {
            var e = Entries(bookName, sheetInfo, cellCategory).FirstOrDefault(x => x.Address == cellAddress);
            return e == null ? null : ToInfo(e, sheetInfo);
        }

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
        {
            var e = Entries(bookName, sheetInfo, cellCategory).FirstOrDefault(x => x.Key == key);
            return e == null ? null : ToInfo(e, sheetInfo);
        }

        public bool ContainsLocation(CellReferenceLocationInfo locationInfo)
        {
            var cell = locationInfo.CellLocationInfo;
            return GetLocation(cell.BookLocationInfo.BookName, cell.SheetLocationInfo.SheetInfo, cell.CellAddress, cell.Category) != null;
        }

        public void CleanUp(string bookName) => entries.RemoveAll(e => e.Book == bookName);
    }
}
