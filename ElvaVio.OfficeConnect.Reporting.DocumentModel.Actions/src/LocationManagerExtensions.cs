using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Creates locations paired with a value of any type, over the <see cref="Guid"/>-paired
    /// <see cref="ILocationManager.CreateLocations(IEnumerable{CreateLocationArguments})"/>.
    /// </summary>
    public static class LocationManagerExtensions
    {
        /// <summary>
        /// Each argument gets a fresh Guid as its correlation id, so the caller's T values need not
        /// be unique. The results are mapped back to T through the lookup and returned as a list,
        /// so the lookup is only used before this method returns.
        /// </summary>
        public static IEnumerable<CreateLocationResult<T>> CreateLocations<T>(this ILocationManager locationManager, IEnumerable<CreateLocationArguments<T>> locationArguments)
        {
            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            if (locationArguments == null)
            {
                throw new ArgumentNullException(nameof(locationArguments));
            }

            var lookup = new Dictionary<Guid, T>();
            var arguments = new List<CreateLocationArguments>();
            foreach (var argument in locationArguments)
            {
                var key = Guid.NewGuid();
                lookup.Add(key, argument.CorrelationId);
                arguments.Add(new CreateLocationArguments(argument.LocationInfo, key));
            }

            return locationManager.CreateLocations(arguments)
                .Select(r => new CreateLocationResult<T>(r.Location, lookup[r.CorrelationId]))
                .ToList();
        }
    }
}
