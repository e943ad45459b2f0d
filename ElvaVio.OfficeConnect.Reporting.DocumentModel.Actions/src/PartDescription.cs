using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Where the description of a report part is shown: a row's in its first cell (column 1), a
    /// column's in its first cell (row 1); a cell's in the cell itself.
    /// </summary>
    public static class PartDescription
    {
        public static CellAddress GetCellAddress(CellAddress partAddress)
        {
            if (partAddress.Column == 0 && partAddress.Row != 0)
            {
                return new CellAddress(partAddress.Row, 1);
            }

            if (partAddress.Row == 0 && partAddress.Column != 0)
            {
                return new CellAddress(1, partAddress.Column);
            }

            return partAddress;
        }
    }
}
