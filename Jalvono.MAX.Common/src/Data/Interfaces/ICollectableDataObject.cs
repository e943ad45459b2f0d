namespace Jalvono.MAX.Common.Data.Interfaces
{
    /// <summary>
    /// Describes behavior for hierarchy classes.
    /// </summary>
    public interface ICollectableDataObject
    {
        /// <summary>
        /// This object's key within a collection
        /// </summary>
        object CollectionKey { get; }
    }
}
