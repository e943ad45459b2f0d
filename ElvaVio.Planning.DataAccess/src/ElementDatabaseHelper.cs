/*
 * Manages the SQLite cache files behind DatabaseDataSource. It derives one file path per user name
 * and instance code under DatabaseDirectory, creates that file from an embedded SQL script,
 * deletes it, builds connection strings for it and copies it into memory. The credential overloads
 * check their input and resolve the path through GetDatabaseFileName, then pass it to the path or
 * connection-string overloads. CreateDatabase has to succeed before the file can be loaded,
 * because LoadDatabaseToMemory and DatabaseDataSource expect it to exist on disk.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Common;

namespace ElvaVio.Planning.DataAccess
{
    internal static class ElementDatabaseHelper
    {
        /// <summary>
        /// The default root is the ElvaVio\Planning folder under the user's local application data
        /// folder.
        /// </summary>
        static readonly string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElvaVio", "Planning");

        /// <summary>
        /// It can be set internally to place the files somewhere else. Every path built after a
        /// change uses the new directory.
        /// </summary>
        internal static string DatabaseDirectory { get; set; } = dataPath;     

        public static async Task<bool> CreateDatabase(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(instanceCode));
            }

            var databaseFile = GetDatabaseFileName(credential, instanceCode);

            // An existing file is left untouched and reported as false, so the script never runs
            // again against a database that is already there.
            if (File.Exists(databaseFile))
            {
                return false;
            }

            return await CreateDatabase(GetConnectionString(databaseFile)).ConfigureAwait(false);
        }

        public static async Task<bool> CreateDatabase(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(connectionString));
            }

            // We need to manually create the database because
            // EF Fluent API Migrations aren't behaving and doesn't
            // create the database and its schema.

            var script = GetDatabaseScript();

            if (string.IsNullOrEmpty(script))
            {
                Logger.WriteError("The database creation script couldn't be loaded.");

                return false;
            }

            // SQLite creates the file on Open but not the folder it sits in, so the folder has to
            // exist first.
            if (!Directory.Exists(DatabaseDirectory))
            {
                Directory.CreateDirectory(DatabaseDirectory);
            }

            using (var connection = new SQLiteConnection(connectionString))
            {
                try
                {
                    connection.Open();

                    using (var command = new SQLiteCommand(script, connection))
                    {
                        // The whole script is passed as one command text, and System.Data.SQLite
                        // runs each statement in it in turn.
                        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    return true;
                }
                catch (DbException ex)
                {
                    // Only DbException is caught and logged here. Any other exception reaches the
                    // caller after the finally block has closed the connection.
                    Logger.LogException(ex, "Failed to create the elements database with connection string: " + connectionString + ".");

                    return false;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        public static void DeleteDatabase(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(instanceCode));
            }

            // File.Delete does nothing when the file is absent but its folder exists, so deleting
            // twice does no harm in that case.
            File.Delete(GetDatabaseFileName(credential, instanceCode));
        }

        public static string GetConnectionString(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(instanceCode));
            }

            return GetConnectionString(GetDatabaseFileName(credential, instanceCode));
        }

        internal static string GetDatabaseFileName(ICredential credential, string instanceCode)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(instanceCode))
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(instanceCode));
            }

            // Only PlanningTokenCredential and UserCredential supply a user name, and a token
            // credential's name is tried first. Any other credential type ends in the exception
            // below.
            var userName = (credential as PlanningTokenCredential)?.UserName ?? (credential as UserCredential)?.UserName;

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException($"Can't get the username form the specified credential.", nameof(credential));
            }

            // The file name is the HashingUtility code plus ".sqlite", so the same user name and
            // instance code always map to the same file.
            var codeFileName = HashingUtility.GenerateCodeFromUserName(userName, instanceCode) + ".sqlite";

            return Path.Combine(DatabaseDirectory, codeFileName);
        }

        public static string GetConnectionString(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("The file path cannot be null or empty.", nameof(filePath));
            }

            // ForeignKeys turns on SQLite foreign-key enforcement for each connection, and
            // DateTimeKind Utc makes DateTime values read back marked as UTC.
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = filePath,
                ForeignKeys = true,
                DateTimeKind = System.DateTimeKind.Utc,
            };

            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Returns an open in-memory connection that the caller owns and must dispose. The
        /// connection to the file is disposed as soon as the copy is finished.
        /// </summary>
        public static SQLiteConnection LoadDatabaseToMemory(string filePath)
        {
            using (var fromConnection = new SQLiteConnection(GetConnectionString(filePath))) // connect to physical file database
            {
                fromConnection.Open(); // open physical file database

                var toConnection = GeneralUtility.SafeDisposableExecute(
                    connection => connection.Open(),
                    () => new SQLiteConnection(GetConnectionString(":memory:"))); // create and open in-memory database

                // A page count of -1 copies every page in one step, from the file's main schema
                // into the memory database's main schema.
                fromConnection.BackupDatabase(toConnection, "main", "main", -1, null, 0); // copy physical file database in memory

                return toConnection;
            }
        }

        static string GetDatabaseScript()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // This yields the resource name "ElvaVio.Planning.DataAccess.Database.sql", so the
            // script must be embedded under exactly that name.
            var resourceName = typeof(ElementDatabaseHelper).Namespace + ".Database.sql";

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
