namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// The kind of credential the Planning adapter logs on with (appSettings or registry value APCredentialType).
    /// </summary>
    public enum CredentialType
    {
        /// <summary>
        /// A user name and password, sent with each request (the user log-on).
        /// </summary>
        ApiKey = 0,

        /// <summary>
        /// A ticket from the browser or single sign-on log-on.
        /// </summary>
        Token = 1
    }
}
