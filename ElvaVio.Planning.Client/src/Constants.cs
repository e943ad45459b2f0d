namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Constant values used in the project
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The default version ID
        /// </summary>
        internal const string DefaultId = "-1";

        /// <summary>
        /// Gets The name of the caller when hitting the web services for OfficeConnect.
        /// </summary>
        public const string OfficeConnectCallerName = "OfficeConnect";

        /// <summary>
        /// Gets The name of the caller when hitting the web services of Planning.
        /// </summary>
        public const string PlanningCallerName = "EIP";

        /// <summary>
        /// Gets an invalid ID value
        /// </summary>
        public static string InvalidId
        {
            get
            {
                // A property returning a const value, so it can be compared with !=. Other code
                // compares against the literal "-1" directly, so the two must stay the same.
                return Constants.DefaultId;
            }
        }
    }
}
