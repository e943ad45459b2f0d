/*
 * Describes a worksheet location: its SheetInfo and, when built with a workbook name, a
 * BookLocationInfo for that workbook.
 */
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public class SheetLocationInfo : LocationInfo
    {
        public override LocationInfoIdentity Identity
        {
            get { return SheetLocationInfoIdentity; }
        }

        public BookLocationInfo BookLocationInfo { get; }

        public SheetInfo SheetInfo { get; }

        /// <summary>
        /// Leaves BookLocationInfo null, because only the public constructor fills it.
        /// </summary>
        internal SheetLocationInfo(SheetInfo sheetInfo)
        {
            SheetInfo = sheetInfo;
        }

        public SheetLocationInfo(SheetInfo sheetInfo, string bookName)
            : this(sheetInfo)
        {
            BookLocationInfo = new BookLocationInfo(bookName);
        }
    }
}
