using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents the simple result from a call to a call to IAuthenticationProxy.ShowLoginDialog.
    /// </summary>
    public class CredentialUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether or not these credentials had any success authenticating with the server.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialUpdatedEventArgs"/> class.
        /// </summary>
        /// <param name="isValid">Whether or not these credentials had any success authenticating with the server.</param>
        public CredentialUpdatedEventArgs(bool isValid)
        {
            // Only records the outcome; the event args carry no credential.
            IsValid = isValid;
        }
    }
}
