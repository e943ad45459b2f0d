/*
 * Exchanges a token for a planning credential: it calls the token endpoint set through SetRequest,
 * validates the reply, and builds a credential from the first data item. SetRequest must be called
 * before GetCredential, because GetCredential uses the request it creates.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class PlanningCredentialExchanger : ICredentialExchanger
    {
        private readonly NorlelixAuthorizationApiResponseValidator validator = new PlanningAuthorizationApiResponseValidator();
        private NorlelixWebRequest<NorlelixTokenApiData> request;

        public ICredential GetCredential(string tokenType, string token)
        {
            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(tokenType));
            }

            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(token));
            }

            // The async call runs on a thread-pool thread and this thread blocks for it, so any
            // exception arrives wrapped in an AggregateException.
            var apiResponse = Task.Run(() => this.request.GetDataAsync(tokenType, token)).Result;
            this.validator.Validate(apiResponse);

            // There should be a single item in the list of responses.
            var tokenData = apiResponse?.Data.FirstOrDefault();
            if (tokenData == null)
            {
                return null;
            }

            // SessionTimeout is read as minutes; a value of 30 gives a 30-minute TimeSpan.
            return new PlanningTokenCredential(tokenData.Token, tokenData.UserId, new TimeSpan(0, tokenData.SessionTimeout, 0));
        }

        public void SetRequest(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            this.request = new PlanningTokenExchangeReqeust(uri, new NorlelixWebApiDataProvider<NorlelixTokenApiData>());
        }
    }
}
