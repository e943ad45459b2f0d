namespace ElvaVio.Connection
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Represents property metadata whose value is checked against a regular expression.
    /// </summary>
    public interface IRegexValidatable
    {
        /// <summary>
        /// Gets the regular expression the <see cref="ValidationText"/> must match, or <c>null</c>.
        /// </summary>
        Regex ValidationRegex { get; }

        /// <summary>
        /// Gets the text that is matched against <see cref="ValidationRegex"/>.
        /// </summary>
        string ValidationText { get; }

        /// <summary>
        /// Gets the message of the error recorded when the text doesn't match, or <c>null</c> for the default message.
        /// </summary>
        string RegexValidationFailureMessage { get; }
    }
}
