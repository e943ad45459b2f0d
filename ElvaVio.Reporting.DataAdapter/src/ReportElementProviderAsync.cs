using System;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides the means for discovering the data hierarchy in an asynchronous manner.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="ReportElementProviderAsync"/>s are used in discovery of data and their hierarchies that underpin the query and 
    /// table building functionality for data retrieval and analysis. They also provide supporting information such as dimension tree 
    /// structure and data indexing functionality for efficiency in calculation.
    /// </para>
    /// <para>
    /// Derived classes are expected to provide the definition of
    /// data (in particular, the dimension tree and data indexes) accessible through its associated
    /// <see cref="DataInstance"/>.
    /// </para>
    /// </remarks>
    public abstract class ReportElementProviderAsync : ReportElementProvider
    {
        /// <summary>
        /// Retrieves the dimension tree for the specified data instance, asynchronously.
        /// </summary>
        /// <param name="dataInstance">The data instance whose dimensions are to be retrieved.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        /// <returns>
        /// A tree of <see cref="ReportElementNode"/> objects that represent the dimensions and available indexing and sorting in the specified
        /// <paramref name="dataInstance"/>.
        /// </returns>
        public abstract Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken);

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementProviderAsync" /> class.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="connectionInfo">The connection information.</param>
        protected ReportElementProviderAsync(ICredential credential, ConnectionInfo connectionInfo) : base(credential, connectionInfo)
        {
        }

        /// <summary>
        /// Retrieves the dimension tree for the specified data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance whose dimensions are to be retrieved.</param>
        /// <returns>
        /// A tree of <see cref="ReportElementNode"/> objects that represent the dimensions and available indexing and sorting in the specified
        /// <paramref name="dataInstance"/>.
        /// </returns>
        /// <exception cref="System.AggregateException">Exceptions thrown as an <see cref="AggregateException"/> when
        /// <see cref="Task.Result"/> is called on the returned task.
        /// </exception>
        public override ReportElementNode GetElementTree(DataInstance dataInstance)
        {
            try
            {
                // Blocks until the async tree is ready. CancellationToken.None means synchronous
                // callers cannot cancel. Task.Result wraps any failure in an AggregateException.
                return GetElementTree(dataInstance, CancellationToken.None).Result;
            }
            catch (AggregateException e)
            {
                // Unwraps so callers see the provider's own exception type rather than
                // AggregateException. Only the first inner exception is surfaced, and rethrowing
                // this way gives it a new stack trace starting here.
                throw e.InnerException;
            }
        }
    }
}
