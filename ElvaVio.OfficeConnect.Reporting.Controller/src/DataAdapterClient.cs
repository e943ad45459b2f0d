using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Shows the log-on prompt and gives the credential entered, or null when the user cancels.
    /// </summary>
    /// <remarks>
    /// The program's prompt is the login client of ElvaVio.OfficeConnect.Clients (004,
    /// <c>LoginClient.GetCredential(preventLoginChange, requireNewLogin)</c>, built over the login
    /// providers given here); the host that creates the <see cref="DataAdapterClient"/> hands it in.
    /// </remarks>
    public delegate ICredential LogOnPrompt(IEnumerable<LoginProvider> loginProviders, bool preventLoginChange, bool requireNewLogin);

    /// <summary>
    /// The program's data adapter client: asks for credentials (reusing the credential the add-ins
    /// on this machine share, else through the log-on prompt), keeps the shared credential in step
    /// with the log-on state, and passes messages on to the user.
    /// </summary>
    public class DataAdapterClient : IDataAdapterClient
    {
        private readonly int dataAdapterId;
        private readonly Func<ConnectionInfo> getConnectionInfo;
        private readonly LogOnPrompt logOnPrompt;
        private readonly Action<string> showMessage;
        private SharedSessionService sharedSessionService;

        /// <param name="dataAdapterId">The id of the data adapter to log on to.</param>
        /// <param name="getConnectionInfo">Gives the connection chosen by the user.</param>
        /// <param name="logOnPrompt">The log-on prompt.</param>
        /// <param name="showMessage">Shows a message to the user.</param>
        public DataAdapterClient(int dataAdapterId, Func<ConnectionInfo> getConnectionInfo, LogOnPrompt logOnPrompt, Action<string> showMessage)
        {
            this.dataAdapterId = dataAdapterId;
            this.getConnectionInfo = getConnectionInfo ?? throw new ArgumentNullException(nameof(getConnectionInfo));
            this.logOnPrompt = logOnPrompt ?? throw new ArgumentNullException(nameof(logOnPrompt));
            this.showMessage = showMessage ?? throw new ArgumentNullException(nameof(showMessage));
        }

        /// <summary>
        /// Gets the data adapters that are installed.
        /// </summary>
        public IEnumerable<ElvaVio.Reporting.DataAdapter.DataAdapter> SupportedDataAdapters { get; private set; } = Enumerable.Empty<ElvaVio.Reporting.DataAdapter.DataAdapter>();

        public CredentialResult GetCredential(IEnumerable<LoginProvider> loginProviders, bool preventLoginChange, bool requireNewLogin)
        {
            if (!requireNewLogin)
            {
                var shared = GetSharedCredential(loginProviders);
                if (shared != null)
                {
                    return new CredentialResult(shared, true);
                }
            }

            var credential = logOnPrompt(loginProviders, preventLoginChange, requireNewLogin);
            return new CredentialResult(credential, false, credential == null);
        }

        public void OnAfterAuthentication(bool isValid, ICredential credential)
        {
            if (isValid && credential != null)
            {
                sharedSessionService?.SetSharedCredential(credential);
            }
            else
            {
                sharedSessionService?.ClearSharedCredential();
            }
        }

        public void OnSessionExpired()
        {
            Logger.WriteInformation("The data adapter session has expired.");
            sharedSessionService?.ClearSharedCredential();
        }

        public ConnectionInfo GetConnectionInfo() => getConnectionInfo();

        public int GetDataAdapterId() => dataAdapterId;

        public void HandleMessage(string message)
        {
            Logger.WriteInformation(message);
            showMessage(message);
        }

        public void HandleErrorMessage(string message)
        {
            Logger.WriteError(message);
            showMessage(message);
        }

        public void SetSupportedDataAdapters(IEnumerable<ElvaVio.Reporting.DataAdapter.DataAdapter> dataAdapters)
        {
            SupportedDataAdapters = dataAdapters ?? Enumerable.Empty<ElvaVio.Reporting.DataAdapter.DataAdapter>();
        }

        public void SetSharedSessionService(SharedSessionService service)
        {
            sharedSessionService = service;
        }

        public void CleanUp()
        {
            sharedSessionService?.ClearSharedCredential();
        }

        /// <summary>
        /// Rebuilds the shared credential with the factory of the connection's login provider.
        /// </summary>
        private ICredential GetSharedCredential(IEnumerable<LoginProvider> loginProviders)
        {
            var content = sharedSessionService?.GetSharedCredential();
            if (string.IsNullOrEmpty(content) || loginProviders == null)
            {
                return null;
            }

            var connectionInfo = GetConnectionInfo();
            var provider = loginProviders.FirstOrDefault(p => p.Id == connectionInfo?.LoginProviderId) ?? loginProviders.FirstOrDefault();
            try
            {
                return provider?.CredentialFactory?.CreateCredential(content, connectionInfo);
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                // A shared credential of another kind of log-on can't be used here.
                Logger.LogException(ex, "The shared credential could not be read.");
                return null;
            }
        }
    }
}
