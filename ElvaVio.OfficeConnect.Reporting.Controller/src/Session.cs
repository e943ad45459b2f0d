namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Common;

    using OfficeConnect.DocumentModel.Managers;
    using OfficeConnect.Reporting.Common;

    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Provides a consistent experience by centrally managing all data access and operations.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Guards every read and replacement of the element-fetch completion source, so a result is
        /// never set on a source that another thread is swapping out.
        /// </summary>
        private readonly object taskCompletionSourceLock = new object();
        private object calendarLock = new object();
        /// <summary>
        /// Lazy without a factory builds the single shared session on first access with the
        /// parameterless constructor; Lazy defaults to thread-safe publication, so all callers see
        /// one instance.
        /// </summary>
        private static Lazy<Session> activeSession = new Lazy<Session>();
        private Lazy<DataAdapterManager> adapterManager;
        /// <summary>
        /// The calendar manager is stored with the instance it was built for, so a change of
        /// current instance can be detected and the calendars rebuilt.
        /// </summary>
        private (DataInstance, CalendarManager) calendarManager;
        private TaskCompletionSource<ReportElementResult> getElementsTaskCompletionSource;
        /// <summary>
        /// Set while the getter builds calendars, so calendar-completed events raised during that
        /// build do not replace the manager being registered.
        /// </summary>
        private bool initializingCalendarManager;
        private DataInstance dataInstance;
        private ReportElementResult reportElementResult;
        private DataInstance reportElementResultInstance;

        /// <summary>
        /// Gets the active session.
        /// </summary>
        public static Session ActiveSession
        {
            get
            {
                return activeSession.Value;
            }
        }

        public event EventHandler<AuthenticationStatusChangedEventArgs> AuthenticationStatusChanged;

        /// <summary>
        /// Gets the data adapter manager.
        /// </summary>
        public DataAdapterManager DataAdapterManager
        {
            get
            {
                this.CheckInitializationState();
                return this.adapterManager.Value;
            }
        }

        /// <summary>
        /// Gets the current data instance.
        /// </summary>
        public DataInstance CurrentInstance
        {
            get
            {
                this.CheckInitializationState();
                return this.dataInstance;
            }
        }

        /// <summary>
        /// Retrieves all of the instances available for each adapter.
        /// </summary>
        /// <returns>IEnumerable{DataInstance}.</returns>
        public IEnumerable<DataInstance> GetInstances()
        {
            this.CheckInitializationState();
            return this.adapterManager.Value.GetInstances();
        }

        /// <summary>
        /// Gets the calendar manager for the current instance.
        /// </summary>
        public CalendarManager CalendarManager
        {
            get
            {
                // Valid only when a manager exists and was built for the instance that is current
                // now; an unset current instance never matches.
                bool ValidCalendarManager() => this.calendarManager.Item2 != null && this.calendarManager.Item1?.Equals(this.CurrentInstance) == true;
                this.CheckInitializationState();
                if (!ValidCalendarManager())
                {
                    // Double-checked lock: the second test stops a thread that waited here from
                    // rebuilding a manager another thread just built.
                    lock (this.calendarLock)
                    {
                        if (!ValidCalendarManager())
                        {
                            try
                            {
                                // Raised before fetching calendars so OnCalendarResultCompleted
                                // ignores results produced by this fetch; the finally clears it
                                // even when the fetch throws.
                                this.initializingCalendarManager = true;
                                this.calendarManager = (this.CurrentInstance, new CalendarManager());
                                this.calendarManager.Item2.RegisterCalendars(this.adapterManager.Value.GetCalendars(this.dataInstance));
                            }
                            finally
                            {
                                this.initializingCalendarManager = false;
                            }
                        }
                    }
                }

                return this.calendarManager.Item2;
            }
        }

        /// <summary>
        /// Gets the name of the user that is currently logged in.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets the DocumentManager for the current CachedData session.
        /// </summary>
        public DocumentManager DocumentManager { get; } = new DocumentManager();

        /// <summary>
        /// Gets or sets the current book date. The CurrentBookDate is not affected when users change the data instance.
        /// </summary>
        public DateTime CurrentBookDate { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Session"/> is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                // The session counts as initialized once Initialize has stored the lazy factory,
                // even before the adapter manager itself has been created.
                return this.adapterManager != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is logged in.
        /// </summary>
        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is retrieving elements.
        /// </summary>
        public bool IsRetrievingElements
        {
            get
            {
                // False when no fetch has ever started, because a null source makes the comparison
                // false rather than true.
                return this.getElementsTaskCompletionSource?.Task.IsCompleted == false;
            }
        }

        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        public event EventHandler<DataInstanceChangingEventArgs> DataInstanceChanging;

        /// <summary>
        /// Initializes the session with the specified client initialization settings.
        /// </summary>
        public void Initialize(IDataAdapterClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // The adapter manager and its event wiring are deferred until first use; calling
            // Initialize again replaces the factory, and a manager already created from the old
            // one keeps its subscriptions.
            this.adapterManager = new Lazy<DataAdapterManager>(
                () =>
                {
                    var adapter = new DataAdapterManager(client, SharedSessionService.CreateCredentialStore(), SharedSessionService.CreateLastActiveStore());
                    adapter.ElementResultCompleted += this.OnElementResultCompleted;
                    adapter.GetElementsStarted += this.OnGetElementsStarted;
                    adapter.CalendarResultCompleted += this.OnCalendarResultCompleted;
                    adapter.CredentialsUpdated += this.ManagerCredentialsUpdated;
                    return adapter;
                });
        }

        /// <summary>
        /// Handles the login status of a data adapter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CredentialUpdatedEventArgs"/> instance containing the event data.</param>
        /// <exception cref="ArgumentNullException">e</exception>
        private void ManagerCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.IsLoggedIn = e.IsValid;

            this.AuthenticationStatusChanged?.Invoke(this, new AuthenticationStatusChangedEventArgs(e.IsValid));
        }

        private void OnGetElementsStarted(object sender, EventArgs e)
        {
            // A fresh completion source per fetch lets waiters in GetElementsAsync attach to the
            // fetch that has just started.
            this.GetNewTaskCompletionSource();
            this.GetElementsStarted?.Invoke(sender, e);
        }

        private void OnElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            // Only a definitive result completes waiters; interim results are still forwarded to
            // subscribers below.
            if (e.IsDefinitiveResult)
            {
                this.SetTaskCompletionSourceResult(e.Result);
            }

            this.ElementResultCompleted?.Invoke(this, e);
        }

        private void OnCalendarResultCompleted(object sender, CalendarResultCompletedEventArgs e)
        {
            // Ignored while the getter is building calendars itself, and for results of an
            // instance that is no longer current.
            if (this.initializingCalendarManager || !e.Instance.Equals(this.CurrentInstance))
            {
                return;
            }

            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (e.CalendarResult == null)
            {
                throw new InvalidOperationException("The calendar result cannot be null.");
            }

            lock (this.calendarLock)
            {
                this.calendarManager = (e.Instance, new CalendarManager());
                this.calendarManager.Item2.RegisterCalendars(e.CalendarResult);
            }
        }

        private void SetTaskCompletionSourceResult(ReportElementResult result)
        {
            // The result is set on a pool thread, so continuations of waiters never run inline on
            // the adapter's event thread.
            _ = Task.Run(
                () =>
                {
                    lock (this.taskCompletionSourceLock)
                    {
                        // A source already completed or cancelled is left as is, so a late result
                        // cannot overwrite a cancellation.
                        if (this.getElementsTaskCompletionSource?.Task.IsCompleted == false)
                        {
                            this.getElementsTaskCompletionSource.TrySetResult(result);
                        }
                    }
                });
        }

        private void GetNewTaskCompletionSource()
        {
            lock (this.taskCompletionSourceLock)
            {
                this.getElementsTaskCompletionSource = new TaskCompletionSource<ReportElementResult>();
            }
        }

        /// <summary>
        /// Gets all of the top level items for the current instance, from cache if possible, immediately
        /// returning null otherwise.
        /// </summary>
        public ReportElementResult GetElements()
        {
            return this.GetElements(this.dataInstance, GetElementsOption.LastRetrieved, false);
        }

        /// <summary>
        /// Gets all of the top level items for an instance, from cache if possible, immediately returning
        /// null otherwise.
        /// </summary>
        /// <param name="dataInstance">The instance for which the items are to be retrieved.</param>
        public ReportElementResult GetElements(DataInstance dataInstance)
        {
            return this.GetElements(dataInstance, GetElementsOption.LastRetrieved, false);
        }

        /// <summary>
        /// Gets all of the top level items for an instance, contextual to a particular current time, where
        /// the data may come from cache or may be found live, as signified by the GetElementsOption.
        /// </summary>
        /// <param name="dataInstance">The instance for which the items are to be retrieved.</param>
        /// <param name="getElementsOption">A value indicating whether the result should come from a source of already-retrieved data
        /// or whether it should be accessed live</param>
        /// <param name="waitForFinalResult">Whether to wait for an asynchronously retrieved result to complete before returning a result.</param>
        public ReportElementResult GetElements(DataInstance dataInstance, GetElementsOption getElementsOption, bool waitForFinalResult)
        {
            // Blocks the caller until the async fetch finishes; ConfigureAwait(false) inside
            // avoids resuming on the caller's context while it is blocked.
            return this.GetElementsAsync(dataInstance, getElementsOption, waitForFinalResult, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets all of the top level items for an instance, contextual to a particular current time, where
        /// the data may come from cache or may be found live, as signified by the GetElementsOption.
        /// </summary>
        /// <param name="dataInstance">The instance for which the items are to be retrieved.</param>
        /// <param name="getElementsOption">A value indicating whether the result should come from a source of already-retrieved data
        /// or whether it should be accessed live</param>
        /// <param name="waitForFinalResult">Whether to wait for an asynchronously retrieved result to complete before returning a result.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, bool waitForFinalResult, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            this.CheckInitializationState();

            // wait for the in-progress task to complete, if told to
            if (waitForFinalResult && this.IsRetrievingElements)
            {
                // Cancelling only cancels the shared completion source, which also cancels every
                // other waiter on the same fetch; the registration is not disposed.
                var taskCompletionSource = this.getElementsTaskCompletionSource;
                cancellationToken.Register(() => taskCompletionSource.TrySetCanceled());

                // Returns the in-progress fetch's result, which may belong to a different instance
                // than the one passed in.
                return await taskCompletionSource.Task.ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();

            switch (getElementsOption)
            {
                // start a new task to get the data, if told to (regardless if already retrieving)
                case GetElementsOption.None:
                case GetElementsOption.MostCurrent:
                    {
                        // Live options always refetch and overwrite the cached result, whatever
                        // instance it came from.
                        this.reportElementResult = await this.adapterManager.Value.GetElementsAsync(dataInstance, getElementsOption, cancellationToken).ConfigureAwait(false);
                        this.reportElementResultInstance = dataInstance;
                        return this.reportElementResult;
                    }

                // start a new task to get the data only if no data has been retrieved yet
                case GetElementsOption.CachedOnly:
                case GetElementsOption.LastRetrieved:
                default:
                    {
                        // The cached result is returned only for the instance it was retrieved for;
                        // another instance triggers a new retrieval.
                        if (this.reportElementResult == null || !dataInstance.Equals(this.reportElementResultInstance))
                        {
                           // failure to retrieve elements likely will result in unrecoverable exceptions.
                            this.reportElementResult = await this.adapterManager.Value.GetElementsAsync(dataInstance, getElementsOption, cancellationToken).ConfigureAwait(false);
                            this.reportElementResultInstance = dataInstance;
                        }

                        return this.reportElementResult;
                    }
            }
        }

        public event EventHandler GetElementsStarted;

        public DateTime GetValidReportDate(DateTime date)
        {
            // Before initialization the date is passed through unchanged; otherwise an
            // out-of-range date is clamped to the earliest or latest calendar date.
            if (!this.IsInitialized || this.CalendarManager.IsValidDate(date))
            {
                return date;
            }
            else if (this.CalendarManager.EarliestCalendarDate > date)
                return this.CalendarManager.EarliestCalendarDate;

            return this.CalendarManager.LatestCalendarDate;
        }

        public void SetUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(userName));
            }

            this.UserName = userName;
        }

        /// <summary>
        /// Sets the current data instance.
        /// </summary>
        /// <param name="instance">The value.</param>
        /// <exception cref="ArgumentNullException">value</exception>
        public bool SetCurrentInstance(DataInstance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            this.CheckInitializationState();

            var oldDataInstance = this.dataInstance;

            // provisionally change the instance.
            this.SetDataInstance(instance);

            if (oldDataInstance != null && !instance.Equals(oldDataInstance))
            {
                // The event fires only when an earlier instance existed and differs from the new
                // one; the first assignment is never vetoable.
                var result = this.OnDataInstanceChanging(oldDataInstance, instance);

                // roll back the change as requested by the event handler.
                if (!result)
                {
                    // On veto the old instance is restored and the event is raised again in
                    // reverse, so handlers can undo what they did for the first notice; the result
                    // of that second raise is ignored.
                    this.SetDataInstance(oldDataInstance);
                    this.OnDataInstanceChanging(instance, oldDataInstance);
                    return false;
                }
            }

            return true;
        }

        private void SetDataInstance(DataInstance dataInstance)
        {
            this.dataInstance = dataInstance;
        }

        /// <summary>
        /// Called when the instance changed.
        /// </summary>
        /// <param name="oldDataInstance">The old data instance.</param>
        /// <param name="newDataInstance">The new data instance.</param>
        private bool OnDataInstanceChanging(DataInstance oldDataInstance, DataInstance newDataInstance)
        {
            var args = new DataInstanceChangingEventArgs(oldDataInstance, newDataInstance);

            this.DataInstanceChanging?.Invoke(this, args);

            // Any handler setting Cancel vetoes the change, since all handlers share one args
            // object.
            return !args.Cancel;
        }

        private void CheckInitializationState()
        {
            if (this.adapterManager == null)
            {
                throw new InvalidOperationException("The Session must be initialized before it can be used to access data.");
            }
        }
    }
}
