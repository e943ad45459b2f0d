using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A provider class derives from this class to provide the data that is used to describe the problem space to be explored at which point that is explored.  
    /// </summary>
    public abstract class ReportElementProvider
    {
        /// <summary>
        /// Retrieves the dimension tree for a specified data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance whose dimensions are to be retrieved.</param>
        /// <returns>
        /// A tree of <see cref="ReportElementNode"/> objects that represent the dimensions and available indexing and sorting in the specified
        /// <paramref name="dataInstance"/>.
        /// </returns>
        public abstract ReportElementNode GetElementTree(DataInstance dataInstance);

        /// <summary>
        /// Provides the credential to communicate with the back-end server.
        /// </summary>
        /// <value>
        /// The credential.
        /// </value>
        protected ICredential Credential { get; }

        /// <summary>
        /// Gets the connection information.
        /// </summary>
        /// <value>
        /// The connection information.
        /// </value>
        protected ConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Gets the sort order of the <see cref="ReportAdapterProviders"/>.
        /// </summary>
        /// <value>
        /// The sort order.
        /// </value>
        /// <remarks>
        /// The default value is <see cref="int.MaxValue"/>.
        /// </remarks>
        public virtual int SortOrder => int.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementProvider"/> class.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="connectionInfo">The connection information.</param>
        protected ReportElementProvider(ICredential credential, ConnectionInfo connectionInfo)
        {
            // Both values are get-only, so they are fixed for the provider's lifetime. Derived
            // classes read them to reach the back end; the sync and async subclasses both pass
            // them through here.
            this.Credential = credential;
            this.ConnectionInfo = connectionInfo;
        }
    }
}
