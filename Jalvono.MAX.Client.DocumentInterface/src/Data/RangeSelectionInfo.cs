/*
 * Describes a rectangular Excel selection by its first and last cell and a name, and classifies it
 * as whole rows, whole columns or cells, using zero for an absent row or column. GetSelectionInfo
 * expands the rectangle into one SelectionInfo per cell, which GetExcelSelectionDescription hands
 * to TemplateRegion for its text; GetExcelAddress builds an A1-style address through
 * MarkupDisplay.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Selection information for a range in Excel.
    /// </summary>
    [Serializable]
    public class RangeSelectionInfo
    {
        /// <summary>
        /// Backing field for the rangeName property.
        /// </summary>
        private string RangeName = string.Empty;
        public bool? Group;
        private CellAddress fromAddress = CellAddress.Empty;
        private CellAddress toAddress = CellAddress.Empty;

        public RangeSelectionInfo()
        {
        }

        public RangeSelectionInfo(int srow, int scol, int erow, int ecol, string rangeName)
        {
            this.fromAddress = new CellAddress(srow, scol);
            this.toAddress = new CellAddress(erow, ecol);
            this.rangeName = rangeName;
        }

        public RangeSelectionInfo(CellAddress fromCa, CellAddress toCa, string rangeName)
        {
            this.fromAddress = fromCa;
            this.toAddress = toCa;
            this.rangeName = rangeName;
        }
        public string rangeName { get { return RangeName; } set { RangeName = value; } }
        public CellAddress FromAddress { get { return fromAddress; } set { fromAddress = value; } }
        public CellAddress ToAddress { get { return toAddress; } set { toAddress = value; } }

        public int StartRow { get { return fromAddress.Row; } }

        public int StartColumn { get { return fromAddress.Column; } }

        public int EndRow { get { return toAddress.Row; } }

        public int EndColumn { get { return toAddress.Column; } }

        /// <summary>
        /// Whole rows have a start row but column zero at both ends, e.g. rows 3 to 5 as
        /// (3,0)-(5,0); whole columns are the mirror case, and cells need a start row and start
        /// column above zero.
        /// </summary>
        public bool IsRows
        {
            get { return (StartRow > 0 && StartColumn == 0 && EndColumn == 0); }
        }

        public bool IsColumns
        {
            get { return (StartRow == 0 && StartColumn > 0 && EndRow == 0); }
        }

        public bool IsCells
        {
            get { return (StartRow > 0 && StartColumn > 0); }

        }

        /// <summary>
        /// Matches on name, start and end address; a non-RangeSelectionInfo argument makes the cast
        /// throw and null throws on the field access.
        /// </summary>
        public override bool Equals(object obj)
        {
            var casted = (RangeSelectionInfo) obj;

            if (!string.Equals(rangeName, casted.rangeName))
                return false;

            if (!fromAddress.Equals(casted.fromAddress))
                return false;

            if (!toAddress.Equals(casted.toAddress))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Walks rows, then columns, from start to end inclusive, so (1,1)-(2,2) yields (1,1),
        /// (1,2), (2,1), (2,2); an end before the start gives an empty list, and a whole-row range
        /// with columns 0 to 0 gives one entry per row at column zero.
        /// </summary>
        public List<SelectionInfo> GetSelectionInfo()
        {
            var selctionInfo = new List<SelectionInfo>();

            for (int row = StartRow; row <= EndRow; row++)
            {
                for (int col = StartColumn; col <= EndColumn; col++)
                {
                    selctionInfo.Add(new SelectionInfo(row, col));
                }
            }

            return selctionInfo;
        }

        /// <summary>
        /// Returns a friendly description for the Excel selection (row, column, cell) being made...
        /// </summary>
        /// <returns></returns>
        public string GetExcelSelectionDescription()
        {
            var range = new TemplateRegion(string.Empty, GetSelectionInfo());
            return range.GetExcelSelectionDescription();
        }

        public string GetExcelAddress()
        {
            // A single cell gives just its address; otherwise start and end are joined with a
            // colon, e.g. (1,1)-(3,2) gives A1:B3.
            if (fromAddress.Equals(toAddress))
            {
                return MarkupDisplay.GetExcelAddress(fromAddress.Row, fromAddress.Column);
            }

            return String.Format("{0}:{1}",
                                 MarkupDisplay.GetExcelAddress(fromAddress.Row, fromAddress.Column),
                                 MarkupDisplay.GetExcelAddress(toAddress.Row, toAddress.Column));
        }
    }
}
