namespace ElvaVio.Connection
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Represents metadata for a connection property whose value is text the user enters.
    /// </summary>
    public class TextConnectionPropertyMetadata : ValueConnectionPropertyMetadata, IRegexValidatable
    {
        /// <summary>
        /// Gets or sets the regular expression the value must match, or <c>null</c>.
        /// </summary>
        public Regex ValidationRegex { get; set; }

        /// <summary>
        /// Gets or sets the message of the error recorded when the value doesn't match
        /// <see cref="ValidationRegex"/>, or <c>null</c> for the default message.
        /// </summary>
        public string RegexValidationFailureMessage { get; set; }

        /// <summary>
        /// Gets the text matched against <see cref="ValidationRegex"/>: the value itself.
        /// </summary>
        public string ValidationText => this.Value;

        /// <summary>
        /// Gets or sets the maximum number of characters the user can enter, or 0 for no limit.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextConnectionPropertyMetadata"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        public TextConnectionPropertyMetadata(string propertyKey, string displayLabel)
            : base(propertyKey, displayLabel)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextConnectionPropertyMetadata"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        /// <param name="description">Description of property.</param>
        public TextConnectionPropertyMetadata(string propertyKey, string displayLabel, string description)
            : base(propertyKey, displayLabel, description)
        {
        }
    }
}
