using ElvaVio.Common;
using ElvaVio.Connection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Base class for all reporting data adapters.
    /// </summary>
    [InheritedExport]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public abstract class DataAdapter
    {
        #region Static Members

        /// <summary>
        /// A cache of connectionless data adapters by their ID.
        /// </summary>
        private static Dictionary<int, DataAdapter> connectionlessAdapters;

        #endregion Static Members

        #region Lifecycle Methods

        /// <summary>
        /// Gets the credential that will be used to log in.
        /// </summary>
        public ICredential Credential { get; private set; }

        /// <summary>
        /// Gets the adapter's connection information.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Gets the default data instance for this adapter.
        /// </summary>
        public DataInstance DefaultDataInstance { get; private set; }

        /// <summary>
        /// The session associated with this data adapter.
        /// </summary>
        private Session session;

        /// <summary>
        /// Gets or sets the time of the last activity for the session associated with this data adapter.
        /// </summary>
        public DateTime LastActiveTime
        {
            // With no session this returns the current UTC time, so a caller never sees a stale
            // time before the first session starts.
            get { return session?.LastActive ?? DateTime.UtcNow; }
            set
            {
                // Without a session the value is dropped, not stored for later.
                if (session != null)
                {
                    session.LastActive = value;
                }
            }
        }

        /// <summary>
        /// Occurs when an async element result changes or is first generated, and provides the result.
        /// </summary>
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        /// <summary>
        /// Determines whether the session to which these credentials belong has timed out.
        /// </summary>
        /// <param name="lastActive">The last time activity occurred on this session.</param>
        /// <returns>True if the session has timed out; otherwise, false.</returns>
        public bool HasSessionTimedOut(DateTime lastActive)
        {
            // An adapter with no session is never reported as timed out.
            return session?.HasSessionTimedOut(lastActive) ?? false;
        }

        /// <summary>
        /// The Id of the report adapter for which this module serves as the data adapter.
        /// </summary>
        public abstract int Id { get; }

        /// <summary>
        /// When implemented by a derived class, validates the adapter's current credentials.
        /// </summary>
        /// <returns>True if the credentials are valid, and False otherwise.</returns>
        public abstract bool ValidateCredential();

        /// <summary>
        /// Whether or not validation of credentials is required for this data adapter.
        /// </summary>
        /// <returns></returns>
        public virtual bool RequiresCredentials()
        {
            // This stays true until a credential is accepted by ValidateCredential or passed to
            // CreateInstance.
            return Credential == null;
        }

        /// <summary>
        /// Validates the credentials and, only if they are valid, establishes a session.
        /// </summary>
        /// <param name="credential">The credentials to validate.</param>
        /// <returns>True if the credentials are valid, and False otherwise.</returns>
        public bool ValidateCredential(ICredential credential)
        {
            // Every public entry point checks its arguments before entering Execute, so these
            // ArgumentExceptions reach the caller as thrown rather than wrapped in a
            // DataAdapterException.
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            return Execute(() =>
            {
                // Credential is cleared first, so a failed or throwing validation leaves the
                // adapter with no credential and RequiresCredentials then returns true.
                Credential = null;

                if (ValidateCredentialInternal(credential))
                {
                    Credential = credential;

                    // Only establish the session if it has not been created yet
                    // to preserve the object's is-new state.
                    if (session == null)
                    {
                        // The session is created only on the first successful validation; later
                        // successes restart the same session object instead of replacing it.
                        session = new Session(Credential.Timeout);
                    }

                    session.Start();
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Clears the credentials, terminating the session.
        /// </summary>
        public virtual void ClearCredentials()
        {
            // Clearing DefaultDataInstance makes the next GetDataInstances choose the default
            // again. With no session, data calls throw in CheckSession, HasSessionTimedOut returns
            // false and LastActiveTime reports the current time.
            Credential = null;
            DefaultDataInstance = null;
            session = null;
        }

        #endregion Lifecycle Methods

        #region Bootstrap Methods

        /// <summary>
        /// Validates the credential.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <returns></returns>
        protected abstract bool ValidateCredentialInternal(ICredential credential);

        /// <summary>
        /// Gets the available data instances.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DataInstance> GetDataInstances()
        {
            // The default instance is cached only on the first call after construction or
            // ClearCredentials; later calls keep that choice even if the returned list no longer
            // contains it.
            return Execute(() =>
            {
                // call the adapter.
                var instances = GetDataInstancesInternal();

                // must always return at least one instance
                if (instances.IsNullOrEmpty())
                {
                    // DataAdapterException passes through Execute unchanged, so the caller sees
                    // this message.
                    throw new DataAdapterException("Adapter's instances result is null or empty.");
                }

                // cache the default instance if we don't already have one before we switch to the default instance
                if (DefaultDataInstance == null)
                {
                    // find the default instance -- this is rarely used but just to be safe
                    DefaultDataInstance = FindDefaultInstance(instances);

                    // choose the first instance it nothing was specified to be default
                    if (DefaultDataInstance == null)
                    {
                        // First cannot throw here because the empty case was rejected above.
                        DefaultDataInstance = instances.First();
                    }
                }

                // bootstrap the adapter with the first available instance before returning
                SetDataInstance(DefaultDataInstance);

                // Before returning, SetDataInstance has run with the cached default, so every call
                // replaces the current session with a new one.
                return instances;
            });
        }

        /// <summary>
        /// Gets the data instances made available by this reporting adapter.
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<DataInstance> GetDataInstancesInternal();

        #endregion Bootstrap Methods

        #region Setup Methods

        /// <summary>
        /// Gets the cell explorer result from the adapter.
        /// Do not call it for adapters that do not support Cell Explorer.
        /// </summary>
        /// <param name="elements">The elements whose source cells should be fetched.</param>
        /// <param name="dataInstance">The data instance</param>
        /// <returns></returns>
        public CellExplorerResult GetCellExplorerResult(IEnumerable<ReportElement> elements, DataInstance dataInstance )
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            return Execute(() =>
            {
                // CheckSession throws inside Execute, so a missing session goes through Execute's
                // translation like any other failure.
                CheckSession();
                return GetCellExplorerResultInternal(elements, dataInstance);
            });
        }


        /// <summary>
        /// Internally gets the cell explorer result.
        /// </summary>
        /// <param name="elements">The elements whose source cells should be fetched.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns></returns>
        protected virtual CellExplorerResult GetCellExplorerResultInternal(IEnumerable<ReportElement> elements, DataInstance dataInstance)
        {
            // The public wrapper does not null-check this result, so the caller receives null from
            // adapters that do not override it.
            return null;
        }

        /// <summary>
        /// Initializes the specified data instance and caches the default data instance.
        /// </summary>
        public void SetDataInstance(DataInstance currentDataInstance)
        {
            if (currentDataInstance == null)
            {
                throw new ArgumentNullException("currentDataInstance");
            }

            Execute(() =>
            {
                // The derived hook runs before the session is replaced, so if it throws the
                // previous session is kept. The new timeout is the credential's unless that is
                // zero, then the instance's SessionTimeout, then zero. For example, a zero
                // credential timeout with a 20 minute instance timeout gives 20 minutes, while a
                // 30 minute credential timeout gives 30 minutes whatever the instance says.
                // Credential must already be set, since its Timeout is read unconditionally.
                SetDataInstanceInternal(currentDataInstance);

                // Create a new session to preserve the object's is-new state.
                session = new Session(Credential.Timeout == default(TimeSpan) ? currentDataInstance?.SessionTimeout ?? default(TimeSpan) : Credential.Timeout);
                session.Start();
            });
        }

        /// <summary>
        /// Sets the data instance
        /// </summary>
        /// <param name="currentDataInstance"></param>
        protected virtual void SetDataInstanceInternal(DataInstance currentDataInstance)
        { }
        
        /// <summary>
        /// Retrieves the report elements.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns></returns>
        public ReportElementResult RetrieveReportElements(DataInstance dataInstance)
        {
            return RetrieveReportElements(dataInstance, false);
        }

        public ReportElementResult RetrieveReportElements(DataInstance dataInstance, bool forceRefresh)
        {
            // Blocks until the async path finishes, with no cancellation. GetResult rethrows the
            // original exception rather than an AggregateException.
            return RetrieveReportElementsAsync(dataInstance, forceRefresh, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Retrieves the report elements.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="forceRefresh">if set to <c>true</c> [force refresh].</param>
        /// <returns></returns>
        public async Task<ReportElementResult> RetrieveReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // Because the lambda is async, anything it raises is stored in the returned task
            // rather than thrown, so Execute's translation does not see it. The caller gets
            // CheckSession's InvalidOperationException and the null-result DataAdapterException
            // through the await as raised.
            ReportElementResult result = await Execute(async () =>
            {
                CheckSession();

                // ConfigureAwait(false) lets the null check and return run without the caller's
                // synchronization context.
                ReportElementResult result2 = await GetReportElementsAsync(dataInstance, forceRefresh, cancellationToken).ConfigureAwait(false);

                if (result2 == null)
                {
                    throw new DataAdapterException("Adapter's elements result is null.");
                }

                return result2;
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Internally retrieves the report elements.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns></returns>
        protected abstract ReportElementResult GetReportElements(DataInstance dataInstance);

        /// <summary>
        /// Only the async overload is called from this class; the two synchronous overloads are
        /// never used here.
        /// </summary>
        protected abstract ReportElementResult GetReportElements(DataInstance dataInstance, bool forceRefresh);

        protected abstract Task<ReportElementResult> GetReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the organization hierarchy.
        /// Do not call for reporting services that do not support organization hierarchy.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns></returns>
        public HierarchyResult GetOrganizations(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            return Execute(() =>
            {
                CheckSession();

                var result = GetOrganizationHierarchy(dataInstance);

                if (result == null)
                {
                    throw new DataAdapterException("Adapter's organization hierarchy result is null.");
                }

                return result;
            });
        }

        /// <summary>
        /// Internally gets the hierarchy of organization.
        /// This call is only valid for reporting services that return IsHierarchyInstance = true in GetDataInstances.
        /// </summary>
        /// <param name="dataInstance">The current data instance.</param>
        /// <returns></returns>
        protected virtual HierarchyResult GetOrganizationHierarchy(DataInstance dataInstance)
        {
            return null;
        }

        #endregion Setup Methods

        #region Data Retrieval Methods.

        /// <summary>
        /// Gets the values made available by this reporting adapter.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">A request specifying what values are to be retrieved.</param>
        /// <param name="calendarResult">Value of 'Time' axes to which you want to set the 'timespan' axis.</param>
        /// <returns></returns>
        public ReportValueResult GetValues(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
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

            // Axes must not be null. Exactly one axis is always rejected, and zero axes are
            // accepted only with at least one single coordinate. For example, 2 axes with no
            // coordinates pass, 0 axes with 3 coordinates pass, and 0 axes with 0 coordinates are
            // rejected.
            var count = request.Axes.Count();

            if (count == 1)
            {
                throw new ArgumentException("If the request has axes, it must have at least two of them.", "request");
            }
            else if (count == 0 && !request.SingleCoordinates.Any())
            {
                throw new ArgumentException("The request must contain at least two axes, at least one single coordinate, or a combination of both.", "request");
            }

            return Execute(() =>
            {
                CheckSession();

                var result = GetValuesInternal(dataInstance, request, calendarResult, cancellationToken);

                if (result == null)
                {
                    throw new DataAdapterException("Adapter's values result is null.");
                }

                return result;
            });
        }

        /// <summary>
        /// Internally gets the values made available by this reporting adapter.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">A request specifying what values are to be retrieved.</param>
        /// <param name="calendarResult">Value of 'Time' axes to which you want to set the 'timespan' axis.</param>
        /// <returns></returns>
        protected abstract ReportValueResult GetValuesInternal(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the calendars.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns></returns>
        public CalendarResult GetCalendars(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            // Unlike the other retrieval calls, a null calendar result is returned as is.
            return Execute(() =>
            {
                CheckSession();
                return GetCalendarsInternal(dataInstance);
            });
        }

        /// <summary>
        /// Internally gets the calendars.
        /// </summary>
        /// <param name="instance">The data instance.</param>
        /// <returns></returns>
        protected abstract CalendarResult GetCalendarsInternal(DataInstance instance);

        /// <summary>
        /// Gets the default instance.
        /// </summary>
        /// <param name="dataInstances">The data instances.</param>
        /// <returns></returns>
        public static DataInstance GetDefaultInstance(IEnumerable<DataInstance> dataInstances)
        {
            if (dataInstances == null)
            {
                throw new ArgumentNullException("dataInstances");
            }

            // find the default data instance
            var instance = FindDefaultInstance(dataInstances);

            // if no default data instance, return the first one returned
            if (instance == null)
            {
                // First throws InvalidOperationException on an empty sequence, and it is not
                // wrapped because this method does not use Execute.
                instance = dataInstances.First();
            }

            return instance;
        }

        /// <summary>
        /// Gets the default data instance.
        /// </summary>
        /// <returns></returns>
        public DataInstance GetDefaultInstance()
        {
            // GetDataInstances also sets DefaultDataInstance when unset and replaces the session.
            // The instance returned here is recomputed from the fresh list, so it can differ from
            // the cached DefaultDataInstance if the list has changed since.
            var instances = GetDataInstances();
            return GetDefaultInstance(instances);
        }

        #endregion Data Retrieval Methods.

        #region Connection Methods

        /// <summary>
        /// When implemented by a derived class, gets a ConnectionInfo object with all of the necessary values required to connect
        /// to this report adapter.
        /// </summary>
        /// <returns></returns>
        public abstract ConnectionInfo CreateConnectionInfo();

        /// <summary>
        /// When implemented by a derived class, performs any necessary logic to ensure that the specified
        /// ConnectionInfo value can be used to connect to this report adapter.
        /// </summary>
        /// <param name="connectionInfo">The connection information to adapt to.</param>
        /// <returns>A connection info object that has been adapted to the specified connection info.</returns>
        public virtual ConnectionInfo CreateConnectionInfo(ConnectionInfo connectionInfo)
        {
            return connectionInfo;
        }

        /// <summary>
        /// Asserts whether or not the specified connection is compatible with this report adapter.
        /// </summary>
        /// <param name="connectionInfo">The connection information to check compatibility.</param>
        /// <returns>True if this report connector and the specified connection info are compatible, and False otherwise.</returns>
        public bool IsConnectionCompatible(ConnectionInfo connectionInfo)
        {
            // Compatible only when both the adapter id and the data source URI match. An adapter
            // with no ConnectionInfo, such as a connectionless one, is never compatible.
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            // Check whether this report adapter is the same as the specified one.
            if (Id.Equals(connectionInfo.DataAdapterId))
            {
                // Check whether the connection source is the same as the one from the data adapter.
                return ConnectionInfo?.DataSourceUri.Equals(connectionInfo.DataSourceUri) ?? false;
            }

            // The connection information corresponds to a different report adapter.
            return false;
        }

        /// <summary>
        /// Creates an instance of a DataAdapter from a connection info.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="dataAdapterId">The data adapter id.</param>
        /// <returns></returns>
        public static DataAdapter CreateInstance(ConnectionInfo connectionInfo, int dataAdapterId)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            // Created without a credential, so RequiresCredentials stays true until
            // ValidateCredential succeeds.
            return LoadAdapter(null, connectionInfo, dataAdapterId);
        }

        /// <summary>
        /// Creates an instance of a DataAdapter from a connection info.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="dataAdapterId">The data adapter id.</param>
        /// <returns></returns>
        public static DataAdapter CreateInstance(ICredential credential, ConnectionInfo connectionInfo, int dataAdapterId)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            return LoadAdapter(credential, connectionInfo, dataAdapterId);
        }

        #endregion Connection Methods

        #region Custom Subclass Methods

        /// <summary>
        /// Creates a reporting identity object using the specified element in its most current xml format.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>An Identity object representing the identity element in its most current xml representation.</returns>
        public abstract Identity CreateIdentity(XElement element);

        /// <summary>
        /// Creates a reporting identity object without a connection using the specified element in its most current xml format.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to retrieve</param>
        /// <param name="element">The element.</param>
        /// <returns>An Identity object representing the identity element in its most current xml representation.</returns>
        public static Identity CreateIdentity(int adapterId, XElement element)
        {
            // Negative ids are rejected before any adapter is loaded.
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), "Value must be greater than zero.");
            }

            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // With a factory, non-critical failures become IdentityCreationException, while a
            // DataAdapterException from inside, including one from loading the adapter, passes
            // through unchanged.
            return Execute(
                () =>
                {
                    // Connectionless adapters are loaded with no credential and no connection
                    // info, then cached per id and shared by every static call.
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                    return connectionlessAdapter.CreateIdentity(element);
                },
                ex => new IdentityCreationException(Strings.IdentityCreationExceptionMessage, ex));
        }

        /// <summary>
        /// Creates a connectioninfo object without a connection.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to retrieve</param>
        /// <param name="connectionInfo">An existing connection info to adapt to</param>
        /// <returns>A ConnectionInfo object.</returns>
        public static ConnectionInfo CreateConnectionInfo(int adapterId, ConnectionInfo connectionInfo)
        {
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException("adapterId", "Value must be greater than zero.");
            }

            return Execute(
                () =>
                {
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);

                    // A null connectionInfo selects the parameterless factory. Otherwise the
                    // adapter adapts the given one, which the base implementation returns
                    // unchanged.
                    if (connectionInfo == null)
                    {
                        return connectionlessAdapter.CreateConnectionInfo();
                    }

                    return connectionlessAdapter.CreateConnectionInfo(connectionInfo);
                },
                ex => new DataAdapterException("An error occurred attempting to obtain a ConnectionInfo from the adapter.", ex));
        }

        /// <summary>
        /// Creates a connectioninfo object without a connection.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to retrieve</param>
        /// <returns>A ConnectionInfo object.</returns>
        public static ConnectionInfo CreateConnectionInfo(int adapterId)
        {
            return CreateConnectionInfo(adapterId, null);
        }

        /// <summary>
        /// When implemented by a derived class, gets report settings for this report adapter.
        /// </summary>
        /// <returns>An object that implements the IReportSettings interface.</returns>
        protected abstract IReportSettings GetReportSettings();

        /// <summary>
        /// Gets report settings for the specified report adapter.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to retrieve.</param>
        /// <returns>An object that implements the IReportSettings interface.</returns>
        public static IReportSettings GetReportSettings(int adapterId)
        {
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), @"Value must be greater than zero.");
            }

            return Execute(() =>
            {
                if (connectionlessAdapters == null)
                {
                    connectionlessAdapters = new Dictionary<int, DataAdapter>();
                }

                var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                return connectionlessAdapter.GetReportSettings();
            });
        }

        /// <summary>
        /// Gets the supported LoginProviders for this report adapter.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to retrieve.</param>
        /// <returns>An enumeration of the supported LoginProviders for this report adapter.</returns>
        public static IEnumerable<LoginProvider> GetLoginProviders(int adapterId)
        {
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), @"Value must be greater than zero.");
            }

            return Execute(
                () =>
                {
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                    return connectionlessAdapter.GetLoginProviders();
                },
                ex => new DataAdapterException(
                    FormattableString.Invariant($"An error occurred attempting to obtain login providers for adapter {adapterId}."),
                    ex));
        }

        /// <summary>
        /// When implemented by a derived class, gets the supported LoginProviders for this report adapter.
        /// </summary>
        /// <returns>An enumeration of the supported LoginProviders for this report adapter.</returns>
        public virtual IEnumerable<LoginProvider> GetLoginProviders()
        {
            // A new array on each call, holding a single user login provider.
            return new[] { new UserLoginProvider() };
        }

        /// <summary>
        /// Determine whether or not Cell Explorer is supported by this data adapter.
        /// </summary>
        /// <returns>Whether or not Cell Explorer is supported by this data adapter.</returns>
        public virtual bool IsCellExplorerSupported()
        {
            // All four capability checks default to true, and adapters opt out by overriding them.
            // The static versions below ask the cached connectionless adapter, so the answer comes
            // from the adapter type, not from any connected instance.
            return true;
        }

        /// <summary>
        /// Determine whether or not Label Suppression is supported by this data adapter.
        /// </summary>
        /// <returns>Whether or not Label Suppression is supported by this data adapter.</returns>
        public virtual bool IsLabelSuppressionSupported()
        {
            return true;
        }

        /// <summary>
        /// Determine whether or not Report Groups are supported by this data adapter.
        /// </summary>
        /// <returns>Whether or not Report Groups are supported by this data adapter.</returns>
        public virtual bool AreReportGroupsSupported()
        {
            return true;
        }

        /// <summary>
        /// Determine whether or not Component Dates are supported by this data adapter.
        /// </summary>
        /// <returns>Whether or not Component Dates are supported by this data adapter.</returns>
        public virtual bool AreComponentDatesSupported()
        {
            return true;
        }

        /// <summary>
        /// Determine whether or not Cell Explorer is supported by the given data adapter.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to check if it has Cell Explorer support.</param>
        /// <returns>Whether or not Cell Explorer is supported by the specified data adapter.</returns>
        public static bool IsCellExplorerSupported(int adapterId)
        {
            // The first static query for an id loads and caches the adapter, so later queries for
            // that id reuse the same instance.
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), @"Value must be greater than zero.");
            }

            return Execute(
                () =>
                {
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                    return connectionlessAdapter.IsCellExplorerSupported();
                },
                ex => new DataAdapterException(
                    FormattableString.Invariant($"An error occurred attempting to determine if Cell Explorer is supported for adapter {adapterId}."),
                    ex));
        }

        /// <summary>
        /// Determine whether or not Label Suppression is supported by the given data adapter.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to check if it has Label Suppression support.</param>
        /// <returns>Whether or not Label Suppression is supported by the specified data adapter.</returns>
        public static bool IsLabelSuppressionSupported(int adapterId)
        {
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), @"Value must be greater than zero.");
            }

            return Execute(
                () =>
                {
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                    return connectionlessAdapter.IsLabelSuppressionSupported();
                },
                ex => new DataAdapterException(
                    FormattableString.Invariant($"An error occurred attempting to determine if Label Suppression is supported for adapter {adapterId}."),
                    ex));
        }

        /// <summary>
        /// Determine whether or not Report Groups are supported by the given data adapter.
        /// </summary>
        /// <param name="adapterId">The id of the adapter to check if it has Report Groups support.</param>
        /// <returns>Whether or not Report Groups are supported by the specified data adapter.</returns>
        public static bool AreReportGroupsSupported(int adapterId)
        {
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), @"Value must be greater than zero.");
            }

            return Execute(
                () =>
                {
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                    return connectionlessAdapter.AreReportGroupsSupported();
                },
                ex => new DataAdapterException(
                    FormattableString.Invariant($"An error occurred attempting to determine if Report Groups are supported for adapter {adapterId}."),
                    ex));
        }

        public static bool AreComponentDatesSupported(int adapterId)
        {
            if (adapterId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(adapterId), @"Value must be greater than zero.");
            }

            return Execute(
                () =>
                {
                    var connectionlessAdapter = GetConnectionlessAdapterInstance(adapterId);
                    return connectionlessAdapter.AreComponentDatesSupported();
                },
                ex => new DataAdapterException(
                    FormattableString.Invariant($"An error occurred attempting to determine if Component Dates are supported for adapter {adapterId}."),
                    ex));
        }

        /// <summary>
        /// Gets all currently available report adapters.
        /// </summary>
        /// <returns>An enumeration of report adapters.</returns>
        public static IEnumerable<DataAdapter> GetDataAdapters()
        {
            // This replaces the whole connectionless cache with freshly composed adapters keyed by
            // Id. Duplicate Ids make ToDictionary throw ArgumentException, which is not wrapped
            // because this method does not use Execute. The returned Values is a live view of the
            // new dictionary.
            using (var container = new CompositionContainerWrapper())
            {
                connectionlessAdapters = container.GetDataAdapters().ToDictionary(d => d.Id);
                return connectionlessAdapters.Values;
            }
        }

        #endregion Custom Subclass Methods

        #region Event Notification

        /// <summary>
        /// Raises the ReportElementCompleted event.
        /// </summary>
        /// <param name="dataInstance">The current data instance.</param>
        /// <param name="instanceIdentity">The current data instance's reporting identity.</param>
        /// <param name="hasChanges">True if the async result has changed values or structure from the initial synchronous result; otherwise, false.</param>
        /// <param name="isDefinitiveResult">Whether or not this result should be considered the definitive result for this element, or whether to expect a more definitive result later.</param>
        /// <param name="newResult">The current data instance's new asynchronous element result.</param>
        /// <param name="success">Whether or not the async operation was successful.</param>
        /// <param name="exception">Any error that occurred in the async operation, or null if no error occurred.</param>
        protected void OnReportElementResultCompleted(DataInstance dataInstance, Identity instanceIdentity, bool hasChanges, bool isDefinitiveResult, ReportElementResult newResult, bool success, Exception exception)
        {
            // Raised on the calling thread; with no subscribers this does nothing.
            ElementResultCompleted?.Invoke(this, new ElementResultCompletedEventArgs(dataInstance, instanceIdentity, hasChanges, isDefinitiveResult, newResult, success, exception));
        }

        #endregion Event Notification

        #region Private Methods

        /// <summary>
        /// Gets the default data instance from the specified list of data instances returned from the adapter.
        /// </summary>
        /// <param name="instances"></param>
        /// <returns></returns>
        private static DataInstance FindDefaultInstance(IEnumerable<DataInstance> instances)
        {
            // Depth-first and parent before children, so a default parent wins over a default
            // child, and the first match in list order is returned. Children must not be null, or
            // the recursive call throws.
            foreach (var instance in instances)
            {
                if (instance.IsDefault)
                {
                    return instance;
                }

                var defaultInstance = FindDefaultInstance(instance.Children);

                if (defaultInstance != null)
                {
                    return defaultInstance;
                }
            }

            return null;
        }

        /// <summary>
        /// A null factory makes non-DataAdapterException failures fall back to DataAdapterException
        /// with the unexpected-error message.
        /// </summary>
        private static T Execute<T>(Func<T> action)
        {
            return Execute<T, Exception>(action, null);
        }

        /// <summary>
        /// Order matters: DataAdapterException passes through first, then qualifying aggregates are
        /// unwrapped, then critical exceptions pass through, and only the rest are wrapped. Moving
        /// the general catch earlier would wrap exceptions that are meant to reach the caller
        /// unchanged.
        /// </summary>
        private static T Execute<T, TException>(Func<T> action, Func<Exception, TException> exception) where TException : Exception
        {
            try
            {
                return action();
            }
            catch (DataAdapterException)
            {
                throw;
            }
            catch (AggregateException ex) when (ShouldCatchAggregateException(ex.Flatten()))
            {
                // The filter inspects the flattened tree, but the exception rethrown is the first
                // inner exception of the original aggregate.
                throw ex.InnerException;
            }
            catch (Exception ex)
            {
                // Critical exceptions are never wrapped, so they reach the caller with their
                // original type.
                if (ex.IsCriticalException())
                {
                    throw;
                }

                if (exception != null)
                {
                    throw exception(ex);
                }

                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, ex);
            }
        }

        /// <summary>
        /// Only the first inner exception is examined. For example, an aggregate of a cancellation
        /// followed by an I/O error qualifies, but the same two in reverse order is wrapped
        /// instead.
        /// </summary>
        private static bool ShouldCatchAggregateException(AggregateException ex)
        {
            return ex.InnerException is OperationCanceledException || ex.InnerException is DataAdapterException;
        }

        /// <summary>
        /// The dummy true result lets actions reuse the same translation rules as functions.
        /// </summary>
        private static void Execute(Action action)
        {
            Execute(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Loads an adapter using an intermediate adapter context, disposing of the context when complete.
        /// </summary>
        /// <param name="credential">The credential to use.</param>
        /// <param name="connectionInfo">The connection info to use.</param>
        /// <param name="dataAdapterId">The id of the data adapter to load.</param>
        /// <returns>The data adapter corresponding to the specified id.</returns>
        private static DataAdapter LoadAdapter(ICredential credential, ConnectionInfo connectionInfo, int dataAdapterId)
        {
            // The NonShared creation policy on the class means each load yields a new adapter
            // instance, which the caller keeps after the container is disposed.
            using (var container = new CompositionContainerWrapper())
            {
                var adapter = container.GetDataAdapter(dataAdapterId);
                // Credential is assigned before InitializeConnection so an override can read it
                // while setting up the connection.
                adapter.Credential = credential;
                adapter.InitializeConnection(connectionInfo);
                return adapter;
            }
        }

        /// <summary>
        /// Overrides must still set ConnectionInfo, through base or directly, or
        /// IsConnectionCompatible always returns false.
        /// </summary>
        protected virtual void InitializeConnection(ConnectionInfo info)
        {
            ConnectionInfo = info;
        }

        private static DataAdapter GetConnectionlessAdapterInstance(int adapterId)
        {
            if (connectionlessAdapters == null)
            {
                connectionlessAdapters = new Dictionary<int, DataAdapter>();
            }

            DataAdapter connectionlessAdapter;
            if (!connectionlessAdapters.TryGetValue(adapterId, out connectionlessAdapter))
            {
                // Both arguments are null, so a cached connectionless adapter has no credential
                // and a null ConnectionInfo.
                connectionlessAdapter = LoadAdapter(null, null, adapterId);
                connectionlessAdapters.Add(adapterId, connectionlessAdapter);
            }

            return connectionlessAdapter;
        }

        /// <summary>
        /// Checks if a session exists, and if so, resets its activity time.
        /// </summary>
        private void CheckSession()
        {
            // A session exists only after a successful ValidateCredential or SetDataInstance, and
            // ClearCredentials removes it.
            if (session == null)
            {
                throw new InvalidOperationException("No session has been established yet.");
            }

            session.Reset();
        }

        #endregion Private Methods
    }
}
