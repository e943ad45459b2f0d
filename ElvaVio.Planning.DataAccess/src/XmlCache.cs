namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using ElvaVio.Planning.Client;
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// XML cache.
    /// </summary>
    public class XmlCache : IDataCache
    {
        private readonly string folderPath;
        /// <summary>
        /// Not readonly because Clear swaps in a new Lazy, so the folder is created again on the
        /// next write.
        /// </summary>
        private Lazy<bool> isInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlCache" /> class.
        /// </summary>
        /// <param name="credential">The <see cref="ICredential"/> instance used for authentication.</param>
        /// <param name="instanceCode">The instance code.</param>
        public XmlCache(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(instanceCode));
            }

            string credentialHash = HashingUtility.GenerateCodeFromCredential(credential, instanceCode);
            // The folder is derived from the credential and the instance code, so each user and
            // instance gets its own cache folder.
            this.folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataAccessConstants.CompanyFolder, DataAccessConstants.PlanningFolder, credentialHash);
            // The folder is created on the first cache write, not in the constructor.
            this.isInitialized = new Lazy<bool>(() =>
            {
                this.CreateFolderIfNotExists();
                return true;
            });
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="XmlCache"/> class.
        /// </summary>
        /// <param name="rootDataDirectory">The root directory that will host the cached responses</param>
        public XmlCache(string rootDataDirectory)
        {
            if (string.IsNullOrEmpty(rootDataDirectory))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rootDataDirectory));
            }

            this.folderPath = rootDataDirectory;
            this.isInitialized = new Lazy<bool>(() =>
            {
                this.CreateFolderIfNotExists();
                return true;
            });
        }

        /// <inheritdoc />
        public bool SupportsAsync => false;

        /// <inheritdoc />
        public bool CacheResponse(Response response)
        {
            // Blocks on the async call; the work runs on a task started below, which keeps this
            // wait from needing the caller's context.
            return this.CacheResponseAsync(response, CancellationToken.None).Result;
        }

        /// <inheritdoc />
        public async Task<bool> CacheResponseAsync(Response response, CancellationToken cancellationToken)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // covering our bases since we don't have a real async implementation for XML
            // there's no need to block a calling thread indefinitely, there might be a deadlock situation
            return await Task.Factory.StartNew(() =>
            {
                // Reading Value runs the folder creation once; an exception thrown there ends up
                // in the returned task.
                if (!this.isInitialized.Value)
                {
                    return false;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                // One file per response type: a later response of the same type overwrites the
                // earlier file.
                string filePath = Path.Combine(this.folderPath, response.GetType().Name + DataAccessConstants.XmlFileExtension);
                // As object, the response is written as its own type, the one XmlDataSource reads back.
                GeneralUtility.SerializeData(filePath, (object)response);
                return true;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void Clear()
        {
            // The result is not used; a failed delete is only logged, and the folder is still set
            // to be created again.
            this.ClearCache();
            this.isInitialized = new Lazy<bool>(() =>
            {
                this.CreateFolderIfNotExists();
                return true;
            });
        }

        /// <summary>
        /// Returns false when the folder could not be deleted; only IOException and
        /// NotSupportedException are caught, so other exceptions reach the caller.
        /// </summary>
        private bool ClearCache()
        {
            bool cachesDeleted;
            try
            {
                if (Directory.Exists(this.folderPath))
                {
                    Directory.Delete(this.folderPath, true);
                }
                cachesDeleted = true;
            }
            catch (IOException ex)
            {
                Logger.LogException(ex, "The folder hosting the XML caches couldn't be deleted.");
                cachesDeleted = false;
            }
            catch (NotSupportedException ex)
            {
                Logger.LogException(ex, "The path provided is not valid.");
                cachesDeleted = false;
            }
            return cachesDeleted;
        }

        private void CreateFolderIfNotExists()
        {
            if (!Directory.Exists(this.folderPath))
            {
                Directory.CreateDirectory(this.folderPath);
            }
        }
    }
}
