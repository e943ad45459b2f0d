namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Represents the constants used by this library.
    /// </summary>
    internal static class DataAccessConstants
    {
        /// <summary>
        /// Folder where the caches are saved.
        /// </summary>
        public const string CompanyFolder = "ElvaVio";

        /// <summary>
        /// Folder where the caches are saved.
        /// </summary>
        public const string PlanningFolder = "Planning";

        /// <summary>
        /// Default extension for SQLite2 database files.
        /// </summary>
        public const string DatabaseFileExtension = ".sqlite";

        /// <summary>
        /// In-memory cache file name.
        /// </summary>
        public const string MemoryDataSource = ":memory:";

        /// <summary>
        /// The name of the main database in SQLite.
        /// </summary>
        public const string MainDatabaseName = "main";

        /// <summary>
        /// XML file extension.
        /// </summary>
        public const string XmlFileExtension = ".xml";
    }
}
