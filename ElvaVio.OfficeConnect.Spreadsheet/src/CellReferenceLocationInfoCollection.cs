using System;
using System.Collections;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// The cell references of one sheet and category, found by key or by address. Entries that
    /// repeat a key or an address are kept apart as duplicates.
    /// </summary>
    public class CellReferenceLocationInfoCollection : IEnumerable<CellReferenceLocationInfo>
    {
        private readonly Dictionary<int, CellReferenceLocationInfo> byKey = new Dictionary<int, CellReferenceLocationInfo>();
        private readonly Dictionary<CellAddress, CellReferenceLocationInfo> byAddress = new Dictionary<CellAddress, CellReferenceLocationInfo>();
        private readonly List<CellReferenceLocationInfo> duplicateLocations = new List<CellReferenceLocationInfo>();

        public int Count => byKey.Count;

        public IEnumerable<CellReferenceLocationInfo> DuplicateLocations => duplicateLocations;

        public bool HasDuplicateLocations => duplicateLocations.Count > 0;

        /// <summary>
        /// Adds a reference; throws when its key or address is already held.
        /// </summary>
        public void Add(CellReferenceLocationInfo locationInfo)
        {
            if (locationInfo == null) throw new ArgumentNullException(nameof(locationInfo));

            var cellAddress = locationInfo.CellLocationInfo.CellAddress;
            if (byKey.ContainsKey(locationInfo.Key) || byAddress.ContainsKey(cellAddress))
            {
                throw new ArgumentException("A cell reference with the same key or address already exists.", nameof(locationInfo));
            }

            byKey.Add(locationInfo.Key, locationInfo);
            byAddress.Add(cellAddress, locationInfo);
        }

        public void AddDuplicateLocation(CellReferenceLocationInfo locationInfo)
        {
            duplicateLocations.Add(locationInfo ?? throw new ArgumentNullException(nameof(locationInfo)));
        }

        public bool Contains(int key) => byKey.ContainsKey(key);

        public bool Contains(CellAddress cellAddress) => byAddress.ContainsKey(cellAddress);

        /// <summary>
        /// Gets the reference with <paramref name="key"/>; null when there is none.
        /// </summary>
        public CellReferenceLocationInfo GetItem(int key)
        {
            return byKey.TryGetValue(key, out var item) ? item : null;
        }

        /// <summary>
        /// Gets the reference to <paramref name="cellAddress"/>; null when there is none.
        /// </summary>
        public CellReferenceLocationInfo GetItem(CellAddress cellAddress)
        {
            return byAddress.TryGetValue(cellAddress, out var item) ? item : null;
        }

        public IEnumerator<CellReferenceLocationInfo> GetEnumerator() => byKey.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
