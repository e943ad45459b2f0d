/*
 * Sends a request and returns the response type that the request declares, either directly or as a
 * cancellable task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Planning.Client
{
    public interface IDataProvider
    {
        TResponse Submit<TResponse>(Request<TResponse> request) where TResponse : Response;

        Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response;
    }
}
