namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Threading;
    using System.Threading.Tasks;
    using Element = DataAccess.Element;

    /// <summary>
    /// Represents a base class for ONLY Elements response.
    /// <remarks>This class handles all the base response for elements.</remarks>
    /// </summary>
    /// <typeparam name="T"> The response whose data will be stored.</typeparam>
    /// <typeparam name="TRequest"> The request used to retrieve the response.</typeparam>
    internal abstract class ElementResponseCacheHandler<T, TRequest> : ResponseCacheHandler<T, TRequest>
                                                     where T : Response
                                                     where TRequest : Request<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementResponseCacheHandler{T, TRequest}"/> class.
        /// </summary>
        /// <param name="databaseFilePath"> The path of the Database File.</param>
        public ElementResponseCacheHandler(string databaseFilePath)
            : base(databaseFilePath)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementResponseCacheHandler{T,TRequest}"/> class.
        /// </summary>
        public ElementResponseCacheHandler()
        {
        }

        /// <inheritdoc/>
        protected abstract override T Retrieve(TRequest request, SQLiteConnection connection);

        /// <inheritdoc/>
        protected override async Task StoreInternalAsync(SQLiteConnection connection, T response, CancellationToken cancellationToken)
        {
            // Both paths share one implementation; the cancellation token is not used, so async
            // storing cannot be cancelled once it starts.
            await this.StoreInternal(connection, response).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts the element into the DataBase.
        /// </summary>
        /// <param name="connection">The <see cref="SQLiteConnection"/> Connection used.</param>
        /// <param name="response">The <see cref="ElementResponse"/> which will be stored.</param>
        /// <returns> The task in that the response will be stored.</returns>
        protected async override Task StoreInternal(SQLiteConnection connection, T response)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // ToElements decides which rows are written; the insert takes the list exactly as
            // returned.
            IList<Element> elements = ToElements(response);
            await DatabaseQueryHelper.InsertElements(connection, elements).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        protected abstract override bool ShouldResponseBeCached(T response);
    }
}
