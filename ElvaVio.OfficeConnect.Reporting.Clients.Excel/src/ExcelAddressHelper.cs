using System;
using System.Globalization;
using Utility = ElvaVio.Common.Office.Excel.Utility;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Absolute A1 addresses of cell addresses, as Excel writes them in formulas: "$B$3" for a cell,
    /// "$3:$3" for a whole row (column 0) and "$B:$B" for a whole column (row 0).
    /// </summary>
    internal static class ExcelAddressHelper
    {
        private const string WildCard = "*";

        public static string GetAddress(this CellAddress cellAddress)
        {
            if (cellAddress.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(cellAddress));
            }

            if (cellAddress.Column == 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "${0}:${0}", cellAddress.Row);
            }

            if (cellAddress.Row == 0)
            {
                string column = Utility.GetExcelColumnName(cellAddress.Column);
                return string.Format(CultureInfo.InvariantCulture, "${0}:${0}", column);
            }

            return string.Format(CultureInfo.InvariantCulture, "${0}${1}", Utility.GetExcelColumnName(cellAddress.Column), cellAddress.Row);
        }

        /// <summary>
        /// The address of the block from the first cell to the last, such as "$B$3:$C$10".
        /// </summary>
        public static string GetAddress(CellAddress first, CellAddress last)
        {
            return GetAddress(first) + ":" + GetAddress(last);
        }

        /// <summary>
        /// The pattern of every single cell on the row or column of a row or column address, such
        /// as "$*$3" for row 3 and "$B$*" for column B; a cell address gives its own address.
        /// </summary>
        public static string GetWildcardCellAddress(CellAddress cellAddress)
        {
            if (cellAddress.Column == 0 && cellAddress.Row > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "${0}${1}", WildCard, cellAddress.Row);
            }

            if (cellAddress.Row == 0 && cellAddress.Column > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "${0}${1}", Utility.GetExcelColumnName(cellAddress.Column), WildCard);
            }

            return GetAddress(cellAddress);
        }
    }
}
