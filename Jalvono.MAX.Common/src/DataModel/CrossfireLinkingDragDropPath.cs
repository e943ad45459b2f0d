/*
 * Routes by which a linking drag-and-drop can start.
 */
namespace Jalvono.MAX.Common.DataModel
{
    public enum CrossfireLinkingDragDropPath
    {
        TaggingParagraph,
        TaggingTable,
        None,
        FromTree
    }
}
