namespace ElvaVio.Reporting.Common
{
    /// <summary>
    /// Element labels are tied to a data element; System labels are system-provided.
    /// </summary>
    public enum LabelType
    {
        Element = 0,
        System = 1,
    }
}
