using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface ILoginViewClient
    {
        /// <summary>
        /// Web sign-in overload; the result may carry a credential, a chosen provider, a new
        /// connection or a settings request.
        /// </summary>
        LoginResult GetCredential(WebLoginProvider provider, System.Collections.Generic.IEnumerable<LoginProvider> loginProviders, System.Collections.Generic.IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool requireNewLogin);
        LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange);
        /// <summary>
        /// Returns the connection chosen in the management view.
        /// </summary>
        ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient);

        /// <summary>
        /// Allows to change common connection properties like api endpoint.
        /// </summary>
        /// <returns><see langword="true"/> if connection properties were changed, <see langword="false"/> - otherwise</returns>
        bool ChangeCommonConnectionProperties(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient);
    }
}
