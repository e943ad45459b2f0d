/*
 * Whether a link is placed in a table or a paragraph.
 */
namespace Jalvono.MAX.Common.DataModel
{
    public enum CrossfireLinkingLocation
    {
        Table,
        Paragraph
    }
}
