using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// Text marks cells to be formatted as text; None is the default of 0. Label marks a report
    /// label and Formatted a value written with its formatting (such as a description).
    /// </summary>
    public enum CellFormatting
    {
        None = 0,
        Text = 1,
        Label = 2,
        Formatted = 3
    }
}
