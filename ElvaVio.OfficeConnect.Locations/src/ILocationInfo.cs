namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Information needed to create or find a <see cref="Location"/>.
    /// </summary>
    public interface ILocationInfo
    {
        /// <summary>
        /// Identifies the kind of location this information describes.
        /// </summary>
        LocationInfoIdentity Identity { get; }

        /// <summary>
        /// Identifies the kind of location this location refers to; the same as <see cref="Identity"/>
        /// unless this is a reference to another location.
        /// </summary>
        LocationInfoIdentity TargetIdentity { get; }

        /// <summary>
        /// The category used by the location manager to group locations.
        /// </summary>
        LocationCategory Category { get; }
    }
}
