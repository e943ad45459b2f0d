namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Holds locations read by a location manager so that repeated look-ups on an unchanged
    /// document don't read the data source again. Created by <see cref="ILocationManager.CreateCache"/>.
    /// </summary>
    public interface ILocationCache
    {
        /// <summary>
        /// Drops everything held.
        /// </summary>
        void Clear();
    }
}
