// Part of the Windows Installer stand-in: the SQL that its views read. It takes the SELECT forms the custom actions
// send: a column list (names in backquotes) or *, one table, and an optional WHERE `Column` = ? whose value comes
// from the Record given to View.Execute.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    internal class Query
    {
        private static readonly Regex SelectPattern = new Regex(
            @"^\s*SELECT\s+(?<columns>\*|`?\w+`?(\s*,\s*`?\w+`?)*)\s+FROM\s+`?(?<table>\w+)`?(\s+WHERE\s+`?(?<where>\w+)`?\s*=\s*\?)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private Query(string tableName, string[] columns, string whereColumn)
        {
            this.TableName = tableName;
            this.Columns = columns;
            this.WhereColumn = whereColumn;
        }

        public string TableName { get; }

        /// <summary>
        /// The selected column names, or null for *.
        /// </summary>
        public string[] Columns { get; }

        /// <summary>
        /// The column compared with the ? parameter, or null without WHERE.
        /// </summary>
        public string WhereColumn { get; }

        public static Query Parse(string sql)
        {
            var match = SelectPattern.Match(sql ?? string.Empty);
            if (!match.Success)
            {
                throw new InstallerException("Bad query syntax: " + sql);
            }

            var columns = match.Groups["columns"].Value.Trim();
            return new Query(
                match.Groups["table"].Value,
                columns == "*" ? null : columns.Split(',').Select(c => c.Trim().Trim('`')).ToArray(),
                match.Groups["where"].Success ? match.Groups["where"].Value : null);
        }

        /// <summary>
        /// The text a field compares by: numbers and strings alike, null as empty.
        /// </summary>
        public static string FieldText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
