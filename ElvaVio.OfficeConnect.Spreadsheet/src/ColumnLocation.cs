using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    [DebuggerDisplay("Column:{CellAddress.Column}")]
    internal class ColumnLocation: CellLocation
    {
        public ColumnLocation(ColumnLocationInfo columnLocationInfo) : base(columnLocationInfo)
        {
        }

        public ColumnLocation()
        {
        }

        public override Location DeepClone()
        {
            // The clone keeps the column, the sheet information, the book name and the category. It is built
            // from the current values rather than sharing the original location info.
            var info = CellLocationInfo;
            return new ColumnLocation(new ColumnLocationInfo(CellAddress.Column, SheetLocation.SheetInfo, info?.BookLocationInfo?.BookName, info?.Category ?? Spreadsheet.LocationInfo.DefaultLocationCategory));
        }
    }
}
