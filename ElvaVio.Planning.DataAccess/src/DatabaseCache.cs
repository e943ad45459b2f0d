using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Connection;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Defines a database-backed cache implementation.
    /// </summary>
    public class DatabaseCache : IDataCache
    {
        #region Fields/Consts

        private readonly string databaseFilePath;

        private readonly Func<bool> initialize;

        private Lazy<bool> isInitialized;
        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the cache handle async operations.
        /// </summary>
        public bool SupportsAsync { get { return true; } }
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseCache"/> class.
        /// </summary>
        /// <param name="credential">An <see cref="ICredential"/>.</param>
        /// <param name="instanceCode">A valid Planning instance code.</param>
        public DatabaseCache(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("The instance code cannot be null or empty.");
            }

            // The file path depends on both the credential and the instance code, so each account
            // and instance gets its own database file.
            this.databaseFilePath = ElementDatabaseHelper.GetDatabaseFileName(credential, instanceCode);
            // Lazy<bool> runs this wipe-and-create step once, on the first cache call, and not in
            // the constructor. Its result is stored, so a false result makes every later
            // CacheResponseAsync return false until Clear.
            this.initialize = () =>
            {
                // Discard the existing database.
                if (!DeleteCache())
                {
                    return false;
                }

                using (Task<bool> task = ElementDatabaseHelper.CreateDatabase(ElementDatabaseHelper.GetConnectionString(this.databaseFilePath)))
                {
                    // Result blocks this thread until the database exists; callers wait here on
                    // first use.
                    if (!task.Result)
                    {
                        Logger.WriteError("The Planning element database couldn't be created.");
                        return false;
                    }
                }

                return true;
            };
            this.isInitialized = new Lazy<bool>(this.initialize);
        }
        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Caches the entities contained in the specified response.
        /// </summary>
        /// <param name="response">A <see cref="Response"/>.</param>
        /// <returns><c>true</c> if saving is successful, <c>false</c> otherwise.</returns>
        public bool CacheResponse(Response response)
        {
            // Blocks on the async version, so any fault comes out wrapped in an AggregateException
            // and not as the original exception.
            return this.CacheResponseAsync(response, CancellationToken.None).Result;
        }

        /// <summary>
        /// Asynchronously caches the entities contained in the specified response.
        /// </summary>
        /// <param name="response">A <see cref="Response"/>.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A task that represents the asynchronous caching operation.</returns>
        public async Task<bool> CacheResponseAsync(Response response, CancellationToken cancellationToken)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // The first call here creates the database, so the wipe happens on first use and not
            // at construction.
            if (!this.isInitialized.Value)
            {
                return false;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // The factory can return null when no handler matches the response; that case is
            // reported as false and nothing is stored.
            var cacheHandler = ResponseCacheHandlerFactory.Create(this.databaseFilePath, response);
            if (cacheHandler != null)
            {
                await cacheHandler.StoreAsync(response).ConfigureAwait(false);
            }

            return cacheHandler != null;
        }

        /// <summary>
        /// Deletes existing cached data.
        /// </summary>
        public void Clear()
        {
            // Only the file is removed here; isInitialized is reset, so the database is rebuilt on
            // the next cache call.
            this.DeleteCache();
            this.isInitialized = new Lazy<bool>(this.initialize);
        }
        #endregion

        #region Private Methods

        private bool DeleteCache()
        {
            if (File.Exists(this.databaseFilePath))
            {
                try
                {
                    // Only IOException is caught; any other exception from File.Delete goes to the
                    // caller.
                    File.Delete(this.databaseFilePath);
                }
                catch (IOException ex)
                {
                    Logger.LogException(ex, "Error deleting the elements database cache.");
                    return false;
                }
            }

            return true;
        }
        #endregion
        #endregion
    }
}
