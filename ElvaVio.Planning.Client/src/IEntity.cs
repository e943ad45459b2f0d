namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents entities, such as elements and accounts.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// The entity's identifier as a string.
        /// </summary>
        string Id { get; }

        string UniqueName { get; }

        string Name { get; }
    }
}
