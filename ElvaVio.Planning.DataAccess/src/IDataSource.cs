namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the contract for retrieving planning responses.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Gets the response from the cache.
        /// </summary>
        /// <param name="request">The request to create the <see cref="Response"/>.</param>
        /// <typeparam name="TRequest">The type of the request.</typeparam>
        /// <typeparam name="TResponse">The type of the response to retrieve.</typeparam>
        /// <returns>The <see cref="Response"/>.</returns>
        TResponse GetResponse<TResponse, TRequest>(TRequest request)
			where TResponse : Response
			where TRequest : Request<TResponse>;

        /// <summary>
        /// Gets a response asynchronously from the cache.
        /// </summary>
        /// <param name="request">The request to create the <see cref="Response"/>.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <typeparam name="TRequest">The type of the request.</typeparam>
        /// <typeparam name="TResponse">The type of the response to retrieve.</typeparam>
        /// <returns>The <see cref="Response"/> asynchronously.</returns>
        Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken) 
            where TResponse : Response
            where TRequest : Request<TResponse>;

        /// <summary>
        /// Returns the important sequence numbers.
        /// </summary>
        /// <returns>Returns an instance of type <see cref="SequenceResult"/>.</returns>
        SequenceResult GetSequences();
    }
}
