namespace ElvaVio.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a login provider that logs on through a login web page shown in a browser window.
    /// </summary>
    public abstract class WebLoginProvider : LoginProvider
    {
        /// <summary>
        /// Gets the URL of the login page.
        /// </summary>
        public Uri LoginUrl { get; protected set; }

        /// <summary>
        /// Gets the minimum height of the login browser window.
        /// </summary>
        public abstract int MinimumBrowserHeight { get; }

        /// <summary>
        /// Gets the minimum width of the login browser window.
        /// </summary>
        public abstract int MinimumBrowserWidth { get; }

        /// <summary>
        /// Gets the scheme of the custom protocol the login page redirects to, or <c>null</c>.
        /// </summary>
        public string CustomProtocolScheme { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the login page ends by redirecting to
        /// <see cref="CustomProtocolScheme"/> instead of showing the credential in a page.
        /// </summary>
        public bool RedirectsToCustomProtocol { get; protected set; }

        /// <summary>
        /// Gets the message shown when the login page can't be navigated to, or <c>null</c> for the default message.
        /// </summary>
        public string LoginPageNavigationErrorMessage { get; protected set; }

        /// <summary>
        /// Gets the domains the provider's URLs are expected to lie in.
        /// </summary>
        protected virtual IEnumerable<string> ExpectedDomains
        {
            get { return Enumerable.Empty<string>(); }
        }

        /// <summary>
        /// Determines whether the host of <paramref name="uri"/> lies in one of the <see cref="ExpectedDomains"/>.
        /// </summary>
        /// <param name="uri">The URI to check.</param>
        /// <returns><c>true</c> if the host lies in an expected domain, <c>false</c> otherwise.</returns>
        protected bool IsExpectedDomain(Uri uri)
        {
            return IsExpectedDomain(uri, this.ExpectedDomains);
        }

        /// <summary>
        /// Determines whether the host of <paramref name="uri"/> is one of the <paramref name="domains"/>
        /// or a subdomain of one.
        /// </summary>
        /// <param name="uri">The URI to check.</param>
        /// <param name="domains">The expected domains.</param>
        /// <returns><c>true</c> if the host lies in one of the domains, <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="uri"/> is null.</exception>
        public static bool IsExpectedDomain(Uri uri, IEnumerable<string> domains)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (!uri.IsAbsoluteUri || domains == null)
            {
                return false;
            }

            var host = uri.Host;
            return domains.Any(d => !string.IsNullOrEmpty(d) &&
                (host.Equals(d, StringComparison.OrdinalIgnoreCase) ||
                 host.EndsWith("." + d, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
