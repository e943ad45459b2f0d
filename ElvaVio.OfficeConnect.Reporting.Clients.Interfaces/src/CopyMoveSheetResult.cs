/*
 * Pairs a target book name with a read-only view of the per-sheet copy or move results; both
 * constructor arguments must be non-null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CopyMoveSheetResult
    {
        public IReadOnlyCollection<CopyMoveSheetResultEntry> SheetResults { get; }
        public string TargetBookName { get; }

        public CopyMoveSheetResult(string targetBookName, IList<CopyMoveSheetResultEntry> sheetResults)
        {
            TargetBookName = targetBookName ?? throw new System.ArgumentNullException(nameof(targetBookName));
            if (sheetResults == null) throw new System.ArgumentNullException(nameof(sheetResults));
            // ReadOnlyCollection wraps the list without copying it, so later changes to that list
            // show through SheetResults.
            SheetResults = new ReadOnlyCollection<CopyMoveSheetResultEntry>(sheetResults);
        }
    }
}
