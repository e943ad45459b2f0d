namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    /// <summary>
    /// Provides a set of methods to query the various data services.
    /// </summary>
    public sealed class PlanningDataProvider : IDisposable
    {
        private readonly List<IDataSource> dataSources = new List<IDataSource>();
        private readonly List<IDataCache> dataCaches = new List<IDataCache>();
        private readonly ConcurrentDictionary<string, Response> responseCache = new ConcurrentDictionary<string, Response>();
        private readonly Dictionary<string, SemaphoreSlim> requestLocks = new Dictionary<string, SemaphoreSlim>();
        private readonly object generalLock = new object();

        /// <summary>
        /// Submits the specified <see cref="Client.Request{TResponse}"/> to one of the
        /// registered <see cref="IDataSource"/> instances to obtain a corresponding
        /// <see cref="Client.Response"/>.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="request"/> is <see langword="null"/>.</exception>
        public TResponse Submit<TResponse>(Request<TResponse> request) where TResponse : Response
        {
            // The synchronous wrapper unwraps the AggregateException from Result, so callers catch
            // the exception the data source or cache actually threw.
            try
            {
                return this.SubmitAsync(request, CancellationToken.None).Result;
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Unlike the overload above, this one does not unwrap, so failures reach the caller
        /// wrapped in an AggregateException.
        /// </summary>
        public TResponse Submit<TResponse>(Request<TResponse> request, bool cacheResponse) where TResponse : Response
        {
            return this.SubmitAsync(request, CancellationToken.None, cacheResponse).Result;
        }
        /// <summary>
        /// Asynchronously submits the specified <see cref="Client.Request{TResponse}"/> to
        /// one of the registered <see cref="IDataSource"/> instances to obtain a
        /// corresponding <see cref="Client.Response"/>.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="request"/> is <see langword="null"/>.</exception>
        public async Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response
        {
            return await SubmitAsync(request, cancellationToken, cacheResponse: false).ConfigureAwait(false);
        }

        /// <summary>
        /// Data sources are tried in registration order and the first non-null response wins.
        /// Responses are cached only when cacheResponse is true.
        /// </summary>
        public async Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken, bool cacheResponse) where TResponse : Response
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Requests with the same MethodName run one at a time, and requests with different
            // names can run concurrently. The lock is held across the data source call and all
            // cache writes.
            var response = await LockAsync(this.ObtainRequestLock(request.MethodName),
                                           async () =>
                                           {
                                               // Iterate the data sources.
                                               foreach (var dataSource in this.dataSources)
                                               {
                                                   // Obtain a response from the current data source.
                                                   Response innerResponse = await dataSource.GetResponseAsync<TResponse, Request<TResponse>>(request, cancellationToken).ConfigureAwait(false);
                                                   // A null response passes the request on to the next
                                                   // data source. If every source returns null, the
                                                   // method returns null.
                                                   if (innerResponse == null) // The data source doesn't recognize the request.
                                                       continue;
                                                   // Cache the response
                                                   if (cacheResponse)
                                                   {
                                                       // Every registered cache receives the response, in
                                                       // registration order. Each cache is awaited before
                                                       // the next one starts.
                                                       foreach (var dataCache in this.dataCaches)
                                                       {
                                                           // Pass member access responses to the data caches.
                                                           if (!(innerResponse is MemberAccessResponse memberAccessResponse))
                                                               Logger.WriteVerbose("Cached responses are currently limited to instances of the " + 
                                                                                   $"{nameof(MemberAccessResponse)} type.");
                                                           else                                                    
                                                               await dataCache.CacheResponseAsync(memberAccessResponse, cancellationToken).ContinueWith(prevTask =>
                                                               {
                                                                   // Examine results
                                                                   var result = prevTask.Status == TaskStatus.RanToCompletion && prevTask.Result;
                                                                   if (!result)
                                                                       Logger.WriteVerbose($"A data cache of type: {dataCache.GetType().Name} could not " +
                                                                                           $"store response of type: {innerResponse.GetType().Name}");

                                                                   // Examine exceptions
                                                                   var exception = prevTask.Exception;
                                                                   if (exception != null)
                                                                       Logger.LogException(exception);
                                                               }).ConfigureAwait(false);
                                                       }
                                                   }
                                                   // The cast uses as, so a response that is not a
                                                   // TResponse comes back as null rather than throwing.
                                                   return innerResponse as TResponse;
                                               }

                                               // Unhandled request
                                               return null;
                                           },
                                           cancellationToken).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// One semaphore is created per distinct method name and kept for the lifetime of the
        /// provider. Both the check and the insert run under generalLock because Dictionary is not
        /// thread-safe.
        /// </summary>
        private SemaphoreSlim ObtainRequestLock(string methodName)
        {
            SemaphoreSlim semaphore;
            lock (this.generalLock)
            {
                if (this.requestLocks.TryGetValue(methodName, out semaphore))
                    return semaphore;

                semaphore = new SemaphoreSlim(1, 1);
                this.requestLocks.Add(methodName, semaphore);

                return semaphore;
            }
        }

        /// <summary>
        /// If WaitAsync is cancelled, the exception is thrown before the semaphore is acquired, so
        /// the finally block never releases a slot it does not hold.
        /// </summary>
        private static async Task<T> LockAsync<T>(SemaphoreSlim semaphore, Func<Task<T>> action, CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return await action().ConfigureAwait(false);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Clears all registered data caches.
        /// </summary>
        public void ClearCache()
        {
            // Each cache is cleared in registration order.
            foreach (var dataCache in this.dataCaches)
                dataCache?.Clear();
        }

        /// <summary>
        /// Registers a data source with the current instance.
        /// </summary>
        /// <param name="dataSource">The data source to register.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataSource"/> is <see langword="null"/>.</exception>
        /// <remarks>Protocol responses are submitted to all data sources in the order they were registered.</remarks>
        public void RegisterDataSource(IDataSource dataSource)
        {
            if (dataSource == null)
                throw new ArgumentNullException(nameof(dataSource));

            // Registration order sets priority in SubmitAsync, because the first source that
            // returns a response ends the search.
            this.dataSources.Add(dataSource);
        }

        /// <summary>
        /// Registers a data cache with the current instance.
        /// </summary>
        /// <param name="dataCache">The data cache to register.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataCache"/> is <see langword="null"/>.</exception>
        /// <remarks>Protocol responses are cached in all data caches in the order they were registered.</remarks>
        public void RegisterDataCache(IDataCache dataCache)
        {
            if (dataCache == null)
                throw new ArgumentNullException(nameof(dataCache));

            this.dataCaches.Add(dataCache);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Dispose the registered data sources.
            foreach (var dataSource in this.dataSources)
            {
                (dataSource as IDisposable)?.Dispose();
            }
            // Dispose the registered data caches.
            foreach (var dataCache in this.dataCaches)
            {
                (dataCache as IDisposable)?.Dispose();
            }
        }

        private readonly HashSet<string> handledResponses = new HashSet<string>();
    }
}
