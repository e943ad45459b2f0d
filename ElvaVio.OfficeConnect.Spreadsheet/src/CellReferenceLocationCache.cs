using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// The cell references read from the data source, per sheet key and category. Valid only
    /// while the data source is unchanged.
    /// </summary>
    public class CellReferenceLocationCache : ILocationCache
    {
        private readonly Dictionary<(Guid, LocationCategory), CellReferenceLocationInfoCollection> cache =
            new Dictionary<(Guid, LocationCategory), CellReferenceLocationInfoCollection>();

        /// <summary>
        /// Gets the references of a sheet and category; null when not read yet.
        /// </summary>
        public CellReferenceLocationInfoCollection GetCache(Guid sheetKey, LocationCategory category)
        {
            return cache.TryGetValue((sheetKey, category), out var collection) ? collection : null;
        }

        public void SetCache(Guid sheetKey, LocationCategory category, CellReferenceLocationInfoCollection collection)
        {
            cache[(sheetKey, category)] = collection ?? throw new ArgumentNullException(nameof(collection));
        }

        public void Clear()
        {
            cache.Clear();
        }
    }
}
