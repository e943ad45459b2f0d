/*
 * Carries the outcome of a login prompt: each constructor sets one of a credential, a replacement
 * login provider, a settings-change request or a new connection, and leaves the others null or at
 * their default. Callers read the two flags to tell which case occurred.
 */
using ElvaVio.Connection;
using System;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public class LoginResult
    {
        public ChangeLoginSettingsRequest SettingsChangeRequest { get; }
        public ICredential Credential { get; }
        public ConnectionInfo NewConnection { get; }
        public LoginProvider NewLoginProvider { get; }
        public bool HasConnectionChanged => !(NewConnection is null);
        /// <summary>
        /// True only when no credential is set but a new provider is, so a result built from a
        /// credential never reports a provider change.
        /// </summary>
        public bool HasLoginProviderChanged => Credential is null && (!(NewLoginProvider is null));

        public LoginResult(ICredential credential)
        {
            Credential = credential;
        }

        public LoginResult(LoginProvider newLoginProvider)
        {
            NewLoginProvider = newLoginProvider ?? throw new ArgumentNullException(nameof(newLoginProvider));
        }

        public LoginResult(ChangeLoginSettingsRequest changeLoginSettingsRequest)
        {
            SettingsChangeRequest = changeLoginSettingsRequest;
        }

        public LoginResult(ConnectionInfo connection)
        {
            NewConnection = connection ?? throw new ArgumentNullException(nameof(connection));
        }
    }

    public enum ChangeLoginSettingsRequest
    {
        None,
        Connection,
        CommonProperties
    }
}
