/*
 * Pairs a sheet with the sheet a copy or move produced from it; the constructor accepts null for
 * either.
 */
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CopyMoveSheetResultEntry
    {
        public SheetInfo OriginalSheet { get; }
        public SheetInfo NewSheet { get; }

        public CopyMoveSheetResultEntry(SheetInfo originalSheet, SheetInfo newSheet)
        {
            OriginalSheet = originalSheet;
            NewSheet = newSheet;
        }
    }
}
