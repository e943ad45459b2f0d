using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Data.Document;

namespace Briterel.Crossfire.VSTOCommon
{
    /// <summary>
    /// Maps between the ribbon's highlight flags and the predefined review filters; only all links,
    /// Tables and Paragraphs have a counterpart in both directions.
    /// </summary>
    internal static class FilterType
    {
        /// <summary>
        /// None has no filter and yields null, so callers must check before using Value.
        /// </summary>
        internal static PredefinedFilterType? ConvertFilterType(HighlightTypes highlightTypes)
        {
            switch (highlightTypes)
            {
                case HighlightTypes.Paragraph | HighlightTypes.Table: return PredefinedFilterType.LinkedAll;
                case HighlightTypes.Table: return PredefinedFilterType.LinkedTable;
                case HighlightTypes.Paragraph: return PredefinedFilterType.LinkedNarrative;
                default: return null;
            }
        }
        /// <summary>
        /// Null or any unmatched filter maps to None, so the result can always be treated as "no
        /// highlighting".
        /// </summary>
        internal static HighlightTypes ConvertFilterType(PredefinedFilterType? filterType)
        {
            if (filterType != null)
            {
                switch (filterType.Value)
                {
                    case PredefinedFilterType.LinkedAll: return HighlightTypes.Paragraph | HighlightTypes.Table;
                    case PredefinedFilterType.LinkedTable: return HighlightTypes.Table;
                    case PredefinedFilterType.LinkedNarrative: return HighlightTypes.Paragraph;
                }
            }
            return HighlightTypes.None;
        }
    }
}
