using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// Values are persisted as integers in identity XML, so existing numbers must not change.
    /// </summary>
    public enum LocationType
    {
        Unknown = 0,
        Book = 1,
        Sheet = 2,
        Column = 3,
        Row = 4,
        Cell = 5,
        CellReference = 6,
        /// <summary>
        /// A cell that holds a value; the same kind as <see cref="Cell"/>.
        /// </summary>
        Value = Cell
    }
}
