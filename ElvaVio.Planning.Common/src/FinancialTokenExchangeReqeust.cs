using System;
using System.Net.Http;

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Exchange web request which uses for Financials flow
    /// </summary>
    public class FinancialTokenExchangeReqeust : NorlelixWebRequest<NorlelixTokenApiData>
    {
        /// <summary>
        /// Financials api name
        /// </summary>
        protected override string ApiName { get; } = "prismAocUrl";

        /// <summary>
        /// Is this a planning webreqeust object, it's false since the caller is a Financial scenario.
        /// This flag makes sure that Financials provides more specific error message to users.
        /// </summary>
        protected override bool IsPlanningApi { get; } = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseApiUrl">Base api url</param>
        public FinancialTokenExchangeReqeust(Uri baseApiUrl, INorlelixApiDataProvider<NorlelixTokenApiData> provider) : base(baseApiUrl, provider)
        {
        }
    }
}
