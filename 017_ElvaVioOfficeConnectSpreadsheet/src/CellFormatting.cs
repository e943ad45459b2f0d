using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// Text marks cells to be formatted as text; None is the default of 0.
    /// </summary>
    public enum CellFormatting
    {
        None = 0,
        Text = 1
    }
}
