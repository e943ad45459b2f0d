namespace ElvaVio.Reporting.Common
{
    /// <summary>
    /// Element labels are tied to a data element; System labels are system-provided.
    /// </summary>
    public enum LabelType
    {
        Element = 0,
        System = 1,

        // The names the label XML reader and the label text builder use for the same two kinds.
        ReportElement = Element,
        SystemVariable = System,
    }
}
