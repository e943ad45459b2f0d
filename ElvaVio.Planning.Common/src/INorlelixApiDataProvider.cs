using System;
using System.Threading.Tasks;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Makes one authorized call to a token API and returns its parsed reply.
    /// </summary>
    public interface INorlelixApiDataProvider<TResponse>
        where TResponse : class
    {
        /// <summary>
        /// Calls <paramref name="apiUrl"/> with an "Authorization: tokenType token" header.
        /// </summary>
        /// <returns>The reply, or null when the reply is no JSON envelope.</returns>
        Task<NorlelixApiResponse<TResponse>> GetDataAsync(Uri apiUrl, string tokenType, string token);
    }
}
