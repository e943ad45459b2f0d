// Stand-in for Aspose.Cells.CellsHelper: conversions between A1 cell names and 0-based row and column indexes.
using System;
using System.Text;

namespace Aspose.Cells
{
    public static class CellsHelper
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        public static void CellNameToIndex(string cellName, out int row, out int column)
        {
            var name = cellName.Replace("$", string.Empty).ToUpperInvariant();
            int i = 0;
            while (i < name.Length && char.IsLetter(name[i]))
            {
                i++;
            }
            if (i == 0 || i == name.Length)
            {
                throw new ArgumentException("Invalid cell name: " + cellName, nameof(cellName));
            }
            column = ColumnIndex(name.Substring(0, i));
            row = int.Parse(name.Substring(i)) - 1;
        }

        public static string CellIndexToName(int row, int column)
        {
            return ColumnIndexToName(column) + (row + 1);
        }

        public static string ColumnIndexToName(int column)
        {
            var name = new StringBuilder();
            for (int c = column + 1; c > 0; c = (c - 1) / 26)
            {
                name.Insert(0, (char)('A' + (c - 1) % 26));
            }
            return name.ToString();
        }

        internal static int ColumnIndex(string letters)
        {
            int column = 0;
            foreach (var letter in letters.TrimStart('$').ToUpperInvariant())
            {
                column = column * 26 + (letter - 'A' + 1);
            }
            return column - 1;
        }
    }
}
