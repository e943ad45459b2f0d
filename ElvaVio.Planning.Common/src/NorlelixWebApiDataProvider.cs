/*
 * Fetches an API URL with an authorization header built from the token type and token, and
 * deserializes a JSON reply into the response envelope. The arguments are checked first. A
 * non-success status is only logged, and a body with media type application/json is still parsed,
 * so error replies that carry an error member reach the caller. Any other content type yields
 * null.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Planning.Common
{
    public class NorlelixWebApiDataProvider<TResponse> : INorlelixApiDataProvider<TResponse>
        where TResponse : class
    {
        public async Task<NorlelixApiResponse<TResponse>> GetDataAsync(Uri apiUrl, string tokenType, string token)
        {
            if (apiUrl == null)
            {
                throw new ArgumentNullException(nameof(apiUrl));
            }

            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(tokenType));
            }

            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(token));
            }

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(tokenType, token);
                using (var response = await client.GetAsync(apiUrl).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Names the API by its last path segment; for /api/v1/token the segments
                        // end with "token".
                        Logger.WriteError("Unsuccessful response calling the {0} API. Response: {1} ({2})", apiUrl.Segments.LastOrDefault() ?? "unknown", response.StatusCode, response.ReasonPhrase);
                    }

                    // MediaType excludes parameters, so "application/json; charset=utf-8" still
                    // matches, while a reply with no content type compares unequal and returns
                    // null.
                    if (response.Content.Headers.ContentType?.MediaType == "application/json")
                    {
                        var serializer = new DataContractJsonSerializer(typeof(NorlelixApiResponse<TResponse>));
                        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            return (NorlelixApiResponse<TResponse>)serializer.ReadObject(stream);
                        }
                    }

                    return null;
                }
            }
        }
    }
}
