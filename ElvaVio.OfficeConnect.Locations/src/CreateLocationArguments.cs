using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A location to create, with a value that comes back with the created location.
    /// </summary>
    /// <typeparam name="T">Type of the value that pairs the request with its result.</typeparam>
    public class CreateLocationArguments<T>
    {
        public CreateLocationArguments(ILocationInfo locationInfo)
        {
            LocationInfo = locationInfo ?? throw new ArgumentNullException(nameof(locationInfo));
        }

        public CreateLocationArguments(ILocationInfo locationInfo, T correlationId) : this(locationInfo)
        {
            CorrelationId = correlationId;
        }

        public ILocationInfo LocationInfo { get; }

        public T CorrelationId { get; }
    }

    /// <summary>
    /// A location to create, paired with its result by a <see cref="Guid"/>.
    /// </summary>
    public class CreateLocationArguments : CreateLocationArguments<Guid>
    {
        public CreateLocationArguments(ILocationInfo locationInfo) : base(locationInfo)
        {
        }

        public CreateLocationArguments(ILocationInfo locationInfo, Guid correlationId) : base(locationInfo, correlationId)
        {
        }
    }
}
