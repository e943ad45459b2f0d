// Stand-in for the Windows Installer DTF View: a query on one table of the in-memory Database, executed, then
// fetched row by row, or used to add temporary rows.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class View : IDisposable
    {
        private readonly Table table;
        private readonly Query query;
        private readonly int[] columnIndexes;
        private readonly int whereIndex;
        private Queue<object[]> results;

        internal View(Table table, Query query)
        {
            this.table = table;
            this.query = query;
            this.columnIndexes = query.Columns == null
                ? Enumerable.Range(0, table.Columns.Length).ToArray()
                : query.Columns.Select(table.ColumnIndex).ToArray();
            this.whereIndex = query.WhereColumn == null ? -1 : table.ColumnIndex(query.WhereColumn);
        }

        public void Execute()
        {
            this.Execute(null);
        }

        /// <summary>
        /// Runs the query; field 1 of the record fills the ? of a WHERE clause.
        /// </summary>
        public void Execute(Record executeParams)
        {
            IEnumerable<object[]> rows = this.table.Rows;
            if (this.whereIndex >= 0)
            {
                if (executeParams == null || executeParams.FieldCount < 1)
                {
                    throw new InstallerException("The query needs a parameter: " + this.query.WhereColumn);
                }

                var value = Query.FieldText(executeParams[1]);
                rows = rows.Where(row => Query.FieldText(row[this.whereIndex]) == value);
            }

            this.results = new Queue<object[]>(rows.ToList());
        }

        /// <summary>
        /// The next result row, or null after the last.
        /// </summary>
        public Record Fetch()
        {
            if (this.results == null)
            {
                throw new InstallerException("The view has not been executed.");
            }

            if (this.results.Count == 0)
            {
                return null;
            }

            var row = this.results.Dequeue();
            return new Record(this.columnIndexes.Select(i => row[i]).ToArray());
        }

        /// <summary>
        /// Adds the record as a row: its fields fill the view's columns, the table's other columns stay null.
        /// </summary>
        public void Modify(ViewModifyMode mode, Record record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (record.FieldCount != this.columnIndexes.Length)
            {
                throw new InstallerException("The record has " + record.FieldCount + " fields, the view " + this.columnIndexes.Length + " columns.");
            }

            var row = new object[this.table.Columns.Length];
            for (int i = 0; i < this.columnIndexes.Length; i++)
            {
                row[this.columnIndexes[i]] = record[i + 1];
            }

            this.table.Insert(row);
        }

        public void Dispose()
        {
        }
    }
}
