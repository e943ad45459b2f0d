namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Provides constants for Setup command-line parameters.
    /// </summary>
    internal static class ParameterConstants
    {
        /// <summary>
        /// Represents the name of the parameter to pass to specify the update server URL.
        /// </summary>
        public const string InstallationUrl = "INSTALLATIONURL";

        /// <summary>
        /// Represents the name of the parameter to pass to specify the application to launch after the update.
        /// </summary>
        public const string LaunchApplicationPath = "LAUNCHAPPLICATIONPATH";

        /// <summary>
        /// Represents the name of the parameter to pass with the application parameters to use when starting the update application.
        /// </summary>
        public const string LaunchApplicationParameters = "LAUNCHAPPLICATIONPARAMETERS";

        /// <summary>
        /// Represents the name of the parameter used to specify the source folder for the update.
        /// </summary>
        public const string AssemblyFolderPath = "ASSEMBLYFOLDERPATH";

        /// <summary>
        /// Represents the name of the parameter used to request a silent update.
        /// </summary>
        public const string Silent = "SILENT";

        /// <summary>
        /// Represents the name of the parameter used to specify the friendly name of the application being updated.
        /// </summary>
        public const string ApplicationName = "APPLICATIONNAME";

        /// <summary>
        /// The initial character used to denote parameter names.
        /// </summary>
        public const char ParameterSpecifier = '/';

        /// <summary>
        /// The character used to denote parameter value delimiters.
        /// </summary>
        public const char ValueDelimiter = ':';
    }
}
