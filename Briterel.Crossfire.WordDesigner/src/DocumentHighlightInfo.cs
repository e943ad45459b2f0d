/*
 * Highlighting state for a document: a switch that starts enabled, the highlight types currently
 * applied, and three cached-range-style collections that start empty and cannot be replaced, only
 * filled.
 */
using System.Collections.ObjectModel;

using Jalvono.MAX.Crossfire.Data.Document;

namespace Briterel.Crossfire.WordDesigner
{
    class DocumentHighlightInfo
    {
        public bool IsHighlightingEnabled { get; set; } = true;
        public HighlightTypes CurrentHighlightTypes { get; set; }
        public Collection<HighlightingCacheInfo> RangeStyleCacheUnmodifiedOriginal { get; } = new Collection<HighlightingCacheInfo>();
        public Collection<HighlightingCacheInfo> RangeStyleCacheOriginal { get; } = new Collection<HighlightingCacheInfo>();
        public Collection<HighlightingCacheInfo> RangeStyleCacheTemp { get; } = new Collection<HighlightingCacheInfo>();
    }
}
