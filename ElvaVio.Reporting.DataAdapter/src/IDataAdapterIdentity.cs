namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a basic identity type that is used in the data adapters
    /// provides the numeric id and name of the object.
    /// </summary>
    public interface IDataAdapterIdentity
    {
        /// <summary>
        /// Numeric id paired with a display name for data adapter objects.
        /// </summary>
        int Id { get; }

        string Name { get; }
    }
}
