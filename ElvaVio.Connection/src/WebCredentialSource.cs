namespace ElvaVio.Connection
{
    using System;

    /// <summary>
    /// Represents a web credential source.
    /// </summary>
    public class WebCredentialSource : ICredentialSource
    {
        /// <summary>
        /// Gets the URL of the web page.
        /// </summary>
        public Uri PageUrl { get; }

        /// <summary>
        /// Gets the body of the web page.
        /// </summary>
        public string PageBody { get; }

        /// <summary>
        /// Initializes a new instance of the <c>WebCredentialSource</c> class using the specified
        /// <paramref name="pageUrl"/> and <paramref name="pageBody"/>.
        /// </summary>
        /// <param name="pageUrl">The URL of the web page.</param>
        /// <param name="pageBody">The body of the web page.</param>
        public WebCredentialSource(Uri pageUrl, string pageBody)
        {
            if (pageUrl == null)
            {
                throw new ArgumentNullException(nameof(pageUrl));
            }

            // Only the URL is required. PageBody may be null or empty.
            this.PageUrl = pageUrl;
            this.PageBody = pageBody;
        }
    }
}
