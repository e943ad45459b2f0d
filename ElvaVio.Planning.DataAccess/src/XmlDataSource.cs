/*
 * Reads cached responses back from XML files, one file per response type, named after the type
 * with an .xml extension, in a per-credential folder or a given root folder; these are the names
 * XmlCache writes. A missing file, or content that fails deserialization with
 * InvalidOperationException, yields null rather than an error, and this source provides no
 * sequence numbers.
 */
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
    /// Implementor of <see cref="IDataSource"/> for XML responses.
    /// </summary>
    public sealed class XmlDataSource : IDataSource
    {
        /// <summary>
        /// Set once in a constructor; the credential constructor derives it as XmlCache does, from
        /// local application data, the company and planning folders and the credential hash.
        /// </summary>
        private readonly string folderPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDataSource"/> class. 
        /// </summary>
        /// <param name="credential">The <see cref="ICredential"/> used for authentication.</param>
        /// <param name="instanceCode">The instance code that targets the server instance </param>
        public XmlDataSource(ICredential credential, string instanceCode)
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
            this.folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataAccessConstants.CompanyFolder, DataAccessConstants.PlanningFolder, credentialHash);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDataSource"/> class. 
        /// </summary>
        /// <param name="rootDataDirectory">The folder where the caches are saved.</param>
        public XmlDataSource(string rootDataDirectory)
        {
            this.folderPath = rootDataDirectory;
        }

        /// <inheritdoc/>
        public TResponse GetResponse<TResponse, TRequest>(TRequest request)
            where TResponse : Response
            where TRequest : Request<TResponse>
        {
            // Blocks on the async call; any exception from it arrives wrapped in an
            // AggregateException.
            return this.GetResponseAsync<TResponse, TRequest>(request, CancellationToken.None).Result;
        }

        /// <inheritdoc/>
        public async Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken)
           where TResponse : Response
           where TRequest : Request<TResponse>
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Stays null when the file does not exist.
            TResponse response = default(TResponse);
            try
            {
                string responseName = typeof(TResponse).Name;
                // The name comes from TResponse, not from the request, so every request for the
                // same response type reads the same file.
                string filePath = Path.Combine(this.folderPath, responseName + ".xml");

                if (File.Exists(filePath))
                {
                    response = await GeneralUtility.DeserializeDataAsync<TResponse>(filePath, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (InvalidOperationException)
            {
                // A deserialization failure reported as InvalidOperationException is treated as no
                // cached data; other exceptions propagate to the caller.
                response = null;
            }

            return response;
        }

        /// <inheritdoc />
        public SequenceResult GetSequences()
        {
            // Callers cannot get sequence numbers from the XML source.
            throw new NotSupportedException();
        }
    }
}
