/*
 * Wraps one provider of instance data around a single current DataInstance, so callers fetch
 * elements, values, calendars and cell-explore results without passing the instance each time.
 * Requests for elements go to the provider's async retrieval; their outcome and any data-source or
 * element-access failure update the IsValid flag. The provider's element-retrieval events are
 * relayed only when they concern the current instance. The constructor subscribes to these events,
 * and CleanUp unsubscribes them, so each session should be cleaned up once it is no longer used.
 */
namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// A logical container for instanced specific data retrieval methods that maintains validity.
    /// </summary>
    public class DataSession
    {
        private readonly IInstanceDataProvider instanceDataProvider;
        private DataInstance dataInstance;

        public DataInstance DataInstance 
        {
            get
            {
                return this.dataInstance;
            }

            set 
            {
                // Instances with the same Id count as unchanged, so no DataInstanceChanging event
                // is raised and the stored instance object is kept.
                if (this.dataInstance?.Id == value?.Id)
                {
                    return;
                }

                var args = new InstanceChangedEventArgs<DataInstance>(this.dataInstance, value);

                // No null check is needed because the event starts with a no-op handler; a
                // subscriber sets IsCanceled to keep the old instance.
                this.DataInstanceChanging(this, args);

                if (args.IsCanceled)
                {
                    return;
                }

                // Calling the setter from the constructor raises DataInstanceChanging with a null
                // old instance, before any outside handler can subscribe.
                this.dataInstance = value;
            }
        }

        /// <summary>
        /// Asked from the provider on each read, for whichever instance is current at that moment.
        /// </summary>
        public CalendarManager CalendarManager => this.instanceDataProvider.GetCalendarManager(this.DataInstance);

        /// <summary>
        /// False whenever the provider is logged out, without asking it about instance data.
        /// </summary>
        public bool HasData => this.instanceDataProvider.IsLoggedIn && this.instanceDataProvider.HasInstanceData(this.DataInstance);

        public event EventHandler<DataInstanceEventArgs> GetElementsStarted;

        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        public bool IsGettingElements => this.instanceDataProvider.IsGettingElements(this.DataInstance);

        public event EventHandler<InstanceChangedEventArgs<DataInstance>> DataInstanceChanging = (a, c) => { };

        /// <summary>
        /// Starts true; Close and failed or empty retrievals clear it, and a later retrieval that
        /// returns element trees sets it true again.
        /// </summary>
        public virtual bool IsValid { get; private set; } = true;

        public DataSession(DataInstance dataInstance, IInstanceDataProvider instanceDataProvider)
        {
            this.DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.instanceDataProvider = instanceDataProvider ?? throw new ArgumentNullException(nameof(instanceDataProvider));
            this.AddEventHandlers();
        }

        public void Close()
        {
            this.IsValid = false;
        }

        public ReportElementResult GetElements()
        {
            return this.GetElements(GetElementsOption.LastRetrieved);
        }
    
        public ReportElementResult GetElements(GetElementsOption getElementsOption)
        {
            // Blocks the calling thread until the provider's task ends, and exceptions pass
            // through unwrapped by GetResult.
            return this.GetElementsAsync(getElementsOption, CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<ReportElementResult> GetElementsAsync(GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            try
            {
                var result = await this.instanceDataProvider.GetElementsAsync(this.DataInstance, getElementsOption, cancellationToken).ConfigureAwait(false);
                // A null result, null ElementTrees or an empty sequence all mark the session
                // invalid, yet the result is still returned.
                this.IsValid = result?.ElementTrees?.Any() == true;
                return result;
            }
            catch (DataSourceException)
            {
                this.IsValid = false;
                throw;
            }
            catch (AggregateException e) when (e.Flatten().InnerException is DataSourceException)
            {
                this.IsValid = false;
                throw;
            }
            catch (ElementAccessException)
            {
                // Exceptions of any other type leave IsValid unchanged and propagate as thrown.
                this.IsValid = false;
                throw;
            }
            catch (AggregateException e) when (e.Flatten().InnerException is ElementAccessException)
            {
                this.IsValid = false;
                throw;
            }
        }

        public IEnumerable<DataInstance> GetInstances()
        {
            return this.instanceDataProvider.GetInstances();
        }

        public CellExplorerResult GetCellExploreResult(IEnumerable<ReportElement> elements)
        {
            return this.instanceDataProvider.GetCellExploreResult(elements, this.dataInstance);
        }

        public bool CheckSession()
        {
            return this.instanceDataProvider.ValidateCredential();
        }

        /// <summary>
        /// The operation token is forwarded unchanged; only the current instance is added to the
        /// request.
        /// </summary>
        internal ReportValueResult GetValues(ReportValueRequest request, CancellationToken cancellationToken, DataAdapterOperationToken operationToken)
        {
            return this.instanceDataProvider.GetValues(this.DataInstance, request, cancellationToken, operationToken);
        }

        /// <summary>
        /// Without this, the provider keeps referencing the session and its handlers keep running
        /// after it is discarded.
        /// </summary>
        internal void CleanUp()
        {
            this.DisconnectEventHandler();
        }

        private void AddEventHandlers()
        {
            this.instanceDataProvider.GetElementsStarted += this.InstanceDataProviderGetElementsStarted;
            this.instanceDataProvider.ElementResultCompleted += this.InstanceDataProviderElementResultCompleted;
        }

        private void DisconnectEventHandler()
        {
            this.instanceDataProvider.GetElementsStarted -= this.InstanceDataProviderGetElementsStarted;
            this.instanceDataProvider.ElementResultCompleted -= this.InstanceDataProviderElementResultCompleted;
        }

        private void InstanceDataProviderElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Events for other instances are dropped, so several sessions can share one provider
            // and each sees only its own results.
            if (e.Instance.Equals(this.DataInstance))
            {
                this.ElementResultCompleted?.Invoke(this, e);
            }
        }

        private void InstanceDataProviderGetElementsStarted(object sender, DataInstanceEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (e.Instance.Equals(this.DataInstance))
            {
                this.GetElementsStarted?.Invoke(this, e);
            }
        }
    }
}
