using System;
using System.Linq;
using System.Xml.Linq;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Creates credentials for the single-sign-on login: the login page is the service's OAuth
    /// authorize page, which ends by redirecting to the officeconnect: custom protocol with the
    /// access token; the token is then exchanged for a credential by the exchanger.
    /// </summary>
    public class NorlelixWebCredentialFactory : WebCredentialFactory
    {
        /// <summary>
        /// The address the authorize page redirects to, in the login provider's custom protocol.
        /// </summary>
        public const string RedirectUri = "officeconnect://authorize";

        private readonly ICredentialExchanger credentialExchanger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="credentialExchanger">The exchanger of the access token</param>
        /// <param name="authorizationUrl">The authorize page of the user's account</param>
        /// <param name="clientId">The client id registered for the add-in</param>
        public NorlelixWebCredentialFactory(ICredentialExchanger credentialExchanger, Uri authorizationUrl, string clientId)
        {
            if (authorizationUrl == null) { throw new ArgumentNullException(nameof(authorizationUrl)); }
            if (string.IsNullOrEmpty(clientId)) { throw new ArgumentException("Value can't be null or empty.", nameof(clientId)); }
            this.credentialExchanger = credentialExchanger ?? throw new ArgumentNullException(nameof(credentialExchanger));

            // The query is built by hand: under Mono, HttpUtility's encoder switches the process
            // to the web configuration, which hides the application's appSettings.
            var uriBuilder = new UriBuilder(authorizationUrl);
            var query = uriBuilder.Query.TrimStart('?');
            uriBuilder.Query = (query.Length > 0 ? query + "&" : string.Empty) +
                "response_type=token&client_id=" + Uri.EscapeDataString(clientId) +
                "&redirect_uri=" + Uri.EscapeDataString(RedirectUri);

            LoginUrl = uriBuilder.Uri;
        }

        /// <summary>
        /// Reads access_token and token_type from the redirect URL (fragment or query) and exchanges them.
        /// </summary>
        public override ICredential CreateCredential(ICredentialSource credentialSource)
        {
            if (credentialSource == null) { throw new ArgumentNullException(nameof(credentialSource)); }

            var pageUrl = (credentialSource as WebCredentialSource)?.PageUrl;
            if (pageUrl == null)
            {
                return null;
            }

            var parameters = (pageUrl.Fragment.TrimStart('#') + "&" + pageUrl.Query.TrimStart('?'))
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToLookup(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
            var token = parameters["access_token"].FirstOrDefault();
            var tokenType = parameters["token_type"].FirstOrDefault();
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(tokenType))
            {
                return null;
            }

            return credentialExchanger.GetCredential(tokenType, token);
        }

        /// <summary>
        /// Create credentials from serialized contents
        /// </summary>
        public override ICredential CreateCredential(string credentialContent)
        {
            if (string.IsNullOrEmpty(credentialContent)) { throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent)); }

            return XElement.Parse(credentialContent).ToTokenCredential();
        }

        /// <summary>
        /// Create credentials from serialized contents; a credential of another type than the
        /// connection needs gives null.
        /// </summary>
        public override ICredential CreateCredential(string credentialContent, ConnectionInfo info)
        {
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            var credential = (TokenCredential)CreateCredential(credentialContent);
            return credential != null && credential.IsValid(info) ? credential : null;
        }
    }
}
