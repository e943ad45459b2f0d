using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Puts the rows (or columns) of each range into the order of the range's locations: the
    /// content of the first location moves to the range's first row, the second to the next, and so
    /// on. Formulas and values of the used part of the sheet are moved. The returned ranges list the
    /// locations in that order.
    /// </summary>
    internal class SortHelper<T> where T : IEquatable<T>
    {
        private readonly Worksheet worksheet;

        public SortHelper(Worksheet worksheet)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        public RowColumnRangeCollection<T> SortRanges(RowColumnRangeCollection<T> ranges)
        {
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            Range usedRange = this.worksheet.UsedRange;
            int lastRow = usedRange.Row + usedRange.Rows.Count - 1;
            int lastColumn = usedRange.Column + usedRange.Columns.Count - 1;

            var result = new RowColumnRangeCollection<T>();
            foreach (RowColumnRange<T> range in ranges)
            {
                List<CellAddress> addresses = range.Locations.Select(l => LocationHelper.GetCellAddress(l)).ToList();
                List<CellAddress> slots = addresses.OrderBy(a => a).ToList();

                // All lines are read before any is written, as a line may move onto another.
                List<object> contents = addresses.Select(a => (object)this.GetLine(a, lastRow, lastColumn).Formula).ToList();
                for (int i = 0; i < slots.Count; i++)
                {
                    if (!addresses[i].Equals(slots[i]))
                    {
                        this.GetLine(slots[i], lastRow, lastColumn).Formula = contents[i];
                    }
                }

                result.Add(new RowColumnRange<T>(range.Id, range.Locations));
            }

            return result;
        }

        private Range GetLine(CellAddress address, int lastRow, int lastColumn)
        {
            return address.IsRow
                ? this.worksheet.GetRange(address.Row, 1, address.Row, Math.Max(lastColumn, 1))
                : this.worksheet.GetRange(1, address.Column, Math.Max(lastRow, 1), address.Column);
        }
    }
}
