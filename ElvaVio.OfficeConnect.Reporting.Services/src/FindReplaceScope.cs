namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>An enumeration of scopes for the Find Replace services.</summary>
    public enum FindReplaceScope
    {
        /// <summary>
        /// Zero, so an unset scope defaults to selected sheets.
        /// </summary>
        SelectedSheets = 0,
        Book = 1
    }
}
