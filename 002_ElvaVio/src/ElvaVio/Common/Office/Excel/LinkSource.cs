using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Type of the object a clipboard link source points to.
    /// </summary>
    public enum LinkSourceType
    {
        Unknown,
        DefinedName,
        Chart
    }

    /// <summary>
    /// Result of looking up a link source.
    /// </summary>
    public enum LinkSourceStatus
    {
        Unknown,
        Found,
        FileNotFound, // Not currently used, but could be in the future
        SheetNotFound,  // Not currently used, but could be in the future
        LinkSourceNotFound,
        FileIsEncrypted,
    }
}
