/*
 * Describes a whole worksheet row as a cell location whose address always has column 0, so only
 * the row number tells two rows apart. Each constructor passes that address, plus whatever sheet,
 * workbook name and category it was given, to the matching CellLocationInfo constructor. Identity
 * is overridden to return the row identity.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    [DebuggerDisplay("RowInfo:{CellAddress.Row}")]
    public class RowLocationInfo : CellLocationInfo
    {
        public override LocationInfoIdentity Identity
        {
            get { return RowLocationInfoIdentity; }
        }

        public RowLocationInfo(int row)
            : base(new CellAddress(row, 0))
        {
        }

        /// <summary>
        /// Internal overload that takes a sheet but no workbook name, so it can only be called
        /// inside this assembly.
        /// </summary>
        internal RowLocationInfo(int row, SheetInfo sheetInfo)
            : base(new CellAddress(row, 0), sheetInfo)
        {
        }

        public RowLocationInfo(int row, SheetInfo sheetInfo, string bookName)
            : base(new CellAddress(row, 0), sheetInfo, bookName)
        {
        }

        public RowLocationInfo(int row, LocationCategory category)
            : base(new CellAddress(row, 0), category)
        {
        }

        internal RowLocationInfo(int row, SheetInfo sheetInfo, LocationCategory category)
            : base(new CellAddress(row, 0), sheetInfo, category)
        {
        }

        public RowLocationInfo(int row, SheetInfo sheetInfo, string bookName, LocationCategory category)
            : base(new CellAddress(row, 0), sheetInfo, bookName, category)
        {
        }
    }
}
