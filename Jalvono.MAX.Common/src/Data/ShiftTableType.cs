namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Explicit values from 0 to 9. None is 8, not the default.
    /// </summary>
    public enum ShiftTableType
    {
        TableRowsInsertAboveWord = 0,
        TableRowsInsertBelowWord = 1,
        TableColumnsInsertLeft = 2,
        TableColumnsInsertRight = 3,
        TableRowsDelete = 4,
        TableColumnsDelete = 5,
        TableRowsOrColumnsOrCellsDelete = 6,
        TableDelete = 7,
        None = 8,
        CursorCell = 9
    }
}
