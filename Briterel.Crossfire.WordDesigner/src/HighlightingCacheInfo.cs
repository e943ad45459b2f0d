/*
 * One cached highlighting entry, linking a detail block key to a range style and an alternate Word
 * range.
 */
using Jalvono.MAX.Common.Data;

using Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    class HighlightingCacheInfo
    {
        public DetailBlockKey DetailBlockKey { get; set; }
        public RangeStyle RangeStyle { get; set; }
        public Range AlternateRange { get; set; }
    }

}
