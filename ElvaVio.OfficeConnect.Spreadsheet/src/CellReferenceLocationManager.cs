/*
 * Stores and finds cell-reference locations through an ICellReferenceInfoDataSource, which holds
 * every read, add and delete. A lookup goes through GetLocationFromDataSource, either straight to
 * the data source or through a cache of one collection per sheet and category. The batch methods
 * look up every item first, gather those that came back empty, and create them all in one
 * AddLocations call. When the data source reports changed cell references, the change is raised
 * again as OnLocationsChanged for that book name.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public class CellReferenceLocationManager : SpreadsheetLocationManager
    {
        /// <summary>
        /// The only store this manager reads from and writes to; nothing is kept here except
        /// short-lived caches.
        /// </summary>
        readonly ICellReferenceInfoDataSource dataSource;

        public CellReferenceLocationManager(ICellReferenceInfoDataSource cellReferenceInfoDataSource) : base()
        {
            this.dataSource = cellReferenceInfoDataSource ?? throw new ArgumentNullException(nameof(cellReferenceInfoDataSource));
            // The subscription lasts for the life of the data source, and each change is raised
            // again with its book name.
            this.dataSource.CellReferencesChanged += (sender, e) =>
                {
                    OnLocationsChanged(e.BookName);
                    
                };
        }

        public override Location CreateLocation(ILocationInfo locationInfo)
        {
            // A single info is sent through the batch path with create set, so an existing
            // reference is returned if one is found, and a new one is added only when the lookup
            // comes back empty.
            var locations = GetLocations<Guid>(new CreateLocationArguments[] { new CreateLocationArguments(locationInfo) }, true);
            return locations?.SingleOrDefault()?.Location;
        }

        public override Location CreateLocation(ILocationInfo locationInfo, bool addToDataContainer)
        {
            if(!addToDataContainer)
            {
                // With addToDataContainer false nothing reaches the data source; the factory
                // builds the location from the info cast to LocationInfo.
                return LocationFactory.Create(locationInfo as LocationInfo);
            }

            return CreateLocation(locationInfo);
        }

        public override IEnumerable<CreateLocationResult> CreateLocations(IEnumerable<CreateLocationArguments> locationInfo)
        {
            // The correlation id of each argument comes through unchanged, so callers can match
            // results to requests.
            return GetLocations<Guid>(locationInfo, true).Select(r => new CreateLocationResult(r.Location, r.CorrelationId));
        }

        public override void CreateLocations(IEnumerable<ILocationInfo> locationInfo)
        {
            // Null or empty input throws, but input with no CellReferenceLocationInfo items just
            // returns without touching the data source.
            if (locationInfo.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }
             var locations = locationInfo.OfType<CellReferenceLocationInfo>();
             if(!locations.Any())
            {
                return;
            }
            dataSource.AddLocations(locations);
        }

        public override void UpdateLocation(Location location, ILocationInfo newLocationInfo)
        {
        }

        /// <summary>
        /// Remove the location's info from the data source
        /// </summary>
        /// <param name="location"></param>
        public override void RemoveLocation(Location location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));

            // Only CellReferenceLocation is accepted; an info of another type then returns quietly
            // without deleting anything.
            var cellReferenceLocation = location as CellReferenceLocation;
            if (cellReferenceLocation == null)
            {
                throw new ArgumentException("Unexpected Location type", nameof(location));
            }

            var locationInfo = cellReferenceLocation.LocationInfo as CellReferenceLocationInfo;
            if (locationInfo == null) return;

            dataSource.DeleteLocation(locationInfo);
        }

        public override void RemoveLocations(IEnumerable<Location> locations)
        {
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            // Only the first element's type is checked; the delete below passes on only the infos
            // that are CellReferenceLocationInfo.
            var cellReferenceLocation = locations.First() as CellReferenceLocation;
            if(cellReferenceLocation == null)
            {
                throw new ArgumentException("Unexpected Location type.", nameof(locations));
            }

            dataSource.DeleteLocations(locations.Select(l => l.LocationInfo).OfType<CellReferenceLocationInfo>());
        }

        public override Location GetLocation(ILocationInfo locationInfo)
        {
            return GetLocationFromDataSource(locationInfo, null);
        }

        public override Location GetLocation(ILocationInfo locationInfo, ILocationCache locationCache)
        {
            return GetLocationFromDataSource(locationInfo, locationCache);
        }

        /// <summary>
        /// Finds the stored info by Key when it is nonzero, otherwise by cell address, and never
        /// returns null. If nothing is stored it returns a location with the caller's key, an empty
        /// address, an empty sheet and the caller's category, which IsLocationEmpty and the create
        /// paths treat as missing.
        /// </summary>
        private Location GetLocationFromDataSource(ILocationInfo locationInfo, ILocationCache locationCache)
        {
            var cellReferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
            if (cellReferenceLocationInfo == null)
            {
                throw new ArgumentException("Object can't be null or of an invalid type", nameof(locationInfo));
            }

            var sheetInfo = cellReferenceLocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo;
            CellReferenceLocationInfo persistedCellReferenceLocationInfo;

            // The book name is null when the info carries no book location info; it is passed to
            // the data source as is.
            var bookName = cellReferenceLocationInfo.CellLocationInfo.BookLocationInfo?.BookName;

            //Use the cache if available
            if (locationCache != null)
            {
                var cache = locationCache as CellReferenceLocationCache;
                if (cache == null)
                {
                    throw new ArgumentException("Object can't be null or of an invalid type", nameof(locationCache));
                }

                // The cache holds one collection per sheet key and category, so the first lookup
                // loads the whole collection and later lookups on the same sheet and category are
                // served from memory.
                var collection = cache.GetCache(sheetInfo.SheetKey, cellReferenceLocationInfo.Category);
                if (collection == null)
                {
                    collection = dataSource.GetLocationInfoCollection(bookName, sheetInfo, cellReferenceLocationInfo.Category);
                    if (collection.HasDuplicateLocations)
                    {
                        // Duplicates are reported only when a collection is loaded from the data
                        // source, not on later cache hits.
                        OnDuplicateLocationsFound(new DuplicateLocationsFoundEventArgs(collection.DuplicateLocations));
                    }
                    cache.SetCache(sheetInfo.SheetKey, cellReferenceLocationInfo.Category, collection);
                }
                persistedCellReferenceLocationInfo = cellReferenceLocationInfo.Key != 0 ? collection.GetItem(cellReferenceLocationInfo.Key) : collection.GetItem(cellReferenceLocationInfo.CellLocationInfo.CellAddress);
            }
            else
            {
                persistedCellReferenceLocationInfo = cellReferenceLocationInfo.Key != 0 ? dataSource.GetLocation(bookName, sheetInfo, cellReferenceLocationInfo.Key, cellReferenceLocationInfo.Category) : dataSource.GetLocation(bookName, sheetInfo, cellReferenceLocationInfo.CellLocationInfo.CellAddress, cellReferenceLocationInfo.Category);
            }

            // The fallback keeps the caller's key but has an empty address, so a nonzero key that
            // isn't found still counts as empty.
            return new CellReferenceLocation(persistedCellReferenceLocationInfo ?? new CellReferenceLocationInfo(cellReferenceLocationInfo.Key,
                           new CellLocationInfo(CellAddress.Empty, SheetInfo.Empty, cellReferenceLocationInfo.Category)));

        }
        public override IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo)
        {
            if (locationsInfo == null)
            {
                throw new ArgumentNullException(nameof(locationsInfo));
            }

            //Since we are going to be reusing cellReferenceInfos that are already in non-persisted state let's cache them.
            //No need to create cache if only 1 cell value object is passed
            ILocationCache cache = locationsInfo.HasMoreThanOneItem() ? CreateCache() : null;

            var locations = locationsInfo.Select(l => GetLocation(l, cache));

            cache?.Clear();

            return locations;
        }

        public override ILocationCache CreateCache()
        {
            return new CellReferenceLocationCache();
        }

        /// <summary>
        /// Gets an existing cellreference for the given selection properties.
        /// If requested will create a new cell reference based on the given selection info.
        /// If we don't create a new one we return an empty cell reference
        /// </summary>
        /// <param name="locationInfo"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public override Location GetLocation(ILocationInfo locationInfo, bool create)
        {
            return GetLocation(locationInfo, create, null);
        }

        /// <summary>
        /// Gets an existing cellreference for the given selection properties.
        /// If requested will create a new cell reference based on the given selection info.
        /// If we don't create a new one we return an empty cell reference
        /// </summary>
        /// <param name="locationInfo"></param>
        /// <param name="create"></param>
        /// <param name="locationCache"></param>
        /// <returns>Location</returns>
        /// <remarks>The cache should be used only if the caller knows that the data source has not been modified </remarks>
        public override Location GetLocation(ILocationInfo locationInfo, bool create, ILocationCache locationCache)
        {
            // When the lookup comes back empty and create is set, CreateLocation runs its own
            // lookup with a new cache, not the caller's, and adds the info only if that lookup is
            // empty too.
            var location = GetLocation(locationInfo, locationCache);
            var cellReferenceLocationInfo = location.LocationInfo as CellReferenceLocationInfo;
            if ((cellReferenceLocationInfo == null || cellReferenceLocationInfo.Key == 0 || cellReferenceLocationInfo.CellLocationInfo.CellAddress.IsEmpty) && create)
            {
                return CreateLocation(locationInfo);
            }
            return location;
        }

        /// <summary>
        /// Results keep the input order. Each input takes the next position number; infos that need
        /// creating remember their position and are inserted there afterwards. Example: A found, B
        /// empty, C found gives [A, C] and B at position 1; inserting B at 1 gives [A, B, C].
        /// </summary>
        public override IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, bool create)
        {
            if (locationsInfo == null)
            {
                throw new ArgumentNullException(nameof(locationsInfo));
            }

            //Since we are going to be reusing cellReferenceInfos that are already in non-persisted state let's cache them.
            ILocationCache cache = CreateCache();
            var createItems = new List<CreateLocationArguments<int>>();
            var locationsResult = new List<Location>();
            int resultCount = 0;
            foreach (var cellReferenceLocationInfo in locationsInfo)
            {
                // All lookups run here, inside the loop, so they finish before the cache is
                // cleared below.
                var location = GetLocation(cellReferenceLocationInfo, cache);
                if(create && IsLocationEmpty(location.LocationInfo))
                {
                    createItems.Add(new CreateLocationArguments<int>(cellReferenceLocationInfo, resultCount++));
                    continue;
                }
                locationsResult.Add(location);
                resultCount++;
            }
            cache.Clear();

            if(createItems.Count == 0)
            {
                return locationsResult;
            }

            // The insertions are made in ascending position order, so each earlier insert fills
            // the lower slots first and later positions are still correct.
            foreach (var result in CreateLocations<int>(createItems).OrderBy(l => l.CorrelationId))
            {
                locationsResult.Insert(result.CorrelationId, result.Location);
            }
            return locationsResult;
        }

        /// <summary>
        /// Returns true as soon as any CellReferenceLocationInfo is found: with key 0 the data
        /// source is asked directly, and otherwise the info is looked up by key and must come back
        /// with a non-empty address.
        /// </summary>
        public override bool ContainsLocation(IEnumerable<ILocationInfo> locationsInfo)
        {
            if (locationsInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locationsInfo));
            }

            var cellReferenceLocationInfo = locationsInfo.First() as CellReferenceLocationInfo;
            if(cellReferenceLocationInfo == null)
            {
                throw new ArgumentException("Unexpected Location type.", nameof(locationsInfo));
            }

            return locationsInfo.OfType<CellReferenceLocationInfo>().Any(l =>
                        {
                            if (l.Key == 0) return dataSource.ContainsLocation(l);

                            var newLocation = GetLocation(l);
                            var locationInfo = newLocation?.LocationInfo as CellReferenceLocationInfo;
                            return !locationInfo.CellLocationInfo.CellAddress.IsEmpty;
                        });
        }


        /// <summary>
        /// Works like the public batch lookup but carries the caller's correlation ids instead of
        /// positions. Created locations are added after all found ones, so the output order is
        /// found items first, then created items, and callers match them by CorrelationId.
        /// </summary>
        private IEnumerable<CreateLocationResult<T>> GetLocations<T>(IEnumerable<CreateLocationArguments<T>> locationsInfo, bool create)
        {
            if (locationsInfo == null) throw new ArgumentNullException(nameof(locationsInfo));

            ILocationCache cache = CreateCache();

            var createItems = new List<CreateLocationArguments<T>>();
            var locationsResult = new List<CreateLocationResult<T>>();
            int resultCount = 0;
            foreach (var cellReferenceLocationInfo in locationsInfo)
            {
                var location = GetLocation(cellReferenceLocationInfo.LocationInfo, cache);
                if (create && IsLocationEmpty(location.LocationInfo))
                {
                    createItems.Add(new CreateLocationArguments<T>(cellReferenceLocationInfo.LocationInfo, cellReferenceLocationInfo.CorrelationId));
                    continue;
                }
                locationsResult.Add(new CreateLocationResult<T>(location, cellReferenceLocationInfo.CorrelationId));
                resultCount++;
            }
            cache.Clear();

            if (createItems.Count == 0)
            {
                return locationsResult;
            }

            foreach (var result in CreateLocations(createItems))
            {
                locationsResult.Add(result);
            }
            return locationsResult;
        }

        /// <summary>
        /// Null or empty input throws. Each info whose identity is a spreadsheet identity of type
        /// CellReference is copied into a new CellReferenceLocationInfo, and the data source's
        /// returned infos are each wrapped in a CellReferenceLocation with their correlation id.
        /// </summary>
        private IEnumerable<CreateLocationResult<T>> CreateLocations<T>(IEnumerable<CreateLocationArguments<T>> locationInfo)
        {
            if (locationInfo.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            var createCellreferenceArguments = locationInfo.Where(l => l.LocationInfo is LocationInfo si && si.Identity is SpreadsheetLocationInfoIdentity iden && iden.LocationType == LocationType.CellReference).Select(l => new CreateCellReferenceArguments<T>(correlationId: l.CorrelationId, locationInfo: new CellReferenceLocationInfo((l.LocationInfo as CellReferenceLocationInfo))));
            
            // Throws ArgumentException when no item has a CellReference identity, even if the
            // input itself was not empty.
            if (!createCellreferenceArguments.Any()) throw new ArgumentException("Value can't be empty", nameof(locationInfo));

            var results = new List<CreateLocationResult<T>>();
            foreach(var result in dataSource.AddLocations<T>(createCellreferenceArguments))
            {
                results.Add(new CreateLocationResult<T>(new CellReferenceLocation(result.LocationInfo), result.CorrelationId));
            }
            return results;
        }


        /// <summary>
        /// Uses the same emptiness test as the single-item GetLocation with create: not a
        /// CellReferenceLocationInfo, key 0, or an empty cell address.
        /// </summary>
        private static bool IsLocationEmpty(ILocationInfo locationInfo)
        {
            var cellreferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
            return cellreferenceLocationInfo == null || (cellreferenceLocationInfo.Key == 0 || cellreferenceLocationInfo.CellLocationInfo.CellAddress.IsEmpty);
        }
    }
}
