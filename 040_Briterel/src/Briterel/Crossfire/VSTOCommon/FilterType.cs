using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Data.Document;

namespace Briterel.Crossfire.VSTOCommon
{
    /// <summary>
    /// Maps between the ribbon's highlight flags and the predefined review filters; only Costs,
    /// Tables and Paragraphs have a counterpart in both directions.
    /// </summary>
    internal static class FilterType
    {
        /// <summary>
        /// A combined or Clear value has no single filter and yields null, so callers must check
        /// before using Value.
        /// </summary>
        internal static PredefinedFilterType? ConvertFilterType(HighlightTypes highlightTypes)
        {
            switch (highlightTypes)
            {
                case HighlightTypes.Costs: return PredefinedFilterType.Costs;
                case HighlightTypes.Tables: return PredefinedFilterType.Tables;
                case HighlightTypes.Paragraphs: return PredefinedFilterType.Paragraphs;
                default: return null;
            }
        }
        /// <summary>
        /// Null or any unmatched filter maps to Clear, so the result can always be treated as "no
        /// highlighting".
        /// </summary>
        internal static HighlightTypes ConvertFilterType(PredefinedFilterType? filterType)
        {
            if (filterType != null)
            {
                switch (filterType.Value)
                {
                    case PredefinedFilterType.Costs: return HighlightTypes.Costs;
                    case PredefinedFilterType.Tables: return HighlightTypes.Tables;
                    case PredefinedFilterType.Paragraphs: return HighlightTypes.Paragraphs;
                }
            }
            return HighlightTypes.Clear;
        }
    }
}
