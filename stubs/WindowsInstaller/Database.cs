// Stand-in for the Windows Installer DTF Database: the installer package's tables, held in memory. The host fills
// them (AddTable, AddRow) the way an installer package ships them; custom actions read and add rows through views.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;

    public class Database : IDisposable
    {
        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.Ordinal);

        public bool IsClosed { get; private set; }

        /// <summary>
        /// Opens a view on one table from a SELECT query; see Query for the SQL this store reads.
        /// </summary>
        public View OpenView(string sql)
        {
            this.CheckOpen();
            var query = Query.Parse(sql);
            if (!this.tables.TryGetValue(query.TableName, out var table))
            {
                throw new InstallerException("The table '" + query.TableName + "' does not exist.");
            }

            return new View(table, query);
        }

        /// <summary>
        /// Host side: adds a table; its first column is the primary key.
        /// </summary>
        public void AddTable(string name, params string[] columns)
        {
            this.CheckOpen();
            this.tables.Add(name, new Table(name, columns));
        }

        /// <summary>
        /// Host side: adds a row, its values in the table's column order (a byte array is a stream field).
        /// </summary>
        public void AddRow(string tableName, params object[] values)
        {
            this.CheckOpen();
            if (!this.tables.TryGetValue(tableName, out var table))
            {
                throw new InstallerException("The table '" + tableName + "' does not exist.");
            }

            table.Insert(values);
        }

        public void Dispose()
        {
            this.IsClosed = true;
        }

        private void CheckOpen()
        {
            if (this.IsClosed)
            {
                throw new InstallerException("The database is closed.");
            }
        }
    }

    internal class Table
    {
        public Table(string name, string[] columns)
        {
            if (columns == null || columns.Length == 0)
            {
                throw new ArgumentException("A table needs at least one column.", nameof(columns));
            }

            this.Name = name;
            this.Columns = columns;
        }

        public string Name { get; }

        public string[] Columns { get; }

        public List<object[]> Rows { get; } = new List<object[]>();

        public int ColumnIndex(string column)
        {
            var index = Array.IndexOf(this.Columns, column);
            if (index < 0)
            {
                throw new InstallerException("The table '" + this.Name + "' has no column '" + column + "'.");
            }

            return index;
        }

        /// <summary>
        /// Adds a row unless a row with the same primary key (first column) is already there.
        /// </summary>
        public void Insert(object[] values)
        {
            if (values == null || values.Length != this.Columns.Length)
            {
                throw new InstallerException("A row of '" + this.Name + "' needs " + this.Columns.Length + " fields.");
            }

            var key = Query.FieldText(values[0]);
            if (this.Rows.Exists(row => Query.FieldText(row[0]) == key))
            {
                throw new InstallerException("The table '" + this.Name + "' already has a row with the key '" + key + "'.");
            }

            this.Rows.Add((object[])values.Clone());
        }
    }
}
