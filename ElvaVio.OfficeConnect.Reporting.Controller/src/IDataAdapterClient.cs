using System.Collections.Generic;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Link from the reporting layer to the host for sign-in, session and message handling.
    /// </summary>
    public interface IDataAdapterClient
    {
        /// <summary>
        /// The two flags decide whether the current login may be kept, replaced or must be entered
        /// again.
        /// </summary>
        CredentialResult GetCredential(IEnumerable<LoginProvider> loginProviders, bool preventLoginChange, bool requireNewLogin);

        /// <summary>
        /// Called with the outcome of each sign-in attempt, whether it succeeded or failed.
        /// </summary>
        void OnAfterAuthentication(bool isValid, ICredential credential);

        void OnSessionExpired();

        ConnectionInfo GetConnectionInfo();

        /// <summary>
        /// Each data adapter client is associated to a particular OLAP endpoint. This method returns
        /// an integer-based idenfiier of the data adapter endpoint, e.g., hash of the URL.
        /// </summary>
        int GetDataAdapterId();

        void HandleMessage(string message);

        void HandleErrorMessage(string message);

        void SetSupportedDataAdapters(IEnumerable<ElvaVio.Reporting.DataAdapter.DataAdapter> dataAdapters);

        void SetSharedSessionService(SharedSessionService service);

        /// <summary>
        /// Releases what the client holds once its endpoint is no longer used.
        /// </summary>
        void CleanUp();
    }
}
