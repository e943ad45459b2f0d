namespace ElvaVio.Connection
{
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents metadata for a connection property that holds a value the user enters or picks.
    /// </summary>
    public interface IValueConnectionPropertyMetadata : INotifyDataErrorInfo
    {
        /// <summary>
        /// Gets the key of the connection property the value is stored under.
        /// </summary>
        string PropertyKey { get; }

        /// <summary>
        /// Gets the value as the text stored in the connection property.
        /// </summary>
        string StringValue { get; }

        /// <summary>
        /// Gets a value indicating whether a value is required.
        /// </summary>
        bool IsRequired { get; }

        /// <summary>
        /// Gets a value indicating whether the property has only warnings.
        /// </summary>
        bool HasOnlyWarnings { get; }

        /// <summary>
        /// Validates the value and records the errors found.
        /// </summary>
        /// <returns>A task to await.</returns>
        Task CheckForErrors();
    }
}
