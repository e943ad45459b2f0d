using System;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Control the set of configurable product options.
    /// </summary>
    [Flags]
    public enum ProductFeatures
    {
        /// <summary>
        /// Each feature owns one bit. None has no bits, so HasFlag(None) is always true.
        /// </summary>
        None = 0,
        CellExplorer = 1 << 0,
        ReportGroups = 1 << 1,
        LabelSuppression = 1 << 2,
        ComponentDates = 1 << 3,
        All = ~0 // Bitwise NOT on 0. Should include all bits.
    }
}
