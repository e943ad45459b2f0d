namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    /// <summary>
    /// Fill colours offered for highlighted cells, by their index in the spreadsheet's colour
    /// palette (the value kept in the fill colour settings). DarkYellow is the palette's yellow
    /// (index 6), which the pickers show as Yellow.
    /// </summary>
    public enum ExcelColor
    {
        NoFill = -4142,
        Black = 1,
        White = 2,
        Red = 3,
        BrightGreen = 4,
        DarkYellow = 6,
        Pink = 7,
        Turquoise = 8,
        DarkRed = 9,
        DarkBlue = 11,
        Violet = 13,
        Teal = 14,
        Gray25 = 15,
        Gray50 = 16,
        LightYellow = 36,
        VeryLightBlue = 37,
        LightBlue = 41,
        DarkGreen = 51,
        OliveGreen = 52,
    }
}
