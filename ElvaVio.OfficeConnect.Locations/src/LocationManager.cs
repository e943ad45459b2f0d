namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// The one place every part reaches locations through. The application sets
    /// <see cref="Instance"/> at start-up to the location manager of its documents.
    /// </summary>
    public static class LocationManager
    {
        /// <summary>
        /// Gets or sets the location manager in use.
        /// </summary>
        public static ILocationManager Instance { get; set; }
    }
}
