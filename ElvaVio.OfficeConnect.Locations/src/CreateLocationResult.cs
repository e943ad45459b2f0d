using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A created (or found) location with the value given in its <see cref="CreateLocationArguments{T}"/>.
    /// </summary>
    public class CreateLocationResult<T>
    {
        public CreateLocationResult(Location location, T correlationId)
        {
            Location = location;
            CorrelationId = correlationId;
        }

        public Location Location { get; }

        public T CorrelationId { get; }
    }

    /// <summary>
    /// A created (or found) location with the <see cref="Guid"/> given in its <see cref="CreateLocationArguments"/>.
    /// </summary>
    public class CreateLocationResult : CreateLocationResult<Guid>
    {
        public CreateLocationResult(Location location, Guid correlationId) : base(location, correlationId)
        {
        }
    }
}
