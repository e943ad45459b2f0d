namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.Connection;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.Common;
    using ElvaVio.Planning.DataAccess;
    using ElvaVio.Reporting.DataAdapter;
    using Instance = ElvaVio.Planning.Client.Instance;

    /// <summary>
    /// Represents the Reporting Data Adapter for Planning.
    /// </summary>
    [DataAdapter(PlanningAdapterId, PlanningAdapterName)]
    public class PlanningAdapter : DataAdapter
    {
        private const string OfficeConnectOption = "OFFICECONNECT";
        private const string ElementAccessControlOption = "DIMENSION_ACCESS_CONTROL";
        private const string OfficeConnectUserPermission = "OFFICE_CONNECT";

        private readonly PlanningInstanceHelper<DataInstance> planningInstanceHelper =
            new PlanningInstanceHelper<DataInstance>(CreatePlanningInstance, IsInstanceValidForOfficeConnect);

        private IEnumerable<DataInstance> instances;
        private CredentialType credentialType;
        private readonly bool isCachingEnabled;

        internal void SetCredentialType(CredentialType credentialType)
        {
            this.credentialType = credentialType;
        }

        internal IPlanningDataProviderFactory DataProviderFactory { get; set; }

        /// <summary>
        /// The name of the config value that will be read to determine the credential type. 
        /// </summary>
        private const string CredentialTypeName = @"APCredentialType";

        /// <summary>
        /// The name of the config value that will be read to determine whether element caching is enabled.
        /// </summary>
        private const string EnableCachingConfigKey = "EnableElementCaching";

        /// <summary>
        /// The ID of the planning adapter.
        /// </summary>
        public const int PlanningAdapterId = 2;

        /// <summary>
        /// The name of the planning adapter.
        /// </summary>
        private const string PlanningAdapterName = @"Planning Data Adapter";
        
        /// <summary>
        /// The Id of the report adapter for which this module serves as the data adapter.
        /// </summary>
        public override int Id => PlanningAdapterId;

        /// <summary>
        /// Constructs a new instance of the <see cref="PlanningAdapter" /> class.
        /// </summary>
        public PlanningAdapter()
        {
            // When the setting is missing or does not parse as a CredentialType name or number,
            // the adapter falls back to the credential type from the shared adapter settings.
            if (!Enum.TryParse(ConfigurationManager.AppSettings[CredentialTypeName], out credentialType))
            {
                credentialType = AdapterSettings.CredentialType;
            }

            // A missing or unparsable caching flag leaves isCachingEnabled at false, so element
            // caching has to be switched on explicitly with "true" or "false" text.
            if (bool.TryParse(ConfigurationManager.AppSettings.Get(EnableCachingConfigKey), out var cachingEnabled))
            {
                this.isCachingEnabled = cachingEnabled;
            }
        }

        protected override void InitializeConnection(ConnectionInfo info)
        {
            base.InitializeConnection(info);

            // A null connection info leaves any existing factory in place; callers that need one
            // before connecting build it from ConnectionInfo on demand.
            if (info != null)
            {
                DataProviderFactory = new PlanningDataProviderFactory(info, AdapterSettings.RequestTimeoutOverride);
            }
        }

        /// <summary>
        /// Validates whether a user can access Planning Analysis with the given credentials.
        /// </summary>
        /// <returns>True if the user is validated and can access Planning Analysis. False, otherwise.</returns>
        public override bool ValidateCredential()
        {
            return ValidateCredentialInternal(Credential);
        }

        /// <summary>
        /// Validates whether a user can access Planning Analysis with the given credentials.
        /// </summary>
        /// <param name="credential">The credential to validate.</param>
        /// <returns>True if the user is validated and can access Planning Analysis. False, otherwise.</returns>
        protected override bool ValidateCredentialInternal(ICredential credential)
        {
            void HandleWebException()
            {
                throw new ConnectionException(Strings.ConnectionFailed);
            }

            if (credential == null)
            {
                return false;
            }

            // The cached instance list is cleared first so that a failed or rejected validation
            // leaves GetDataInstancesInternal throwing instead of returning the list from an
            // earlier user.
            this.instances = null;
            try
            {
                if (DataProviderFactory == null)
                {
                    // The factory is built lazily here because validation can run before
                    // InitializeConnection has supplied a connection.
                    this.SetPlanningProviderFactory();
                }

                var request = new InstanceRequest(
                    true,
                    true,
                    OfficeConnectUserPermission,
                    true,
                    true);
                // No instance code is passed because the instance list is requested before any
                // instance has been chosen.
                var response = DataProviderFactory.Create(credential, null)
                    .Submit(request);

                if (response.Success)
                {
                    // Only instances that pass IsInstanceValidForOfficeConnect reach the list, and
                    // a successful response replaces whatever list was held before.
                    instances = planningInstanceHelper.GetAvailableInstances(response.Output.Instances);
                    return true;
                }
            }
            catch (PlanningAuthenticationException)
            {
                // A rejected login is reported as false, while authorization, version and network
                // problems are rethrown as adapter exceptions so the caller can tell them apart.
                return false;
            }
            catch (PlanningAuthorizationException e)
            {
                throw new AuthorizationException(e.Message);
            }
            catch (PlanningClientException e) when (e.MessageKey == "office-connect-failed-authentication")
            {
                throw new AuthorizationException(Strings.OfficeConnectDisabled);
            }
            catch (ElvaVio.Planning.Client.PlanningVersionException)
            {
                throw new PlanningVersionException(Strings.UnsupportedApi);
            }
            catch (WebException)
            {
                HandleWebException();
            }
            catch (AggregateException e) when (e.Flatten().InnerException is WebException)
            {
                HandleWebException();
            }

            // Reached when the response reports no success; instances stays null in that case.
            return false;
        }

        /// <summary>
        /// Gets the report values corresponding to the request from the data instance for the calendar.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The report value request.</param>
        /// <param name="calendarResult">The calendars that was retrieved from the data instance.</param>
        /// <param name="cancellationToken">The cancellation token for the method. If the operation is to be cancelled, 
        /// the method will throw an OperationCanceledException.</param>
        /// <returns>The report values corresponding to the request.</returns>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override ReportValueResult GetValuesInternal(
            DataInstance dataInstance,
            ReportValueRequest request,
            CalendarResult calendarResult,
            CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (calendarResult == null)
            {
                throw new ArgumentNullException("calendarResult");
            }

            var processor = new RequestProcessor(
                DataProviderFactory.Create(Credential, GetInstanceCode(dataInstance)), calendarResult, request);

            // The wrapper turns authentication failures, plain or aggregated, into the adapter's
            // AuthenticationException; other exceptions pass through unchanged.
            return ExecutePlanningClientAction(() => processor.Process(cancellationToken));
        }

        /// <summary>
        /// Gets the data instances accessible by the authenticated user.
        /// </summary>
        /// <returns>The data instances accessible by the authenticated user.</returns>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override IEnumerable<DataInstance> GetDataInstancesInternal()
        {
            // A null list means ValidateCredential has not succeeded since it last cleared the
            // list.
            if (instances == null)
            {
                throw new DataSourceException(@"The user credentials should be validated before the instances are fetched.");
            }

            return instances;
        }

        /// <summary>
        /// Gets report elements.
        /// </summary>
        /// <param name="dataInstance">The data instance for the report.</param>
        /// <returns>The report elements.</returns>
        /// <exception cref="ReportDefinitionException">Thrown when the report contains unsupported configuration.</exception>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override ReportElementResult GetReportElements(DataInstance dataInstance)
        {
            return GetReportElements(dataInstance, false);
        }

        /// <summary>
        /// Gets report elements.
        /// </summary>
        /// <param name="dataInstance">The data instance for the report.</param>
        /// <param name="forceRefresh">Fetches latest updates from the database and doesn't use the cache.</param>
        /// <returns>The report elements.</returns>
        /// <exception cref="ReportDefinitionException">Thrown when the report contains unsupported configuration.</exception>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override ReportElementResult GetReportElements(DataInstance dataInstance, bool forceRefresh)
        {
            // The synchronous overload blocks on the async version; ConfigureAwait(false) keeps
            // the continuation off the caller's synchronization context, so waiting on a UI thread
            // does not deadlock.
            return GetReportElementsAsync(dataInstance, forceRefresh, CancellationToken.None)
                .ConfigureAwait(continueOnCapturedContext: false)
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Gets report elements.
        /// </summary>
        /// <param name="dataInstance">The data instance for the report.</param>
        /// <param name="forceRefresh">Fetches latest updates from the database and doesn't use the cache.</param>
        /// <param name="cancellationToken">The cancellation token for the method. If the operation is to be cancelled, 
        /// the method will throw an OperationCanceledException.</param>
        /// <returns>The report elements.</returns>
        /// <exception cref="ReportDefinitionException">Thrown when the report contains unsupported configuration.</exception>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override async Task<ReportElementResult> GetReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken)
        {
            if (!(dataInstance is PlanningInstance planningInstance))
            {
                throw new ArgumentException("Data instance must be a PlanningInstance", nameof(dataInstance));
            }

            var currencyCode = planningInstance.DefaultCurrencyCode;
            var instanceCode = GetInstanceCode(dataInstance);
            // This provider always reads live data; the cache provider is created separately below
            // and only when a cached read is attempted.
            var liveDataProvider = DataProviderFactory.Create(Credential, true, instanceCode);
            ReportElementResultInfo result = null;

            // Errors are reported through the completion event with a failed flag as well as
            // rethrown, so listeners waiting on the event also learn of the failure; any partial
            // result is passed along.
            void HandleReportElementTaskException(Exception e)
            {
                Logger.WriteVerbose($"Error in {nameof(GetReportElementsAsync)}.{Environment.NewLine}{e}");
                OnReportElementResultCompleted(dataInstance, dataInstance.Id, false, true,
                    result?.ElementResult, false, e);
            }

            cancellationToken.ThrowIfCancellationRequested();
            
            // With caching off there is a single live read and one completion notification, and no
            // background task.
            if (!isCachingEnabled)
            {
                var elements = ReportElementResultHelper.GetElements(dataInstance, liveDataProvider, currencyCode,
                    cancellationToken).ElementResult;

                cancellationToken.ThrowIfCancellationRequested();

                OnReportElementResultCompleted(dataInstance, dataInstance.Id, forceRefresh, true,
                    elements, elements != null, null);
                return elements;
            }

            ReportElementResultInfo cachedResult = null;
            // A forced refresh skips the cache read entirely, so isCacheEmpty becomes true and the
            // live result alone decides the outcome.
            if (!forceRefresh)
            {
                try
                {
                    CommonTimingEventSource.Log.EventStarted(TimingEventType.GetReportElementsFromCache, string.Empty);

                    cachedResult = ReportElementResultHelper.GetElements(dataInstance,
                        DataProviderFactory.CreateCacheProvider(Credential, instanceCode), currencyCode, cancellationToken);
                }
                finally
                {
                    // The timing event is closed in finally so that the started and completed
                    // events stay paired even when the cache read throws.
                    CommonTimingEventSource.Log.EventCompleted(TimingEventType.GetReportElementsFromCache, string.Empty);
                }

                cancellationToken.ThrowIfCancellationRequested();
            }

            // An empty element tree list counts as no cache, so a cache that holds no data never
            // gets shown to the user.
            var isCacheEmpty = cachedResult == null || cachedResult.ElementResult == null ||
                cachedResult.ElementResult.ElementTrees.IsNullOrEmpty();

            try
            {
                // A non-empty cache is published at once, so the caller sees elements before the
                // live fetch finishes; a second notification follows from the background task.
                if (!isCacheEmpty)
                {
                    result = cachedResult;
                    CalendarResult.FromElementResult(cachedResult.ElementResult);

                    cancellationToken.ThrowIfCancellationRequested();

                    OnReportElementResultCompleted(dataInstance, dataInstance.Id, false, false,
                            cachedResult.ElementResult, true, null);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // The live fetch always runs, even after a cache hit, so that cached data is
                // checked against the server and replaced when it differs.
                var task = Task<ReportElementResultInfo>.Factory.StartNew(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    ReportElementResultInfo taskResult = null;
                    try
                    {
                        CommonTimingEventSource.Log.EventStarted(TimingEventType.GetReportElementsFromLive, string.Empty);

                        taskResult = ReportElementResultHelper.GetElements(dataInstance, liveDataProvider, currencyCode, cancellationToken);
                        // The captured result is assigned inside the task so that an error raised
                        // after the fetch can still hand the live elements to the error handler.
                        result = taskResult;
                    }
                    finally
                    {
                        CommonTimingEventSource.Log.EventCompleted(TimingEventType.GetReportElementsFromLive, string.Empty);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    var calendarChanged = false;
                    // Calendars are rebuilt from live data when nothing was shown from the cache,
                    // or when the live hash differs from the cached one; with equal hashes the
                    // calendars built from the cache are kept.
                    if (isCacheEmpty)
                    {
                        CalendarResult.FromElementResult(taskResult.ElementResult);
                    }
                    else if (!cachedResult.ElementResult.ElementTrees.IsNullOrEmpty() &&
                        taskResult.ResultHash != cachedResult.ResultHash)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        CalendarResult.FromElementResult(taskResult.ElementResult);

                        cancellationToken.ThrowIfCancellationRequested();
                        calendarChanged = true;
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // The first flag is raised on a forced refresh or a hash change, which tells
                    // listeners the data they already hold is out of date.
                    OnReportElementResultCompleted(dataInstance, dataInstance.Id, forceRefresh || calendarChanged, true,
                        taskResult.ElementResult, true, null);

                    return taskResult;
                }, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
                
                result = await task.ConfigureAwait(continueOnCapturedContext: false);

                cancellationToken.ThrowIfCancellationRequested();
                return result.ElementResult;
            }
            catch (Exception e)
            {
                HandleReportElementTaskException(e);
                throw;
            }
        }

        /// <summary>
        /// Gets the organization hierarchy from the data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The organization hierarchy from the data instance.</returns>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override HierarchyResult GetOrganizationHierarchy(DataInstance dataInstance)
        {
            var planningInstance = dataInstance as PlanningInstance;
            // The instance code is null when the instance is not a PlanningInstance, but the later
            // DefaultCurrencyCode access throws a NullReferenceException in that case.
            var instanceCode = (planningInstance?.Id as PlanningInstanceIdentity)?.Code;

            return ReportElementResultHelper.GetOrganizationHierarchy(
                DataProviderFactory.Create(Credential, cacheResponse: true, instanceCode: instanceCode),
                dataInstance,
                planningInstance.DefaultCurrencyCode);
        }

        /// <summary>
        /// Creates an identity from its XML representation.
        /// </summary>
        /// <param name="element">An XElement containing the identity.</param>
        /// <returns>An identity based on the element.</returns>
        public override Identity CreateIdentity(System.Xml.Linq.XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The XML local name picks the identity type; an unknown name yields null rather than
            // an exception.
            switch (element.Name.LocalName)
            {
                case PlanningElementIdentity.XmlElementName:
                    return PlanningElementIdentity.FromXml(element);

                case PlanningInstanceIdentity.XmlElementName:
                    return PlanningInstanceIdentity.FromXml(element);

                case PlanningElementTypeIdentity.XmlElementName:
                    return PlanningElementTypeIdentity.FromXml(element);

                case PlanningCalendarElementIdentity.XmlElementName:
                    return PlanningCalendarElementIdentity.FromXml(element);

                case SimpleCalendarIdentity.XmlElementName:
                    return SimpleCalendarIdentity.FromXml(element);

                case StringEntityIdentity.XmlElementName:
                    return StringEntityIdentity.FromXml(element);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the cell explorer url from the data instance for the given report elements.
        /// </summary>
        /// <param name="elements">The report elements that represent the cell.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The cell explorer data from the data instance for the given report elements.</returns>
        /// <exception cref="DataSourceException">Thrown whenever an exception occurs while operating with external resource.</exception>
        protected override CellExplorerResult GetCellExplorerResultInternal(
            IEnumerable<ReportElement> elements,
            DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            // The factory may not exist yet if the connection was never initialized through
            // InitializeConnection.
            if (DataProviderFactory == null)
            {
                SetPlanningProviderFactory();
            }

            var cellExplorerHelper = new CellExplorerHelper(elements);
            return ExecutePlanningClientAction(() => cellExplorerHelper.CreateCellExplorerUri(
                DataProviderFactory.Create(Credential, GetInstanceCode(dataInstance))));
        }

        private static T ExecutePlanningClientAction<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (PlanningAuthenticationException e)
            {
                throw new AuthenticationException(@"The Planning Client encountered an exception with the user's authentication.", e);
            }
            catch (AggregateException e) when (e.Flatten().InnerException is PlanningAuthenticationException authenticationException)
            {
                throw new AuthenticationException(@"The Planning Client encountered an exception with the user's authentication.",
                    authenticationException);
            }
        }

        protected override IReportSettings GetReportSettings()
        {
            return new PlanningReportSettings();
        }

        protected override CalendarResult GetCalendarsInternal(DataInstance instance)
        {
            var code = (instance as PlanningInstance)?.Id is PlanningInstanceIdentity id ? id.Code : null;
            return ReportElementResultHelper.GetCalendarResult(instance, DataProviderFactory.Create(Credential,
                instanceCode: code));
        }

        public override ConnectionInfo CreateConnectionInfo(ConnectionInfo connectionInfo)
        {
            return new PlanningConnectionInfo(connectionInfo);
        }

        public override ConnectionInfo CreateConnectionInfo()
        {
            return new PlanningConnectionInfo();
        }

        public override IEnumerable<LoginProvider> GetLoginProviders()
        {
            // The default credential type offers only the user login provider; any other type
            // offers the Planning provider and, unless DisableNorlelixLogin is "true", the Norlelix
            // provider as well.
            if (credentialType == default(CredentialType))
            {
                return new[]
                {
                    new UserLoginProvider()
                };
            }

            bool.TryParse(ConfigurationManager.AppSettings.Get("DisableNorlelixLogin"), out var disableNorlelix);
            if (disableNorlelix)
            {
                return new[]
                {
                    new PlanningLoginProvider()
                };
            }
            return new LoginProvider[]
            {
                new PlanningLoginProvider(),
                new NorlelixLoginProvider()
            };
        }

        /// <summary>
        /// Creates a PlanningInstance from an Instance.
        /// </summary>
        /// <param name="instance">The planning instance.</param>
        /// <returns>A PlanningInstance based on the given Instance.</returns>
        private static PlanningInstance CreatePlanningInstance(Instance instance)
        {
            // SessionTimeout is taken as whole minutes from the instance, so a value of 30 gives a
            // 30-minute TimeSpan.
            return new PlanningInstance(new PlanningInstanceIdentity(instance.Code), instance.Name, PlanningAdapterId,
                instance.SystemCurrencyISOCode, instance.IsDefault, AreElementsSecured(instance))
            {
                SessionTimeout = TimeSpan.FromMinutes(instance.SessionTimeout)
            };
        }

        private static bool IsInstanceValidForOfficeConnect(Instance instance)
        {
            // An instance without the add-in option is excluded whatever permissions the user
            // holds.
            if (!instance.Options.Contains(OfficeConnectOption, StringComparison.Ordinal))
            {
                return false;
            }

            // The permission flag counts only when there is exactly one entry; a null, empty or
            // multi-entry permission list makes the instance invalid.
            if (instance.UserPermissions != null && instance.UserPermissions.Count() == 1)
            {
                return instance.UserPermissions.First();
            }
            return false;
        }

        private void SetPlanningProviderFactory()
        {
            DataProviderFactory = new PlanningDataProviderFactory(ConnectionInfo, AdapterSettings.RequestTimeoutOverride);
        }

        private static string GetInstanceCode(DataInstance dataInstance)
        {
            // Non-planning instances, or identities of another type, give a null code.
            return (dataInstance as PlanningInstance)?.Id is PlanningInstanceIdentity id ? id.Code : null;
        }

        private static bool AreElementsSecured(Instance instance)
        {
            return instance.Options.Contains(ElementAccessControlOption, StringComparison.Ordinal);
        }
    }
}
