using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Column names, unique names and row or column ranges of a worksheet.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Gets the letters of a column: 1 is "A", 26 is "Z", 27 is "AA".
        /// </summary>
        public static string GetExcelColumnName(int column)
        {
            if (column < 1) throw new ArgumentOutOfRangeException(nameof(column));

            var name = new StringBuilder();
            while (column > 0)
            {
                var remainder = (column - 1) % 26;
                name.Insert(0, (char)('A' + remainder));
                column = (column - 1) / 26;
            }

            return name.ToString();
        }

        /// <summary>
        /// Returns the proposed name when no existing name equals it (ignoring case, as Excel does
        /// for sheet names); otherwise the name with the first free " (n)" suffix, from 2 on.
        /// </summary>
        public static string GetUniqueString(string proposedName, IEnumerable<string> existingNames)
        {
            if (proposedName == null) throw new ArgumentNullException(nameof(proposedName));

            var names = new HashSet<string>(existingNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            var candidate = proposedName;
            for (var i = 2; names.Contains(candidate); i++)
            {
                candidate = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", proposedName, i);
            }

            return candidate;
        }

        /// <summary>
        /// Gets one range for each run of consecutive rows, such as 3:5 for rows 3, 4 and 5.
        /// </summary>
        public static IEnumerable<Range> GetWorksheetRowRanges(_Worksheet worksheet, IEnumerable<int> rows)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));

            return GetRuns(rows).Select(run => worksheet.GetRange(run.Item1, 0, run.Item2, 0)).ToList();
        }

        /// <summary>
        /// Gets one range for each run of consecutive columns, such as C:E for columns 3, 4 and 5.
        /// </summary>
        public static IEnumerable<Range> GetWorksheetColumnRanges(_Worksheet worksheet, IEnumerable<int> columns)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));

            return GetRuns(columns).Select(run => worksheet.GetRange(0, run.Item1, 0, run.Item2)).ToList();
        }

        private static IEnumerable<Tuple<int, int>> GetRuns(IEnumerable<int> indexes)
        {
            if (indexes == null) throw new ArgumentNullException(nameof(indexes));

            var sorted = indexes.Distinct().OrderBy(i => i).ToList();
            var runs = new List<Tuple<int, int>>();
            for (var i = 0; i < sorted.Count; i++)
            {
                var start = sorted[i];
                while (i + 1 < sorted.Count && sorted[i + 1] == sorted[i] + 1)
                {
                    i++;
                }

                runs.Add(Tuple.Create(start, sorted[i]));
            }

            return runs;
        }
    }
}
