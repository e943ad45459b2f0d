/*
 * Runs hand-written SQLite statements against the element cache tables: one reader and two
 * updaters for the InstanceProperties table, a set of inserters, and two delete helpers. Each
 * inserter creates one command and adds its typed parameters once. It then rebinds their values
 * for every item, awaits each ExecuteNonQueryAsync in turn and adds up the rows affected. None of
 * the methods opens, closes or disposes the connection, and none starts a transaction, so grouping
 * writes and the connection's lifetime belong to the caller. The reader and both
 * InstanceProperties updaters share one static lock, while the inserters and delete helpers take
 * no lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Holds raw SQLite statements for the cache tables. Every method needs an open connection, and
    /// the table and column names must match the schema built by ElementDatabaseHelper.
    /// </summary>
    internal static class DatabaseQueryHelper
    {
        #region Fields/Consts

        /// <summary>
        /// One shared lock for every read and write of InstanceProperties, so callers in this
        /// process cannot overlap on that table.
        /// </summary>
        private static readonly object instancePropertiesLock = new object();
        #endregion

        #region Methods

        #region Public Methods

        #region Queries

        /// <summary>
        /// Returns the first InstanceProperties row as an InstanceProperty. It returns null when
        /// the table is empty or the query throws a DbException. It is an extension method, so it
        /// is called as connection.GetInstanceProperties().
        /// </summary>
        public static InstanceProperty GetInstanceProperties(this SQLiteConnection connection)
        {
            // The null check runs before the lock is taken, so a null connection throws
            // ArgumentNullException without waiting on other callers.
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // The lock is held until the object is built and the reader and command are disposed,
            // so a concurrent SetInstanceProperties or UpdateCacheTimestamp in this process cannot
            // run between the execute and the read.
            lock (instancePropertiesLock)
            {
                // Only the first row is read, because the table is expected to hold a single row.
                using (var command = new SQLiteCommand("SELECT * FROM [InstanceProperties] LIMIT 1;", connection))
                {
                    // Only DbException is handled here. A stored value that Convert.ToBoolean or
                    // Convert.ToDateTime cannot convert throws FormatException or
                    // InvalidCastException, which leaves the method instead of giving null.
                    try
                    {
                        // ExecuteReader runs synchronously, so nothing inside the lock awaits; C#
                        // does not allow an await inside a lock statement.
                        using (var reader = command.ExecuteReader())
                        {
                            // The reader is placed on the first row only once Read returns true,
                            // so the column accesses below need this check first.
                            if (!reader.Read())
                            {
                                // An empty table returns null, the same result as a failed query,
                                // so callers cannot tell the two apart.
                                return null;
                            }

                            // Columns are read by position (0 Id, 1 DefaultVersionId, 2
                            // DefaultStratumId, 3 IsCustomCalendar, 4 LastUpdated), so SELECT *
                            // depends on the table's column order. DefaultStratumId and
                            // LastUpdated may be NULL and become null here.
                            return new InstanceProperty
                            {
                                Id = reader[0].ToString(),
                                DefaultVersionId = reader[1].ToString(),
                                DefaultStratumId = !reader[2].Equals(DBNull.Value) ? reader[2].ToString() : null,
                                IsCustomCalendar = Convert.ToBoolean(reader[3], CultureInfo.InvariantCulture),
                                LastUpdated = !reader[4].Equals(DBNull.Value) ? Convert.ToDateTime(reader[4], CultureInfo.InvariantCulture) : new DateTime?(),
                            };
                        }
                    }
                    catch (System.Data.Common.DbException ex)
                    {
                        // The exception is logged and swallowed, so callers see only the null
                        // result and never the database error itself.
                        Logger.LogException(ex, "Failed to execute database query.");
                        return null;
                    }
                }
            }
        }
        #endregion

        #region Setters & Update

        /// <summary>
        /// Overwrites DefaultVersionId, DefaultStratumId, IsCustomCalendar and LastUpdated of the
        /// row whose Id equals instanceProperty.Id. All four columns are always written, so a
        /// property left unset on the object replaces the stored value with that property's current
        /// value. It is an extension method.
        /// </summary>
        public static void SetInstanceProperties(this SQLiteConnection connection, InstanceProperty instanceProperty)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // A null property object throws before the lock is taken or any command is created.
            if (instanceProperty == null)
            {
                throw new ArgumentNullException(nameof(instanceProperty));
            }

            // Takes the same lock as GetInstanceProperties and UpdateCacheTimestamp, so these
            // three run one at a time within this process.
            lock (instancePropertiesLock)
            {
                // The using disposes the command before the lock is released, so no command from
                // this method outlives the locked section.
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // Only the row whose Id matches is updated; an unknown Id changes nothing and
                    // raises no error.
                    command.CommandText = @"UPDATE [InstanceProperties] 
                  SET [DefaultVersionId] = @defaultVersionId, 
                      [DefaultStratumId] = @defaultStratumId, 
                      [IsCustomCalendar] = @isCustomCalendar,
                      [LastUpdated] = @lastUpdated 
                  WHERE [Id] = @id;";

                    // Parameters are matched to placeholders by name, so these Add calls do not
                    // have to follow the order of the placeholders in the SQL text.
                    command.Parameters.Add("@id", DbType.String).Value = instanceProperty.Id;
                    command.Parameters.Add("@defaultVersionId", System.Data.DbType.String).Value = instanceProperty.DefaultVersionId;
                    command.Parameters.Add("@defaultStratumId", System.Data.DbType.String).Value = instanceProperty.DefaultStratumId;
                    command.Parameters.Add("@isCustomCalendar", System.Data.DbType.Boolean).Value = instanceProperty.IsCustomCalendar;
                    // LastUpdated is bound as DbType.DateTime, and GetInstanceProperties reads
                    // this column back with Convert.ToDateTime under the invariant culture.
                    command.Parameters.Add("@lastUpdated", System.Data.DbType.DateTime).Value = instanceProperty.LastUpdated;
                    // The rows-affected count is discarded, so the caller gets no sign of whether
                    // any row matched the Id.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets LastUpdated on the InstanceProperties rows to the current UTC time. It is not an
        /// extension method, so it is called as
        /// DatabaseQueryHelper.UpdateCacheTimestamp(connection).
        /// </summary>
        public static void UpdateCacheTimestamp(SQLiteConnection connection)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // Takes the shared lock, so the timestamp is never written in this process while
            // GetInstanceProperties or SetInstanceProperties holds it.
            lock (instancePropertiesLock)
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // There is no WHERE clause, so every row in InstanceProperties gets the same
                    // UTC timestamp.
                    command.CommandText = @"UPDATE [InstanceProperties] SET [LastUpdated] = @lastUpdated;";

                    // DateTime.UtcNow is read once for the whole call. An empty table makes the
                    // statement affect zero rows without error, and no row is added.
                    command.Parameters.Add("@lastUpdated", System.Data.DbType.DateTime).Value = DateTime.UtcNow;
                    // As in SetInstanceProperties, the count returned here is ignored.
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Inserters

        /// <summary>
        /// Inserts one Element row per item and returns the total rows affected. It is an extension
        /// method on the connection.
        /// </summary>
        public static async Task<int> InsertElements(this SQLiteConnection connection, IEnumerable<Element> elements)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // A null sequence throws, whereas an empty one returns 0 below; callers with nothing
            // to insert should pass an empty sequence.
            if (elements is null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            // The collection is enumerated twice, once here and once in the loop, so a lazy
            // sequence runs twice.
            if (!elements.Any())
            {
                // Empty input returns before a command is created, so nothing is sent to the
                // database.
                return 0;
            }

            int result = 0;
            // One command is prepared, and its parameters are rebound for each row. There is no
            // transaction, so if a row fails, the rows before it stay inserted and the rest are
            // skipped.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // This is a plain INSERT, so a row that breaks a table constraint throws instead
                // of being skipped.
                command.CommandText = @"INSERT INTO [Element]([Id], [EntityId], [Name], [ShortName], [UniqueName], [Description], [Code], [Type], [ParentId], [IsRestricted], [SortOrder])
                            VALUES(@id, @entityId, @name, @shortName, @uniqueName, @description, @code, @type, @parentId, @isRestricted, @sortOrder);";
                // Each parameter object is added once and kept in a local, so the loop only
                // replaces Value for each row and never looks a parameter up by name.
                var idParameter = command.Parameters.Add("@id", System.Data.DbType.String);
                var entityIdParameter = command.Parameters.Add("@entityId", System.Data.DbType.String);
                var nameParameter = command.Parameters.Add("@name", System.Data.DbType.String);
                var shortNameParameter = command.Parameters.Add("@shortName", System.Data.DbType.String);
                var uniqueNameParameter = command.Parameters.Add("@uniqueName", System.Data.DbType.String);
                var descriptionParameter = command.Parameters.Add("@description", System.Data.DbType.String);
                var codeParameter = command.Parameters.Add("@code", System.Data.DbType.String);
                var typeParameter = command.Parameters.Add("@type", System.Data.DbType.Int32);
                var parentIdParameter = command.Parameters.Add("@parentId", System.Data.DbType.String);
                var isRestrictedParameter = command.Parameters.Add("@isRestricted", System.Data.DbType.Boolean);
                var sortOrderParameter = command.Parameters.Add("@sortOrder", System.Data.DbType.Int32);

                // Items are inserted one at a time in enumeration order. Each insert is awaited
                // before the next values are bound, so the shared command never has two executions
                // in flight.
                foreach (var element in elements)
                {
                    // Every parameter is rebound on every pass, so no value from the previous
                    // element can carry over into this row.
                    idParameter.Value = element.Id;
                    entityIdParameter.Value = element.EntityId;
                    nameParameter.Value = element.Name;
                    shortNameParameter.Value = element.ShortName;
                    uniqueNameParameter.Value = element.UniqueName;
                    descriptionParameter.Value = element.Description;
                    codeParameter.Value = element.Code;
                    typeParameter.Value = element.Type;
                    parentIdParameter.Value = element.ParentId;
                    isRestrictedParameter.Value = element.IsRestricted;
                    sortOrderParameter.Value = element.SortOrder;
                    // ConfigureAwait(false) lets the loop resume on any thread without returning
                    // to the caller's synchronization context.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            // This is the sum of rows affected, one per successful insert; for example, 3 elements
            // give 3.
            return result;
        }

        /// <summary>
        /// Inserts one LevelProperties row per item, in the same way as InsertElements.
        /// </summary>
        public static async Task<int> InsertLevelProperties(SQLiteConnection connection, IEnumerable<LevelProperty> levelProperties)
        {
            // Unlike InsertElements, this is not an extension method, so it is called with the
            // connection as an ordinary argument.
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (levelProperties is null)
            {
                throw new ArgumentNullException(nameof(levelProperties));
            }

            // Empty input returns 0 without touching the database.
            if (!levelProperties.Any())
            {
                return 0;
            }

            // The running total starts at zero and gains the rows affected by each insert.
            int result = 0;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // This is a plain INSERT with no OR IGNORE, so a row that breaks a table
                // constraint throws, and the rows already inserted stay in place.
                command.CommandText = @"INSERT INTO [LevelProperties]([ElementId], [EntityId], [Currency], [WorkflowStatus])
                            VALUES(@elementId, @entityId, @currency, @workflowStatus);";
                var elementIdParameter = command.Parameters.Add("@elementId", System.Data.DbType.String);
                var entityIdParameter = command.Parameters.Add("@entityId", System.Data.DbType.String);
                var currencyParameter = command.Parameters.Add("@currency", System.Data.DbType.String);
                var workflowStatusParameter = command.Parameters.Add("@workflowStatus", System.Data.DbType.Int32);

                // For example, 4 level properties that all insert give 4. If the third throws, the
                // first two remain and no count is returned.
                foreach (var levelProperty in levelProperties)
                {
                    elementIdParameter.Value = levelProperty.ElementId;
                    entityIdParameter.Value = levelProperty.EntityId;
                    currencyParameter.Value = levelProperty.Currency;
                    workflowStatusParameter.Value = levelProperty.WorkflowStatus;
                    // Each awaited execution adds its own rows affected, normally 1 for a
                    // single-row INSERT.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one VersionProperties row per item. The start, scroll, end and plan values are
        /// all stored as strings.
        /// </summary>
        public static async Task<int> InsertVersionProperties(SQLiteConnection connection, IEnumerable<VersionProperty> versionProperties)
        {
            // A null connection throws before the sequence is checked, so both arguments are
            // validated before any database work.
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (versionProperties is null)
            {
                throw new ArgumentNullException(nameof(versionProperties));
            }

            // Empty input returns 0 with no command sent, as in the other inserters.
            if (!versionProperties.Any())
            {
                return 0;
            }

            int result = 0;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Nine columns are written, one parameter per column, and the names in the column
                // list and the VALUES list must stay paired in the same order.
                command.CommandText = @"INSERT INTO [VersionProperties]([ElementId], [EntityId], [StartVersion], [LeftScroll], [StartScroll], [StartPlan], [EndVersion], [EndPlan], [IsActualsVersion])
                            VALUES(@elementId, @entityId, @startVersion, @leftScroll, @startScroll, @startPlan, @endVersion, @endPlan, @isActualsVersion);";
                var elementIdParameter = command.Parameters.Add("@elementId", System.Data.DbType.String);
                var entityIdParameter = command.Parameters.Add("@entityId", System.Data.DbType.String);
                var startVersionParameter = command.Parameters.Add("@startVersion", System.Data.DbType.String);
                var leftScrollParameter = command.Parameters.Add("@leftScroll", System.Data.DbType.String);
                var startScrollParameter = command.Parameters.Add("@startScroll", System.Data.DbType.String);
                var startPlanParameter = command.Parameters.Add("@startPlan", System.Data.DbType.String);
                var endVersionParameter = command.Parameters.Add("@endVersion", System.Data.DbType.String);
                var endPlanParameter = command.Parameters.Add("@endPlan", System.Data.DbType.String);
                // IsActualsVersion is the only parameter here that is not bound as a string.
                var isActualsVersionParameter = command.Parameters.Add("@isActualsVersion", System.Data.DbType.Boolean);

                // As in the other inserters, a failing row stops the loop, and earlier rows are
                // left inserted because no transaction wraps them.
                foreach (var versionProperty in versionProperties)
                {
                    elementIdParameter.Value = versionProperty.ElementId;
                    entityIdParameter.Value = versionProperty.EntityId;
                    startVersionParameter.Value = versionProperty.StartVersion;
                    leftScrollParameter.Value = versionProperty.LeftScroll;
                    startScrollParameter.Value = versionProperty.StartScroll;
                    startPlanParameter.Value = versionProperty.StartPlan;
                    endVersionParameter.Value = versionProperty.EndVersion;
                    endPlanParameter.Value = versionProperty.EndPlan;
                    isActualsVersionParameter.Value = versionProperty.IsActualsVersion;
                    // The total counts only rows that reached the database before the loop ended.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one PeriodProperties row per item. StartDate and EndDate are bound as DateTime
        /// and TimeSlot as Int32.
        /// </summary>
        public static async Task<int> InsertPeriodProperties(this SQLiteConnection connection, IEnumerable<PeriodProperty> periodProperties)
        {
            // This is an extension method, like InsertElements, so the null check guards a call
            // such as connection.InsertPeriodProperties(items).
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (periodProperties is null)
            {
                throw new ArgumentNullException(nameof(periodProperties));
            }

            // Returns 0 for an empty sequence before any command is built.
            if (!periodProperties.Any())
            {
                return 0;
            }

            int result = 0;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Nine columns are inserted. The date values go through DateTime parameters, and
                // the identifiers and encoded values go through string parameters.
                command.CommandText = @"INSERT INTO [PeriodProperties]([ElementId], [EntityId], [StartDate], [EndDate], [TimeSlot], [StratumId], [EncodedTimePeriod], [LegacyTimeId], [LegacySheetTimeId])
                            VALUES(@elementId, @entityId, @startDate, @endDate, @timeSlot, @stratumId, @encodedTimePeriod, @legacyTimeId, @legacySheetTimeId);";
                var elementIdParameter = command.Parameters.Add("@elementId", System.Data.DbType.String);
                var entityIdParameter = command.Parameters.Add("@entityId", System.Data.DbType.String);
                var startDateParameter = command.Parameters.Add("@startDate", System.Data.DbType.DateTime);
                var endDateParameter = command.Parameters.Add("@endDate", System.Data.DbType.DateTime);
                var timeSlotParameter = command.Parameters.Add("@timeSlot", System.Data.DbType.Int32);
                var stratumIdParameter = command.Parameters.Add("@stratumId", System.Data.DbType.String);
                var encodedTimePeriodParameter = command.Parameters.Add("@encodedTimePeriod", System.Data.DbType.String);
                var legacyTimeIdParameter = command.Parameters.Add("@legacyTimeId", System.Data.DbType.String);
                var legacySheetTimeIdParameter = command.Parameters.Add("@legacySheetTimeId", System.Data.DbType.String);

                // Each period is written with all nine values rebound, so a null property becomes
                // that row's parameter value instead of keeping the previous row's.
                foreach (var periodProperty in periodProperties)
                {
                    elementIdParameter.Value = periodProperty.ElementId;
                    entityIdParameter.Value = periodProperty.EntityId;
                    startDateParameter.Value = periodProperty.StartDate;
                    endDateParameter.Value = periodProperty.EndDate;
                    timeSlotParameter.Value = periodProperty.TimeSlot;
                    stratumIdParameter.Value = periodProperty.StratumId;
                    encodedTimePeriodParameter.Value = periodProperty.EncodedTimePeriod;
                    legacyTimeIdParameter.Value = periodProperty.LegacyTimeId;
                    legacySheetTimeIdParameter.Value = periodProperty.LegacySheetTimeId;
                    // For example, 12 periods that all insert give 12.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one Stratum row per item; a duplicate or constraint failure throws part way
        /// through the list.
        /// </summary>
        public static async Task<int> InsertStrata(this SQLiteConnection connection, IEnumerable<Stratum> strata)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (strata is null)
            {
                throw new ArgumentNullException(nameof(strata));
            }

            // An empty strata list returns 0, so callers can pass an empty result through without
            // a special case.
            if (!strata.Any())
            {
                return 0;
            }

            int result = 0;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // A plain INSERT, so inserting a stratum that is already present can throw, unlike
                // InsertEntities.
                command.CommandText = @"INSERT INTO [Stratum]([StratumId], [Code], [Name], [ShortName], [ParentId])
                            VALUES(@stratumId, @code, @name, @shortName, @parentId);";
                var stratumIdParameter = command.Parameters.Add("@stratumId", System.Data.DbType.String);
                var codeParameter = command.Parameters.Add("@code", System.Data.DbType.String);
                var nameParameter = command.Parameters.Add("@name", System.Data.DbType.String);
                var shortNameParameter = command.Parameters.Add("@shortName", System.Data.DbType.String);
                var parentIdParameter = command.Parameters.Add("@parentId", System.Data.DbType.String);

                // Strata go in one at a time in the given order; the statement does not order
                // parents before children.
                foreach (var stratum in strata)
                {
                    stratumIdParameter.Value = stratum.StratumId;
                    codeParameter.Value = stratum.Code;
                    nameParameter.Value = stratum.Name;
                    shortNameParameter.Value = stratum.ShortName;
                    parentIdParameter.Value = stratum.ParentId;
                    // The awaited count for each row is added to the total returned to the caller.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts Entity rows, skipping rows that break a uniqueness constraint, and returns how
        /// many were actually added. It is an extension method.
        /// </summary>
        public static async Task<int> InsertEntities(this SQLiteConnection connection, IEnumerable<Entity> entities)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (entities is null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            // Empty input returns 0 before a command is created.
            if (!entities.Any())
            {
                return 0;
            }

            int result = 0;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // INSERT OR IGNORE skips rows that would break a uniqueness constraint, so
                // re-sending known entities does not throw. Skipped rows add 0 to the returned
                // count; for example, 5 entities with 2 already present return 3.
                command.CommandText = @"INSERT OR IGNORE INTO[Entity]([Id], [Type], [Name], [CustomEntityType], [RelatedEntityId], [SequenceNumber])
                            VALUES(@id, @type, @name, @customEntityType, @relatedEntityId, @sequenceNumber);";
                // Type, CustomEntityType and SequenceNumber are Int32 parameters, and the rest are
                // strings.
                var idParameter = command.Parameters.Add("@id", System.Data.DbType.String);
                var typeParameter = command.Parameters.Add("@type", System.Data.DbType.Int32);
                var nameParameter = command.Parameters.Add("@name", System.Data.DbType.String);
                var customEntityTypeParameter = command.Parameters.Add("@customEntityType", System.Data.DbType.Int32);
                var relatedEntityIdParameter = command.Parameters.Add("@relatedEntityId", System.Data.DbType.String);
                var sequenceNumberParameter = command.Parameters.Add("@sequenceNumber", System.Data.DbType.Int32);

                // The same command is reused for each entity, with its values rebound before every
                // awaited execution.
                foreach (var entity in entities)
                {
                    idParameter.Value = entity.Id;
                    // Type is stored as its integer value, to match the Int32 filter used in
                    // DeleteEntities.
                    typeParameter.Value = (int)entity.Type;
                    nameParameter.Value = entity.Name;
                    relatedEntityIdParameter.Value = entity.RelatedEntityId;
                    sequenceNumberParameter.Value = entity.SequenceNumber;
                    customEntityTypeParameter.Value = entity.CustomEntityType;
                    // An ignored row adds 0 here, so the total can be lower than the number of
                    // entities passed in.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return result;
        }

        #endregion

        #region Delete methods

        /// <summary>
        /// Deletes all entities of each given type. The return value is the total removed across
        /// the types, and an empty list returns 0.
        /// </summary>
        public static async Task<int> DeleteEntities(SQLiteConnection connection, params ModelElementType[] entityTypes)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (entityTypes is null)
            {
                throw new ArgumentNullException(nameof(entityTypes));
            }

            // The check on Length means a call with no types sends no DELETE at all.
            if (entityTypes.Length == 0)
            {
                return 0;
            }

            int result = 0;
            // One command with one parameter serves every type, and only the parameter value
            // changes between runs.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM [Entity] WHERE [Type] = @type;";
                var typeParameter = command.Parameters.Add("@type", System.Data.DbType.Int32);

                // One DELETE runs per type, and the counts are summed. For example, types A (3
                // rows) and B (0 rows) give 3. A type listed twice deletes nothing on its second
                // run, so it adds 0.
                foreach (var entityType in entityTypes)
                {
                    // The enum is bound to an Int32 parameter, so it matches the integer Type
                    // stored by InsertEntities.
                    typeParameter.Value = entityType;
                    // Each run is awaited before the next type is bound, so the deletes happen in
                    // the order given.
                    result += await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes every Stratum row after clearing DefaultStratumId in InstanceProperties. It is
        /// not an extension method and takes no lock.
        /// </summary>
        public static async Task<int> DeleteStrata(SQLiteConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // Also reset current stratum id value in instance properties to prevent foreign key constraint failure on delete.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // The UPDATE must run before the DELETE. Both statements run in one command,
                // clearing every instance's default stratum and then removing all strata.
                command.CommandText = @"UPDATE [InstanceProperties] SET [DefaultStratumId] = NULL;
                                     DELETE FROM [Stratum];";
                // Both statements go to the database in this single ExecuteNonQueryAsync call, and
                // its result is returned unchanged.
                return await command.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
