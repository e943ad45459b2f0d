namespace ElvaVio.Planning.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;

    /// <summary>
    /// In debug mode for the EntityFramework provider for SQLite, the dispose of SQLiteCommands generates a break in the main thread, which launch a problem because the provider is very confused.
    /// This helper is an ugly hack around that. static methods access methods like Aggregate run in a differente thread, so the 'break' always end up in the main thread.
    /// We keep to track of the open commands, through the events on SQLite Connection, when the 
    /// dispose of the LINQ expression is launched we manually close the commands of the UNTERMINATED transactions.
    /// </summary>
    internal class SQLiteCommandDisposeHelper
    {
        /// <summary>
        /// Static and shared by every connection; this list is not locked, so the events are
        /// expected to come in one at a time.
        /// </summary>
        private static readonly List<SQLiteCommand> openCommands = new List<SQLiteCommand>();
        private static readonly Lazy<SQLiteCommandDisposeHelper> instance = new Lazy<SQLiteCommandDisposeHelper>(() => { return new SQLiteCommandDisposeHelper(); });

        private SQLiteCommandDisposeHelper()
        {
            // Subscribes to the static Changed event of all SQLite connections; the singleton is
            // never unsubscribed, so it lives for the whole process.
            SQLiteConnection.Changed += this.SqLiteConnectionOnChanged;
        }

        /// <summary>
        /// Singleton instance of <see cref="SQLiteCommandDisposeHelper"/> class.
        /// </summary>
        public static SQLiteCommandDisposeHelper Instance => instance.Value;

        private void SqLiteConnectionOnChanged(object sender, ConnectionEventArgs connectionEventArgs)
        {
            switch (connectionEventArgs.EventType)
            {
                case SQLiteConnectionEventType.NewCommand:
                    if (!(connectionEventArgs.Command is SQLiteCommand command))
                    {
                        return;
                    }

                    openCommands.Add(command);
                    break;
                case SQLiteConnectionEventType.DisposingCommand:
                    if (!(connectionEventArgs.Command is SQLiteCommand disposeCommand))
                    {
                        return;
                    }

                    openCommands.Remove(disposeCommand);
                    break;
                case SQLiteConnectionEventType.Closed:
                    // Walks backwards so that RemoveAt does not shift the items still to be
                    // checked.
                    for (int i = openCommands.Count - 1; i >= 0; i--)
                    {
                        var commandToCheck = openCommands[i];
                        // Commands already detached are only dropped from the list.
                        if (commandToCheck.Connection == null)
                        {
                            openCommands.RemoveAt(i);
                            continue;
                        }

                        // Commands of other connections that are still open are kept.
                        if (commandToCheck.Connection.State != System.Data.ConnectionState.Closed)
                        {
                            continue;
                        }

                        // Detaching the connection before dropping the command means its later
                        // dispose no longer refers to the closed connection.
                        commandToCheck.Connection = null;
                        openCommands.RemoveAt(i);
                    }

                    break;
            }
        }
    }
}
