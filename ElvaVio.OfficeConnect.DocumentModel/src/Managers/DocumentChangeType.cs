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
        SheetDefinitionChanged,
        /// <summary>
        /// The parts of a report changed (such as its hierarchies).
        /// </summary>
        ReportChanged,
        ReportGroupChanged,
        SuppressionChanged,
        /// <summary>
        /// A part was switched on or off.
        /// </summary>
        PartToggled,
        ParameterChanged,
        /// <summary>
        /// A definition no longer matches the document and has to be read again.
        /// </summary>
        DefinitionInvalidated,
        /// <summary>
        /// Copying or moving sheets into the document has finished.
        /// </summary>
        SheetGenerationCompleted
    }
}
