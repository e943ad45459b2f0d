using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Location caches of a document, one per sheet id.
    /// </summary>
    public class LocationCacheCollection
    {
        private readonly Dictionary<Guid, ILocationCache> caches = new Dictionary<Guid, ILocationCache>();

        /// <summary>
        /// Adds or replaces the cache of a sheet.
        /// </summary>
        public void AddCache(Guid sheetId, ILocationCache cache)
        {
            caches[sheetId] = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Gets the cache of a sheet; null when the sheet has none.
        /// </summary>
        public ILocationCache GetCache(Guid sheetId)
        {
            return caches.TryGetValue(sheetId, out var cache) ? cache : null;
        }

        /// <summary>
        /// Clears every cache and removes them all.
        /// </summary>
        public void Clear()
        {
            foreach (var cache in caches.Values)
            {
                cache.Clear();
            }

            caches.Clear();
        }
    }
}
