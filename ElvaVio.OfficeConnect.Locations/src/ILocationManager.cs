using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Creates, finds and removes the locations of the documents of one kind of application
    /// (for example the cells of a workbook), and tells when they change.
    /// The one in use is <see cref="LocationManager.Instance"/>.
    /// </summary>
    public interface ILocationManager
    {
        event EventHandler<DuplicateLocationsFoundEventArgs> DuplicateLocationsFound;

        event EventHandler<LocationsChangedEventArgs> LocationsChanged;

        ILocationCache CreateCache();

        Location CreateLocation(ILocationInfo locationInfo);

        Location CreateLocation(ILocationInfo locationInfo, bool addToDataContainer);

        IEnumerable<CreateLocationResult> CreateLocations(IEnumerable<CreateLocationArguments> locationInfo);

        void CreateLocations(IEnumerable<ILocationInfo> locationInfo);

        Location GetLocation(ILocationInfo locationInfo);

        Location GetLocation(ILocationInfo locationInfo, ILocationCache locationCache);

        Location GetLocation(ILocationInfo locationInfo, bool create);

        Location GetLocation(ILocationInfo locationInfo, bool create, ILocationCache locationCache);

        IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo);

        IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, bool create);

        void RemoveLocation(Location location);

        void RemoveLocations(IEnumerable<Location> locations);

        void UpdateLocation(Location location, ILocationInfo newLocationInfo);

        bool ContainsLocation(IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Reads a location info identity from the XML written by its <see cref="ElvaVio.Common.Identity.ToXml"/>.
        /// </summary>
        LocationInfoIdentity CreateIdentity(XElement locationElement);

        /// <summary>
        /// Creates an empty location of the kind <paramref name="identity"/> names, to be filled by
        /// <see cref="Location.ReadXml"/>.
        /// </summary>
        Location CreateEmptyLocation(LocationInfoIdentity identity);

        /// <summary>
        /// Tells the listeners that the locations of one kind on a sheet have changed.
        /// </summary>
        void OnLocationsChanged(LocationInfoIdentity identity, string bookName, string sheetName);
    }
}
