namespace ElvaVio.Connection
{
    using System.Net;
    using System.Security;
    using ElvaVio.Common;

    /// <summary>
    /// Represents user credentials for logging on to an ElvaVio host server.
    /// </summary>
    public class Credential 
        : NetworkCredential
    {
        /// <summary>
        /// Initializes a new instance of the <c>Credential</c> class using the specified user name and
        /// security password.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="securePassword">The secure password for the user name.</param>
        public Credential(string userName, SecureString securePassword)
            : base(userName, securePassword)
        {
            // These checks run only after the NetworkCredential base constructor has already
            // received the values.
            GeneralUtility.CheckNotNull(userName, "userName can't be null or empty.");
            GeneralUtility.CheckNotNull(securePassword, nameof(securePassword));
        }
    }
}
