/*
 * Answers planning requests and sequence queries from a SQLite cache file chosen by user name and
 * instance code, which is copied into an in-memory database on first use. The constructor only
 * resolves the file path through ElementDatabaseHelper; the Lazy field puts off
 * LoadDatabaseToMemory until GetResponseAsync reaches a handler or GetSequences opens a
 * PlanningDbContext. Each query first checks that the file still exists on disk and returns null
 * if it doesn't, so a missing cache reads as "no answer" rather than as an error. Dispose releases
 * the in-memory connection only if it was ever created.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    public sealed class DatabaseDataSource : IDataSource, IDisposable
    {
        private readonly string databaseFile;
        /// <summary>
        /// The default Lazy mode builds the in-memory copy once, even under concurrent first calls,
        /// and every caller then shares that connection. The file is copied only once, so later
        /// changes on disk are not seen by this instance.
        /// </summary>
        private readonly Lazy<SQLiteConnection> databaseConnection;

        public DatabaseDataSource(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(instanceCode));
            }

            databaseFile = ElementDatabaseHelper.GetDatabaseFileName(credential, instanceCode);
            databaseConnection = new Lazy<SQLiteConnection>(() => ElementDatabaseHelper.LoadDatabaseToMemory(databaseFile));
        }

        public void Dispose()
        {
            if (databaseConnection.IsValueCreated && databaseConnection.Value != null)
            {
                databaseConnection.Value.Dispose();
            }
        }

        public TResponse GetResponse<TResponse, TRequest>(TRequest request) where TResponse : Response where TRequest : Request<TResponse>
        {
            // Synchronous wrapper that waits on GetResponseAsync with no cancellation. Because it
            // waits through Result, any failure comes out wrapped in an AggregateException.
            return GetResponseAsync<TResponse, TRequest>(request, CancellationToken.None).Result;
        }

        public async Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken) where TResponse : Response where TRequest : Request<TResponse>
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!File.Exists(databaseFile))
            {
                return null;
            }

            // The request's MethodName selects the handler, and that handler, not this class,
            // reads from the shared in-memory connection.
            var handler = ResponseCacheHandlerFactory.Create(request.MethodName);
            // A method with no handler gives null, meaning no cached answer.
            if (handler == null)
            {
                return null;
            }

            return await (handler?.RetrieveAsync<TResponse>(request, databaseConnection.Value, cancellationToken)).ConfigureAwait(false);
        }

        public SequenceResult GetSequences()
        {
            if (!File.Exists(this.databaseFile))
            {
                return null;
            }

            // A context built over an existing connection does not own it, so disposing the
            // context here leaves the in-memory database open for later calls.
            using (var databaseContext = new PlanningDbContext(this.databaseConnection.Value))
            {
                // If there is no InstanceProperties row, or its LastUpdated is null, the value
                // falls back to DateTime.MinValue.
                var lastUpdated = databaseContext.InstanceProperties.FirstOrDefault()?.LastUpdated ?? DateTime.MinValue;
                // ToArray runs the projection query first, and each SequenceItem is then built in
                // memory. LINQ to Entities cannot translate a constructor call that takes
                // arguments.
                var sequences = databaseContext.Entities.Select(e => new { e.Id, e.Type, e.SequenceNumber }).ToArray().Select(
                    e => new SequenceItem(e.Type, e.Id, e.SequenceNumber));

                return new SequenceResult(sequences, lastUpdated);
            }
        }
    }
}
