using System;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide
{
    /// <summary>
    /// One node of the review explorer tree: a header (ParentKey null) or a tagged region under it.
    /// </summary>
    public class ExplorerItem : IExplorerItem
    {
        public Guid Key { get; set; }

        public IRegionKey RegionKey { get; set; }

        public string Label { get; set; }

        public Guid? ParentKey { get; set; }

        public ExplorerType ExplorerType { get; set; }

        public string LeafLabel { get; set; }

        public int? SortIndex { get; set; }
    }
}
