namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the contract for caching planning responses.
    /// </summary>
    public interface IDataCache
    {
        /// <summary>
        /// Gets a value whether this instance supports asynchronous cache operations or not.
        /// </summary>
        bool SupportsAsync { get; }

        /// <summary>
        /// Asynchronously flushes the cache for the specified response.
        /// </summary>
        /// <param name="response">Specified response to cache.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if the cache was set correctly, otherwise false.</returns>
        Task<bool> CacheResponseAsync(Response response, CancellationToken cancellationToken);

        /// <summary>
        /// Flushes the cache for the specified response.
        /// </summary>
        /// <param name="response">Specified response to cache.</param>
        /// <returns>True if the cache was set correctly, otherwise false.</returns>
        bool CacheResponse(Response response);

        /// <summary>
        /// Removes all the caches.
        /// </summary>
        void Clear();
    }
}
