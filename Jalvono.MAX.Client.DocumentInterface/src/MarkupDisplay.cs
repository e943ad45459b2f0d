/*
 * Converts one-based row and column numbers into Excel A1-style text and names default Excel color
 * index values for metadata and label markup. Column zero, or row zero or below, marks a whole row
 * or column, which GetExcelAddress returns as a bare number or letters and
 * GetExcelSingleCellAddress as a range such as 5:5 or B:B.
 */
using System;

namespace Jalvono.MAX.Client.DocumentInterface
{
    public abstract class MarkupDisplay
    {
        private const int excelLightBlueInt = 37;
        private const int excelBrightGreenInt = 4;
        public const int excelMetaDataDefaultColorInt = excelLightBlueInt;
        public const int excelLabelDefaultColorInt = excelBrightGreenInt;
        private const string colAddressInfo = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Gets address in excel format.
        /// </summary>
        /// <param name="row">The Row index.</param>
        /// <param name="col">The Column index.</param>
        public static string GetExcelAddress(int row, int col)
        {
            // Negative columns are rejected; rows are not checked, and a row of zero or below is
            // treated as absent when a column is given.
            if (col < 0)
                throw new ArgumentOutOfRangeException("col", "Value can't be less than zero.");

            if (col == 0)
                return row.ToString();

            string prevColumnLetter = string.Empty;
            //Get the column alphabet
            int remainder;
            // Bijective base 26: subtracting one before each division makes 1 map to A and 26 to Z
            // with no zero digit. E.g. column 28: DivRem(27,26) gives quotient 1, remainder 1, so
            // B; then DivRem(0,26) gives remainder 0, so A is prefixed, giving AB.
            var quotient = Math.DivRem(col - 1, 26, out remainder);
            prevColumnLetter = colAddressInfo[remainder].ToString();
            while (quotient > 0)
            {
                quotient = Math.DivRem(quotient - 1, 26, out remainder);
                prevColumnLetter = colAddressInfo[remainder].ToString() + prevColumnLetter;
            }
            if (row <= 0)
                return prevColumnLetter;
            return prevColumnLetter + row.ToString();
        }

        /// <summary>
        /// Gets address in excel format.
        /// </summary>
        /// <param name="row">The Row index.</param>
        /// <param name="col">The Column index.</param>
        /// <returns>Excel Cell Format. Example "A1", or "1:1" for a whole row</returns>
        public static string GetExcelSingleCellAddress(int row, int col)
        {
            if (col < 0)
                throw new ArgumentOutOfRangeException("col", "Value can't be less than zero.");

            // Whole row: column zero gives the row twice, e.g. 5:5.
            if (col == 0)
                return string.Format("{0}:{0}", row.ToString());

            string prevColumnLetter = string.Empty;
            //Get the column alphabet
            int remainder;
            var quotient = Math.DivRem(col - 1, 26, out remainder);
            prevColumnLetter = colAddressInfo[remainder].ToString();
            while (quotient > 0)
            {
                quotient = Math.DivRem(quotient - 1, 26, out remainder);
                prevColumnLetter = colAddressInfo[remainder].ToString() + prevColumnLetter;
            }
            if (row <= 0)
                return string.Format("{0}:{0}", prevColumnLetter);

            return prevColumnLetter + row.ToString();
        }
    }
}
