#nullable enable

#pragma warning disable SA1649 // File name should match first type name
#pragma warning disable SA1402 // File may only contain a single type

using System;
using System.Linq;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// This class is used to exchange valid Norlelix credentials for Adaptive Planning credentials by
    /// sending an Adaptive Planning API call to Norlelix.
    /// </summary>
    /// <remarks>
    /// The API call is elvaVioAocToken.
    /// The request contains the Norlelix token (in Norlelix API terms, a Norlelix access token with its token type),
    /// and the successful response contains the session token and its session timeout for future Adaptive Planning API calls.
    /// </remarks>
    public class NorlelixCredentialExchanger : INorlelixCredentialExchanger
    {
        private const string TokenExchangeApiName = "elvaVioAocToken";

        private readonly NorlelixWebRequest<NorlelixTokenApiData> request;

        /// <summary>
        /// Initializes a new instance of the <see cref="NorlelixCredentialExchanger"/> class.
        /// </summary>
        /// <param name="apiUrl">The Norlelix Web Services URL for the user's Norlelix account.</param>
        public NorlelixCredentialExchanger(Uri apiUrl)
        {
            // Checked in the constructor so a missing URL fails at creation rather than on the
            // first login.
            if (apiUrl == null)
            {
                throw new ArgumentNullException(nameof(apiUrl));
            }

            // Every exchange reuses this one request object built for the token API.
            this.request = new NorlelixWebRequest<NorlelixTokenApiData>(
                apiUrl,
                NorlelixCredentialExchanger.TokenExchangeApiName,
                isPlanningApi: true,
                new NorlelixWebApiDataProvider<NorlelixTokenApiData>());
        }

        /// <inheritdoc/>
        /// <remarks>
        /// The request contains the Norlelix token (in Norlelix API terms, a Norlelix access token with its token type),
        /// and the successful response contains the session token and its session timeout for future Adaptive Planning API calls.
        /// </remarks>
        public Connection.ICredential GetCredential(string tokenType, string token)
        {
            // Both values are required; they are rejected before any network call is made.
            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(tokenType));
            }

            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(token));
            }

            // Task.Run makes the async call continue on a thread-pool thread, so blocking on
            // Result here can't deadlock on a captured synchronization context. Failures arrive
            // wrapped in AggregateException.
            var tokenResponse = System.Threading.Tasks.Task.Run(() => this.request.GetDataAsync(tokenType, token)).Result;
            // Validate throws LoginException for a null response, an error string, no token data
            // or a non-success status, so past this line the first data entry is a success.
            NorlelixTokenApiResponseValidator.Validate(tokenResponse);

            // Validate already rejected a null response and empty data, so the null checks here
            // and below only satisfy the nullable signature.
            var tokenData = tokenResponse?.Data.FirstOrDefault();

            if (tokenData == null)
            {
                return null;
            }

            // SessionTimeout is read as whole minutes: a value of 30 gives a 30-minute TimeSpan.
            return new PlanningTokenCredential(tokenData.Token, tokenData.UserId, new TimeSpan(0, tokenData.SessionTimeout, 0));
        }
    }
}
