namespace ElvaVio.Connection
{
    using System;
    
    /// <summary>
    /// Represents metadata for a connection property.
    /// </summary>
    public class ConnectionPropertyMetadata
    {
        /// <summary>
        /// Gets a display name for the connection property, or "friendly" name relative
        /// to the property key.
        /// </summary>
        public string DisplayLabel { get; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Initializes a new instance of the <c>ConnectionPropertyMetadata</c> class using the
        /// specified display label.
        /// </summary>
        /// <param name="displayLabel">The display label to initialize this instance.</param>
        /// <exception cref="System.ArgumentException">The parameter is <c>null</c> or empty.</exception>
        public ConnectionPropertyMetadata(string displayLabel)
        {
            // A label is required. DisplayOrder has no such check and defaults to 0.
            if (string.IsNullOrEmpty(displayLabel))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(displayLabel));
            }
            
            this.DisplayLabel = displayLabel;
        }
    }
}
