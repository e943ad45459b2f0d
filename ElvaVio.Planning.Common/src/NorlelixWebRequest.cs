using System;
using System.Net.Http;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// A call of one named token API under a base API URL: the API URL is the base URL followed
    /// by the API name, for example https://host/ccx/api/v1/tenant/elvaVioAocToken.
    /// </summary>
    public class NorlelixWebRequest<TResponse>
        where TResponse : class
    {
        private readonly Uri baseApiUrl;
        private readonly INorlelixApiDataProvider<TResponse> provider;

        /// <summary>
        /// The name of the API called under the base URL.
        /// </summary>
        protected virtual string ApiName { get; }

        /// <summary>
        /// Whether the API belongs to Planning; a Financials API reports a failed call with its
        /// own, more specific message.
        /// </summary>
        protected virtual bool IsPlanningApi { get; }

        /// <summary>
        /// Constructor for requests whose subclass names the API.
        /// </summary>
        protected NorlelixWebRequest(Uri baseApiUrl, INorlelixApiDataProvider<TResponse> provider)
        {
            this.baseApiUrl = baseApiUrl ?? throw new ArgumentNullException(nameof(baseApiUrl));
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Constructor for a request of the named API.
        /// </summary>
        /// <param name="baseApiUrl">Base api url</param>
        /// <param name="apiName">The name of the API</param>
        /// <param name="isPlanningApi">Whether the call is a Planning token API call (see IsPlanningApi)</param>
        /// <param name="provider">The provider that makes the call</param>
        public NorlelixWebRequest(Uri baseApiUrl, string apiName, bool isPlanningApi, INorlelixApiDataProvider<TResponse> provider)
            : this(baseApiUrl, provider)
        {
            if (string.IsNullOrEmpty(apiName)) { throw new ArgumentException("Value can't be null or empty.", nameof(apiName)); }
            ApiName = apiName;
            IsPlanningApi = isPlanningApi;
        }

        /// <summary>
        /// The full URL of the API.
        /// </summary>
        public Uri ApiUrl
        {
            get
            {
                var builder = new UriBuilder(baseApiUrl);
                builder.Path = builder.Path.TrimEnd('/') + "/" + ApiName;
                return builder.Uri;
            }
        }

        /// <summary>
        /// Calls the API with the given token.
        /// </summary>
        public async Task<NorlelixApiResponse<TResponse>> GetDataAsync(string tokenType, string token)
        {
            try
            {
                return await provider.GetDataAsync(ApiUrl, tokenType, token).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                Logger.WriteError("Calling the {0} API failed: {1}", ApiName, e.Message);
                throw new LoginException(IsPlanningApi ? Resources.NorlelixLoginUnexpectedError : Resources.NorlelixFinanicalLoginAuthenticationError, e);
            }
        }
    }
}
