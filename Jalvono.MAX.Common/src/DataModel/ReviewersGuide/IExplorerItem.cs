/*
 * Declares an explorer item: a Guid key, a nullable parent key linking it to another item, labels,
 * a region key, an explorer type and a nullable sort index.
 */
using System;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using System.Diagnostics.CodeAnalysis;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    public interface IExplorerItem
    {
        Guid Key { get; set; }
        IRegionKey RegionKey { get; set; }
        string Label { get; set; }
        Guid? ParentKey { get; set; }
        ExplorerType ExplorerType { get; set; }
        string LeafLabel { get; set; }
        int? SortIndex { get; set; }
    }
}
