using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Joins the element trees of an adapter's <see cref="ReportElementProvider">providers</see> into one
    /// <see cref="ReportElementResult"/>, in the providers' sort order.
    /// </summary>
    public abstract class ReportElementAggregator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementAggregator"/> class.
        /// </summary>
        /// <param name="credential">The credential the providers use.</param>
        /// <param name="connectionInfo">The connection the providers use.</param>
        protected ReportElementAggregator(ICredential credential, ConnectionInfo connectionInfo)
        {
            this.Credential = credential;
            this.ConnectionInfo = connectionInfo;
        }

        protected ICredential Credential { get; }

        protected ConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Gets the providers of the element trees.
        /// </summary>
        protected abstract IEnumerable<ReportElementProvider> ElementProviders { get; }

        /// <summary>
        /// Gets a value indicating whether the providers are called one after another instead of in parallel.
        /// </summary>
        protected virtual bool DisableParallelProviderProcessing => false;

        /// <summary>
        /// Gets the elements of the specified data instance.
        /// </summary>
        public ReportElementResult GetElements(DataInstance dataInstance)
        {
            return this.GetElements(dataInstance, CancellationToken.None);
        }

        /// <summary>
        /// Gets the elements of the specified data instance. With parallel processing a provider's failure comes
        /// as an <see cref="AggregateException"/>.
        /// </summary>
        public ReportElementResult GetElements(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            var providers = this.ElementProviders.ToArray();
            var trees = new ReportElementNode[providers.Length];

            if (this.DisableParallelProviderProcessing)
            {
                for (int i = 0; i < providers.Length; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    trees[i] = GetElementTree(providers[i], dataInstance, cancellationToken);
                }
            }
            else
            {
                Parallel.For(0, providers.Length, new ParallelOptions { CancellationToken = cancellationToken },
                    i => trees[i] = GetElementTree(providers[i], dataInstance, cancellationToken));
            }

            var result = new ReportElementResult();
            // OrderBy is stable, so providers with equal sort orders keep their order.
            foreach (var tree in Enumerable.Range(0, providers.Length).OrderBy(i => providers[i].SortOrder).Select(i => trees[i]))
            {
                if (tree != null)
                {
                    result.AddElementTree(tree);
                }
            }

            result.SetComplete();
            return result;
        }

        private static ReportElementNode GetElementTree(ReportElementProvider provider, DataInstance dataInstance, CancellationToken cancellationToken)
        {
            if (provider is ReportElementProviderAsync asyncProvider)
            {
                return asyncProvider.GetElementTree(dataInstance, cancellationToken).GetAwaiter().GetResult();
            }

            return provider.GetElementTree(dataInstance);
        }
    }
}
