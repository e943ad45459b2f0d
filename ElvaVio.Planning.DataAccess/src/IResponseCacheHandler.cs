namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System.Data.SQLite;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Responsible for extracting the data of a planning response and store it in the cache and vice versa.
    /// </summary>
    internal interface IResponseCacheHandler
    {
        /// <summary>
        /// Retrieves the <see cref="Response"/> from the SQLite Cache database.
        /// </summary>
        /// <param name="request">The request that triggers the retrieval.</param>
        /// <param name="connection">The database connection from which retrieve the data.</param>
        /// <typeparam name="T">Type of Response.</typeparam>
        /// <returns>A broker containing data that represents a response.</returns>
        T Retrieve<T>(Request<T> request, SQLiteConnection connection) where T : Response;

        /// <summary>
        /// Retrieve the data of response asynchronously.
        /// </summary>
        /// <param name="request">The request that triggers the retrieval.</param>
        /// <param name="connection">The database connection from which retrieve the data.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <typeparam name="T">Type of Response requested.</typeparam>
        /// <returns>The <see cref="Response"/> asynchronously.</returns>
        Task<T> RetrieveAsync<T>(Request<T> request, SQLiteConnection connection, CancellationToken cancellationToken) where T : Response;

        /// <summary>
        /// Update or insert the response data to the local cache.
        /// </summary>
        /// <param name="response">Response to store.</param>
        void Store(Response response);

        /// <summary>
        /// Update or insert the response data asynchronously to the local cache.
        /// </summary>
        /// <param name="response">Response to store.</param>
        /// <returns>A <see cref="Task"/> that represents the asynchronous cache operation.</returns>
        Task StoreAsync(Response response);
    }
}
