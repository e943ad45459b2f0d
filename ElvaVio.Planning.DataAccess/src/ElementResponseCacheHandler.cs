/*
 * Generic base for the SQLite response caches. It adapts the untyped IResponseCacheHandler calls
 * to a handler's TRequest and TResponse and routes them to the abstract Retrieve and StoreInternal
 * that subclasses implement. Retrieval runs on a connection the caller owns. Storing opens its own
 * connection to the file path given at construction and commits all of StoreInternal's writes in
 * one transaction. The static helpers give subclasses a context over a connection and element rows
 * ordered by SortOrder, and instance properties are read once per handler and then kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    using System.Data.SQLite;

    internal abstract class ElementResponseCacheHandler<TResponse, TRequest> : IResponseCacheHandler
        where TResponse : Response
        where TRequest : Request<TResponse>
    {
        private readonly string databaseFilePath;
        private InstanceProperty instanceProperties;

        protected abstract TResponse Retrieve(TRequest request, SQLiteConnection connection);

        protected abstract Task StoreInternal(SQLiteConnection connection, TResponse response);

        protected abstract bool ShouldResponseBeCached(TResponse response);

        protected ElementResponseCacheHandler(string databaseFilePath)
        {
            if (string.IsNullOrEmpty(databaseFilePath)) throw new ArgumentException("The value can't be null or empty.", nameof(databaseFilePath));

            this.databaseFilePath = databaseFilePath;
        }

        protected ElementResponseCacheHandler()
        {
        }

        /// <inheritdoc />
        public T Retrieve<T>(Request<T> request, SQLiteConnection connection)
            where T : Response
        {
            // The casts through object convert between the two sets of type parameters; a request
            // that is not a TRequest throws InvalidCastException.
            return (T)(object)Retrieve((TRequest)(object)request, connection);
        }

        /// <inheritdoc />
        public Task<T> RetrieveAsync<T>(Request<T> request, SQLiteConnection connection, CancellationToken cancellationToken)
            where T : Response
        {
            // The token only stops the task from starting if it is already cancelled; once
            // Retrieve runs, the token is not observed.
            return Task.Run(() => (T)(object)Retrieve((TRequest)(object)request, connection), cancellationToken);
        }

        /// <inheritdoc />
        public void Store(Response response)
        {
            if (!(response is TResponse))
            {
                throw new ArgumentException("The response must be of type: " + typeof(TResponse).Name, nameof(response));
            }

            // The type is checked here so the caller gets the ArgumentException directly. The
            // store then runs on the thread pool while this thread blocks, and GetResult rethrows
            // its exception without wrapping it in an AggregateException.
            Task.Run(() => StoreAsync(response)).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public async Task StoreAsync(Response response)
        {
            if (!(response is TResponse))
            {
                throw new ArgumentException("The response must be of type: " + typeof(TResponse).Name, nameof(response));
            }

            // Each store opens a fresh connection whose connection string holds only the data
            // source path.
            using (SQLiteConnection connection = new SQLiteConnection($"Data Source={databaseFilePath}"))
            {
                await connection.OpenAsync().ConfigureAwait(false);
                using (var transaction = connection.BeginTransaction())
                {
                    await StoreInternal(connection, (TResponse)response).ConfigureAwait(false);
                    // If StoreInternal throws, Commit is skipped and disposing the transaction
                    // rolls back every row it wrote.
                    transaction.Commit();
                }
            }
        }

        protected static PlanningDbContext GetPlanningDbContext(SQLiteConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            return new PlanningDbContext(connection);
        }

        protected static IEnumerable<Element> GetElements(PlanningDbContext planningDbContext, ModelElementType elementType)
        {
            if (planningDbContext == null) throw new ArgumentNullException(nameof(planningDbContext));

            return planningDbContext.Elements
                .Join(planningDbContext.Entities, element => element.EntityId, entity => entity.Id, (element, entity) => new { element, entity })
                .Where(s => s.entity.Type == elementType)
                .OrderBy(s => s.element.SortOrder)
                .Select(s => s.element);
        }

        /// <summary>
        /// Callers depend on the SortOrder ordering, for instance to see a parent before its
        /// children when rebuilding a tree.
        /// </summary>
        protected static IEnumerable<Element> GetElements(PlanningDbContext planningDbContext, string entityId)
        {
            if (planningDbContext == null) throw new ArgumentNullException(nameof(planningDbContext));

            return planningDbContext.Elements
                .Join(planningDbContext.Entities, element => element.EntityId, entity => entity.Id, (element, entity) => new { element, entity })
                .Where(s => s.entity.Id == entityId)
                .OrderBy(s => s.element.SortOrder)
                .Select(s => s.element);
        }

        protected static Element CreateElement(IEntity entity, string entityId, int sortOrder, string parentId)
        {
            // Only the identity, position and parent link are copied; subclasses set ShortName and
            // other fields afterwards.
            return new Element { Id = entity.Id, Name = entity.Name, UniqueName = entity.UniqueName, EntityId = entityId, SortOrder = sortOrder, ParentId = parentId };
        }

        protected InstanceProperty GetInstanceProperties(PlanningDbContext planningDbContext)
        {
            // The first row read is kept for the life of the handler; if there is none, the null
            // is not kept, so the next call queries again.
            return instanceProperties ?? (instanceProperties = planningDbContext.InstanceProperties.FirstOrDefault());
        }
    }
}
