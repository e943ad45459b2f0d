using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class FinancialsCredentialExchanger : ICredentialExchanger
    {
        private const string VersionToken = "{version}";

        private readonly string financialsApiVersion;

        private NorlelixWebRequest<NorlelixTokenApiData> request;

        private readonly NorlelixAuthorizationApiResponseValidator validator = new FinancialAuthorizationApiResponseValidator();

        /// <summary>
        /// Constructor of FinancialsCredentialExchanger
        /// </summary>
        public FinancialsCredentialExchanger()
        {
            financialsApiVersion = FinancialsConfiguration.Instance.FinancialsApiVersion;
            // Fails at construction, so a missing setting surfaces before any sign-in.
            if (string.IsNullOrEmpty(financialsApiVersion)) { throw new InvalidOperationException("Missing financials api version from common settings"); }
        }

        /// <summary>
        /// This method will call the credential echanging and output the FinancialsTokenCredential
        /// </summary>
        /// <param name="tokenType">the type of a token. For example, Basic</param>
        /// <param name="token">token</param>
        /// <returns> credential as an output of credential exchanging. </returns>
        public ICredential GetCredential(string tokenType, string token)
        {
            if (string.IsNullOrEmpty(tokenType)) { throw new ArgumentException("Value can't be null or empty.", nameof(tokenType)); }
            if (string.IsNullOrEmpty(token)) { throw new ArgumentException("Value can't be null or empty.", nameof(token)); }
            // SetRequest must be called first. Task.Run keeps the async call off the caller's
            // synchronization context, so blocking on Result does not wait on that same context.
            var result = Task.Run(() => request.GetDataAsync(tokenType, token)).Result;
            // Validation throws LoginException on a bad response before any field below is used.
            validator.Validate(result);

            var data = result?.Data.FirstOrDefault();

            // SessionTimeout counts minutes here, so 30 gives a 30-minute timeout. "{version}" is
            // replaced by the configured version, so ".../{version}" with "v1" becomes ".../v1".
            return new FinancialsTokenCredential(token, data.UserId,
                new TimeSpan(0, data.SessionTimeout, 0),
                new Uri(data.DataSourceUri.Replace(VersionToken, financialsApiVersion))
                );
        }

        /// <summary>
        /// Make a request with the given Uri
        /// </summary>
        public void SetRequest(Uri uri)
        {
            if (uri == null) { throw new ArgumentNullException(nameof(uri)); }
            request = new FinancialTokenExchangeReqeust(uri, new NorlelixWebApiDataProvider<NorlelixTokenApiData>());
        }

        /// <summary>
        /// Make a request with the given Uri
        /// </summary>
        internal void SetRequest(NorlelixWebRequest<NorlelixTokenApiData> request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }
            this.request = request;
        }
    }
}
