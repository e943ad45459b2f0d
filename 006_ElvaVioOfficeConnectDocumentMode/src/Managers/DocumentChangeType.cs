namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public enum DocumentChangeType
    {
        /// <summary>
        /// Only DefinitionAdded, DefinitionChanged and SheetDefinitionChanged fill Sheets from the
        /// document by default.
        /// </summary>
        Unknown,
        DefinitionAdded,
        DefinitionChanged,
        SheetsAdded,
        SheetsRemoved,
        SheetsReordered,
        SheetDefinitionChanged
    }
}
