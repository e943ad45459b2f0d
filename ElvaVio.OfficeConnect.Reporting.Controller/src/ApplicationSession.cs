/*
 * Holds one application-wide session over an instance data service: it lazily picks a default data
 * instance from the service's instance tree, keeps one DataSession per Identity, and tracks an
 * active session that overrides the default while it reports valid. Initialize must succeed before
 * the default-instance paths work, because GetDefaultDataSession reads defaultInstance.Value and
 * throws while that field is null. The service's element events are forwarded unchanged.
 * Credential updates either rebuild the default lazily or close everything. A shared Suppression
 * guard mutes credential events raised while this class is itself initializing or cleaning up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class ApplicationSession
    {
        #region Properties

        public DataInstance CurrentInstance
        {
            get
            {
                // The active session wins only while IsValid is true. A null or invalid one falls
                // back to the default, which is null before Initialize and after Close.
                if (activeInstanceSession?.IsValid??false)
                    return activeInstanceSession.DataInstance;
                return defaultInstance?.Value;
            }
        }

        public virtual DocumentManager DocumentManager { get; } = new DocumentManager();
        public bool IsLoggedIn => instanceDataService.IsLoggedIn;

        #endregion Properties

        public DataSession GetDefaultDataSession(Identity identity)
        {
            return GetDataSession(identity, defaultInstance.Value);
        }

        #region Constructors

        public ApplicationSession(IInstanceDataService instanceDataService)
        {
            this.instanceDataService = instanceDataService ?? throw new ArgumentNullException(nameof(instanceDataService));

            AddEventHandlers();
        }

        #endregion Constructors

        #region Public Methods

        public bool Initialize()
        {
            // While suppressed, the credentials handler ignores any CredentialsUpdated raised
            // during this call, and the finally resumes the guard even if GetInstances throws.
            suppressAuthentication.Suppress();
            try
            {
                var instances = instanceDataService.GetInstances();

                if (instances.IsNullOrEmpty())
                    return false;

                // The tree search is deferred until CurrentInstance or GetDefaultDataSession first
                // reads Value.
                defaultInstance = new Lazy<DataInstance>(() => GetDefaultInstance(instances));

                AuthenticationStatusChanged?.Invoke(this, new AuthenticationStatusChangedEventArgs(true));

                return true;
            }
            finally
            {
                suppressAuthentication.Resume();
            }
        }

        public void Close(bool clearSharedCredentials)
        {
            CleanupApplicationData(true, clearSharedCredentials);
        }

        public void Close()
        {
            CleanupApplicationData(true, false);
        }

        public virtual DataSession GetDataSession(Identity identity)
        {
            return GetDataSession(identity, CurrentInstance);
        }

        public void CloseDataSession(Identity identity)
        {
            // Removing the entry first means CleanUpInstanceData no longer counts this session's
            // instance as in use. An unknown identity goes straight to that step.
            if (dataSessions.TryGetValue(identity, out DataSession dataSession))
            {
                dataSessions.Remove(identity);
                dataSession.CleanUp();
                dataSession.Close();
            }

            CleanUpInstanceData();
        }

        public void SetActiveDataSession(DataSession dataSession)
        {
            activeInstanceSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
        }

        public IEnumerable<DataInstance> GetInstances()
        {
            return instanceDataService.GetInstances();
        }

        public void RetainValidDataSessions(IEnumerable<Identity> validDataSessionIdentities)
        {
            if (validDataSessionIdentities == null)
                throw new ArgumentNullException(nameof(validDataSessionIdentities));

            var validIds = new HashSet<Identity>(validDataSessionIdentities);

            // ToList snapshots the keys, because removing from a Dictionary while enumerating it
            // throws.
            foreach (Identity id in dataSessions.Where(s => !validIds.Contains(s.Key)).Select(p => p.Key).ToList())
            {
                dataSessions.Remove(id);
            }

            CleanUpInstanceData();
        }

        public bool IsGettingElements(Identity identity)
        {
            return GetDataSession(identity)?.IsGettingElements ?? false;
        }

        #endregion // Public Methods

        #region Events

        /// <summary>
        /// The empty delegates keep the events non-null, so the forwarders can call Invoke without
        /// a null check.
        /// </summary>
        public event EventHandler<AuthenticationStatusChangedEventArgs> AuthenticationStatusChanged = delegate { };
        public event EventHandler<DataInstanceEventArgs> GetElementsStarted = delegate { };
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted = delegate { };

        #endregion // Events

        #region Private Methods

        private void CleanUpInstanceData()
        {
            // This passes the instances still used by open sessions, or the current instance when
            // no sessions remain. For example, two sessions on A and one on B yield {A, B}.
            var removeInstances = dataSessions.Count > 0
                ? dataSessions.Select(p => p.Value.DataInstance).Distinct()
                : new[] {CurrentInstance};
            instanceDataService.RetainValidInstanceData(removeInstances);
        }

        private void AddEventHandlers()
        {
            instanceDataService.GetElementsStarted += InstanceDataServiceGetElementsStarted;
            instanceDataService.ElementResultCompleted += InstanceDataServiceElementResultCompleted;
            instanceDataService.CredentialsUpdated += InstanceDataServiceCredentialsUpdated;
        }

        private void InstanceDataServiceElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            ElementResultCompleted.Invoke(sender, e);
        }

        private void InstanceDataServiceGetElementsStarted(object sender, DataInstanceEventArgs e)
        {
            GetElementsStarted.Invoke(sender, e);
        }

        // Private worker for GetDataSession which takes an explicit instance.
        private DataSession GetDataSession(Identity identity, DataInstance dataInstance)
        {
            // An existing session for the identity is returned whatever dataInstance is. A new one
            // is created only for a non-null instance, so callers get null while no instance
            // exists.
            if (!dataSessions.TryGetValue(identity, out DataSession dataSession))
            {
                if (dataInstance == null)
                    return null;

                dataSession = new DataSession(dataInstance, instanceDataService);

                dataSessions.Add(identity, dataSession);
            }

            return dataSession;
        }

        private DataInstance GetDefaultInstance(IEnumerable<DataInstance> instances)
        {
            return FindDefaultInstance(instances) ?? instances.FirstOrDefault();
        }

        /// <summary>
        /// The search is depth-first and pre-order: a parent flagged IsDefault beats its children,
        /// and the first match in enumeration order wins. GetDefaultInstance falls back to the
        /// first top-level instance when nothing is flagged.
        /// </summary>
        private DataInstance FindDefaultInstance(IEnumerable<DataInstance> instancesRoot)
        {
            foreach (DataInstance instance in instancesRoot)
            {
                if (instance.IsDefault)
                    return instance;

                DataInstance foundChild = FindDefaultInstance(instance.Children);

                if (foundChild != null)
                    return foundChild;
            }

            return null;
        }

        private void CleanupApplicationData(bool cleanupInstanceDataService, bool clearSharedCredentials)
        {
            // Every session is closed and cleaned before the dictionary is cleared, unlike
            // RetainValidDataSessions, which only drops entries.
            foreach (var dataSession in dataSessions.Values)
            {
                dataSession.Close();
                dataSession.CleanUp();
            }

            dataSessions.Clear();

            DocumentManager.RemoveAllDocuments();

            defaultInstance = null;
            activeInstanceSession = null;

            if (cleanupInstanceDataService)
            {
                suppressAuthentication.Suppress();
                // Login state is captured before CleanUp, so the logged-out event fires only when
                // a login actually ended.
                bool isLoggedIn = IsLoggedIn;

                try
                {
                    instanceDataService.CleanUp(clearSharedCredentials);

                    if (isLoggedIn)
                        AuthenticationStatusChanged?.Invoke(this, new AuthenticationStatusChangedEventArgs(false));
                }
                finally
                {
                    suppressAuthentication.Resume();
                }
            }
        }

        private void InstanceDataServiceCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            // Events raised during Initialize or the cleanup block below are ignored here.
            if (suppressAuthentication.IsSuppressed)
                return;

            if (e == null)
                throw new ArgumentNullException(nameof(e));

            if (e.IsValid)
            {
                // A valid credential rebuilds the default lazily from a fresh instance list,
                // replacing any previous lazy.
                defaultInstance = new Lazy<DataInstance>(() => GetDefaultInstance(GetInstances()));
            }
            else
            {
                // This clears shared credentials too. It can raise its own logged-out event before
                // the one below also reports false.
                Close(true);
            }

            AuthenticationStatusChanged.Invoke(this, new AuthenticationStatusChangedEventArgs(e.IsValid));
        }
        #endregion // Private Methods

        #region Private Members

        private readonly IInstanceDataService instanceDataService;

        /// <summary>
        /// This guard is shared by Initialize, the cleanup block and the credentials handler.
        /// </summary>
        private readonly Suppression suppressAuthentication = new Suppression();

        private DataSession activeInstanceSession;

        private Lazy<DataInstance> defaultInstance;

        private readonly Dictionary<Identity, DataSession> dataSessions = new Dictionary<Identity, DataSession>();

        #endregion // Private Members
    }
}
