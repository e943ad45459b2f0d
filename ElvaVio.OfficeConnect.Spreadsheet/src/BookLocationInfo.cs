/*
 * Location info for a whole workbook, holding the name given to the constructor and reporting the
 * shared book identity.
 */
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// Identifies a workbook by its (full) name.
    /// </summary>
    public class BookLocationInfo : LocationInfo
    {
        public override LocationInfoIdentity Identity
        {
            get { return BookLocationInfoIdentity; }
        }

        public string BookName { get; }

        public BookLocationInfo(string bookName)
        {
            BookName = bookName;
        }
    }
}
