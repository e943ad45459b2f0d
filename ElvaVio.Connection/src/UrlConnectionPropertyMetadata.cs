namespace ElvaVio.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents metadata for a connection property whose value is an HTTP or HTTPS URL.
    /// Besides the checks of its base class, the value must be an absolute URL, its host must lie
    /// in one of the <see cref="AcceptableDomains"/>, and with <see cref="PerformStandardUrlTest"/>
    /// the URL must answer a request.
    /// </summary>
    public class UrlConnectionPropertyMetadata : ValueConnectionPropertyMetadata, IRegexValidatable
    {
        /// <summary>
        /// How long the standard URL test waits for an answer.
        /// </summary>
        private static readonly TimeSpan UrlTestTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Whether <see cref="ValidationRegex"/> is matched against the URL's path rather than the whole URL.
        /// </summary>
        private readonly bool regexValidatesPathOnly;

        /// <summary>
        /// Serializes the changes to the error list, since a URL test ends on another thread.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Gets or sets the regular expression the URL (or its path) must match, or <c>null</c>.
        /// </summary>
        public Regex ValidationRegex { get; set; }

        /// <summary>
        /// Gets or sets the message of the error recorded when the URL doesn't match
        /// <see cref="ValidationRegex"/>, or <c>null</c> for the default message.
        /// </summary>
        public string RegexValidationFailureMessage { get; set; }

        /// <summary>
        /// Gets the text matched against <see cref="ValidationRegex"/>: the absolute path of the
        /// URL, or the whole value when the metadata was made to match the whole URL. A value that
        /// isn't an absolute URL gives <c>null</c>, so the regex isn't tested.
        /// </summary>
        public string ValidationText
        {
            get
            {
                if (!this.regexValidatesPathOnly)
                {
                    return this.Value;
                }

                return TryGetUrl(this.Value, out Uri uri) ? uri.AbsolutePath : null;
            }
        }

        /// <summary>
        /// Gets or sets the domains the URL's host must lie in, or <c>null</c> for any domain.
        /// </summary>
        public IEnumerable<string> AcceptableDomains { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a request is sent to the URL to test that it answers.
        /// </summary>
        public bool PerformStandardUrlTest { get; set; }

        /// <summary>
        /// Gets or sets the error status codes that still count as an answer in the URL test.
        /// </summary>
        public IEnumerable<HttpStatusCode> AcceptableVerificationStatusCodes { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlConnectionPropertyMetadata"/> class
        /// whose regex is matched against the URL's path.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        /// <param name="description">Description of property.</param>
        public UrlConnectionPropertyMetadata(string propertyKey, string displayLabel, string description)
            : this(propertyKey, displayLabel, description, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlConnectionPropertyMetadata"/> class.
        /// </summary>
        /// <param name="propertyKey">Key of property.</param>
        /// <param name="displayLabel">Label property.</param>
        /// <param name="description">Description of property.</param>
        /// <param name="regexValidatesPathOnly"><c>true</c> to match the regex against the URL's path,
        /// <c>false</c> to match it against the whole URL.</param>
        public UrlConnectionPropertyMetadata(string propertyKey, string displayLabel, string description, bool regexValidatesPathOnly)
            : base(propertyKey, displayLabel, description)
        {
            this.regexValidatesPathOnly = regexValidatesPathOnly;
        }

        /// <summary>
        /// Validates the URL. A URL test that gets no acceptable answer records a warning, not an error.
        /// </summary>
        /// <returns>A task that ends when the URL test has ended.</returns>
        public override async Task CheckForErrors()
        {
            Uri uri;
            lock (this.syncRoot)
            {
                base.CheckForErrors();
                if ((this.HasErrors && !this.HasOnlyWarnings) || this.IsValueNullOrEmpty())
                {
                    return;
                }

                if (!TryGetUrl(this.Value, out uri))
                {
                    this.AddError(Strings.InvalidUrl);
                    this.OnErrorsChanged();
                    return;
                }

                if (this.AcceptableDomains != null && !WebLoginProvider.IsExpectedDomain(uri, this.AcceptableDomains))
                {
                    this.AddError(Strings.UrlDomainNotAcceptable);
                    this.OnErrorsChanged();
                    return;
                }

                if (!this.PerformStandardUrlTest)
                {
                    return;
                }
            }

            var answered = await this.TestUrlAsync(uri).ConfigureAwait(false);
            if (!answered)
            {
                lock (this.syncRoot)
                {
                    this.AddWarning(Strings.UrlVerificationFailed);
                    this.OnErrorsChanged();
                }
            }
        }

        /// <summary>
        /// Sends a request to the URL.
        /// </summary>
        /// <param name="uri">The URL to test.</param>
        /// <returns><c>true</c> if the URL answered with a success or redirect status, or with one
        /// of the <see cref="AcceptableVerificationStatusCodes"/>; otherwise <c>false</c>.</returns>
        private async Task<bool> TestUrlAsync(Uri uri)
        {
            try
            {
                using (var client = new HttpClient { Timeout = UrlTestTimeout })
                using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    return (int)response.StatusCode < 400 ||
                        (this.AcceptableVerificationStatusCodes?.Contains(response.StatusCode) ?? false);
                }
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }

        private static bool TryGetUrl(string value, out Uri uri)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
