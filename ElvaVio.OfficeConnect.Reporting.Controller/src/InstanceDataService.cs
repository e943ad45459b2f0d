using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// The program's data service: owns the <see cref="DataAdapterManager"/> and keeps, per data
    /// instance, the element result and the calendars last retrieved.
    /// </summary>
    public class InstanceDataService : IInstanceDataService
    {
        private readonly DataAdapterManager adapterManager;
        /// <summary>
        /// Concurrent because GetElementsAsync writes here after ConfigureAwait(false), possibly on
        /// a pool thread.
        /// </summary>
        private readonly ConcurrentDictionary<DataInstance, ReportElementResult> elementResults = new ConcurrentDictionary<DataInstance, ReportElementResult>();
        private readonly ConcurrentDictionary<DataInstance, CalendarResult> calendarResults = new ConcurrentDictionary<DataInstance, CalendarResult>();
        private readonly ConcurrentDictionary<DataInstance, CalendarManager> calendarManagers = new ConcurrentDictionary<DataInstance, CalendarManager>();
        /// <summary>
        /// The number of element requests in flight for each instance.
        /// </summary>
        private readonly ConcurrentDictionary<DataInstance, int> elementRequests = new ConcurrentDictionary<DataInstance, int>();

        /// <summary>
        /// Creates the service over the data adapters, sharing the log-on session with the other
        /// add-ins of this machine.
        /// </summary>
        public InstanceDataService(IDataAdapterClient client)
            : this(new DataAdapterManager(client, SharedSessionService.CreateCredentialStore(), SharedSessionService.CreateLastActiveStore()))
        {
        }

        public InstanceDataService(DataAdapterManager adapterManager)
        {
            this.adapterManager = adapterManager ?? throw new ArgumentNullException(nameof(adapterManager));
            // Re-raised with this service as the sender.
            this.adapterManager.GetElementsStarted += (s, e) => GetElementsStarted?.Invoke(this, e);
            this.adapterManager.ElementResultCompleted += AdapterManagerElementResultCompleted;
            this.adapterManager.CalendarResultCompleted += AdapterManagerCalendarResultCompleted;
            this.adapterManager.CredentialsUpdated += AdapterManagerCredentialsUpdated;
        }

        public event EventHandler<DataInstanceEventArgs> GetElementsStarted;

        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        public event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        public bool IsLoggedIn { get; private set; }

        public DataAdapterManager DataAdapterManager => adapterManager;

        public IEnumerable<DataInstance> GetInstances() => adapterManager.GetInstances();

        public ReportElementResult GetReportElementResult(DataInstance dataInstance)
        {
            CheckInstance(dataInstance);
            elementResults.TryGetValue(dataInstance, out var result);
            return result;
        }

        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            CheckInstance(dataInstance);

            var cached = GetReportElementResult(dataInstance);
            // CachedOnly returns the cache even when it is null. MostCurrent always fetches. Other
            // options fetch only when nothing is cached.
            if (getElementsOption == GetElementsOption.CachedOnly || (cached != null && getElementsOption != GetElementsOption.MostCurrent))
            {
                return cached;
            }

            // A new key starts at 1. The finally block below decrements the count even on failure
            // or cancellation, so IsGettingElements turns false again.
            elementRequests.AddOrUpdate(dataInstance, 1, (i, n) => n + 1);
            try
            {
                var result = await adapterManager.GetElementsAsync(dataInstance, getElementsOption, cancellationToken).ConfigureAwait(false);
                // The last write wins between this and background completions.
                elementResults[dataInstance] = result;
                return result;
            }
            finally
            {
                // The entry is never removed; it drops back to 0.
                elementRequests.AddOrUpdate(dataInstance, 0, (i, n) => n - 1);
            }
        }

        public bool IsGettingElements(DataInstance dataInstance)
        {
            CheckInstance(dataInstance);
            return elementRequests.TryGetValue(dataInstance, out var count) && count > 0;
        }

        public bool HasInstanceData(DataInstance dataInstance)
        {
            CheckInstance(dataInstance);
            return elementResults.ContainsKey(dataInstance);
        }

        public CalendarManager GetCalendarManager(DataInstance dataInstance)
        {
            CheckInstance(dataInstance);
            // Not locked: two callers can both fetch, and the last stored manager wins.
            if (!calendarManagers.TryGetValue(dataInstance, out var manager))
            {
                // GetCalendars raises CalendarResultCompleted, which builds and stores the manager.
                var result = adapterManager.GetCalendars(dataInstance);
                // The fallback covers the case where the event stored nothing. A null result
                // leaves the manager null.
                if (!calendarManagers.TryGetValue(dataInstance, out manager) && result != null)
                {
                    manager = SetCalendars(dataInstance, result);
                }
            }

            return manager;
        }

        public CellExplorerResult GetCellExploreResult(IEnumerable<ReportElement> elements, DataInstance dataInstance)
        {
            return adapterManager.GetCellExplorerResult(elements, dataInstance);
        }

        public ReportValueResult GetValues(DataInstance dataInstance, ReportValueRequest reportValueRequest, CancellationToken cancellationToken, DataAdapterOperationToken operationToken)
        {
            CheckInstance(dataInstance);
            // Calendars are fetched first when missing; the result can still be null and is passed
            // on as is.
            if (!calendarResults.TryGetValue(dataInstance, out var calendarResult))
            {
                GetCalendarManager(dataInstance);
                calendarResults.TryGetValue(dataInstance, out calendarResult);
            }

            return adapterManager.GetValues(dataInstance, reportValueRequest, calendarResult, cancellationToken, operationToken);
        }

        public bool ValidateCredential() => adapterManager.ValidateCredential();

        public void RetainValidInstanceData(IEnumerable<DataInstance> validInstances)
        {
            // A null list removes all instance data; null entries are ignored.
            var valid = new HashSet<DataInstance>((validInstances ?? Enumerable.Empty<DataInstance>()).Where(i => i != null));
            // Snapshot of the keys. An instance held in several dictionaries appears more than
            // once, and removing it again does nothing.
            foreach (var instance in elementResults.Keys.Concat(calendarResults.Keys).Concat(calendarManagers.Keys).Where(i => !valid.Contains(i)).ToArray())
            {
                RemoveInstanceData(instance);
            }
        }

        public void CleanUp(bool clearSharedCredentials)
        {
            foreach (var instance in elementResults.Keys.Concat(calendarResults.Keys).Concat(calendarManagers.Keys).ToArray())
            {
                RemoveInstanceData(instance);
            }

            // Local caches are cleared before the adapter manager is cleaned up.
            adapterManager.CleanUp(clearSharedCredentials);
        }

        /// <summary>
        /// Leaves elementRequests alone, so counts of requests still in flight survive.
        /// </summary>
        private void RemoveInstanceData(DataInstance instance)
        {
            elementResults.TryRemove(instance, out _);
            calendarResults.TryRemove(instance, out _);
            calendarManagers.TryRemove(instance, out _);
        }

        private CalendarManager SetCalendars(DataInstance dataInstance, CalendarResult result)
        {
            var manager = new CalendarManager();
            manager.RegisterCalendars(result);
            // The result and the manager are stored together, since GetValues reads
            // calendarResults.
            calendarResults[dataInstance] = result;
            calendarManagers[dataInstance] = manager;
            return manager;
        }

        private void AdapterManagerCalendarResultCompleted(object sender, CalendarResultCompletedEventArgs e)
        {
            // Events without an instance or a result are ignored.
            if (e?.Instance != null && e.CalendarResult != null)
            {
                SetCalendars(e.Instance, e.CalendarResult);
            }
        }

        private void AdapterManagerElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            // Results refreshed in the background replace the cached ones.
            if (e.Success && e.Result != null)
            {
                // Failed or empty results keep the old cache entry.
                elementResults[e.Instance] = e.Result;
            }

            // Raised for failures too, after the cache is updated.
            ElementResultCompleted?.Invoke(this, e);
        }

        private void AdapterManagerCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            // Follows the latest credential update; false until the first one.
            IsLoggedIn = e.IsValid;
            CredentialsUpdated?.Invoke(this, e);
        }

        private static void CheckInstance(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }
        }
    }
}
