using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Gets the elements of a workbook's data session, one request at a time per workbook, and
    /// reports cancellation and failure through events.
    /// </summary>
    public class GetElementsService : IGetElementsService
    {
        /// <summary>
        /// Holds the running request for each workbook, locked on the dictionary itself. An entry
        /// is removed when its request ends, whether it succeeds, fails or is canceled.
        /// </summary>
        private readonly Dictionary<Identity, Task<ReportElementResult>> requests = new Dictionary<Identity, Task<ReportElementResult>>();

        public event EventHandler<GetElementsErrorEventArgs> OnError = delegate { };

        public event EventHandler<GetElementsCanceledEventArgs> Canceled = delegate { };

        public Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession)
        {
            return GetElements(workbookIdentity, dataSession, GetElementsOption.MostCurrent);
        }

        /// <summary>
        /// A request made while another one for the same workbook runs gets the running one.
        /// </summary>
        public Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession, GetElementsOption getElementsOption)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // A later caller for the same workbook gets the running task. Its own data session and
            // option are ignored.
            lock (this.requests)
            {
                if (!this.requests.TryGetValue(workbookIdentity, out var request))
                {
                    request = GetElementsInternal(workbookIdentity, dataSession, getElementsOption);
                    this.requests[workbookIdentity] = request;
                }

                return request;
            }
        }

        public bool IsGettingElements(Identity workbookIdentity)
        {
            lock (this.requests)
            {
                // A null identity returns false instead of making the dictionary throw.
                return workbookIdentity != null && this.requests.ContainsKey(workbookIdentity);
            }
        }

        private async Task<ReportElementResult> GetElementsInternal(Identity workbookIdentity, DataSession dataSession, GetElementsOption getElementsOption)
        {
            // Read before any await, so both events report the instance the request started with.
            var dataInstance = dataSession.DataInstance;
            try
            {
                // Yields first, so the rest runs after the request is stored under the lock.
                await Task.Yield();
                // No token is passed, so cancellation can only come from inside the data session.
                return await dataSession.GetElementsAsync(getElementsOption, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (IsCanceled(ex))
            {
                // Cancellation is tested first because OperationCanceledException is not critical
                // and would otherwise also be reported through OnError.
                this.Canceled(this, new GetElementsCanceledEventArgs(dataInstance));
                throw;
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                // Critical exceptions raise no event, but they are still rethrown and the entry is
                // still removed.
                this.OnError(this, new GetElementsErrorEventArgs(dataInstance, ex));
                throw;
            }
            finally
            {
                lock (this.requests)
                {
                    // Because of the yield, this removal can never run before GetElements has
                    // stored the task. Otherwise a finished request could leave a stale entry
                    // behind.
                    this.requests.Remove(workbookIdentity);
                }
            }
        }

        /// <summary>
        /// An AggregateException counts as canceled only when the first inner exception of its
        /// flattened form is an OperationCanceledException.
        /// </summary>
        private static bool IsCanceled(Exception ex)
        {
            return ex is OperationCanceledException
                || (ex is AggregateException aggregate && aggregate.Flatten().InnerException is OperationCanceledException);
        }
    }
}
