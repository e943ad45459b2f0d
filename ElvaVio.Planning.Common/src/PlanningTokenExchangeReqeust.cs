using System;
using System.Net.Http;

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Web request used for planning login
    /// </summary>
    public class PlanningTokenExchangeReqeust : NorlelixWebRequest<NorlelixTokenApiData>
    {
        /// <summary>
        /// Planning api name
        /// </summary>
        protected override String ApiName { get; } = "elvaVioAocToken";

        /// <summary>
        /// This flag idicates that the caller is planning application.
        /// </summary>
        protected override Boolean IsPlanningApi { get; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseApiUrl">Base api url</param>
        public PlanningTokenExchangeReqeust(Uri baseApiUrl, INorlelixApiDataProvider<NorlelixTokenApiData> provider) : base(baseApiUrl, provider)
        {
        }
    }
}
