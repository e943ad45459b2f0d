/*
 * Kinds of explorer node, numbered explicitly from 0 to 14. NotSet is 0, so it is the default
 * value.
 */
namespace Jalvono.MAX.Common.DataModel
{
    public enum ExplorerType
    {
        NotSet = 0,
        Worksheet = 1,
        Abstract = 2,
        Element = 3,
        ElementDimension = 4,
        Extended = 5,
        Flowthrough = 6,
        DimensionMember = 7,
        DimensionAxis = 8,
        Comment = 9,
        Noteblock = 10,
        Region = 11,
        ElementDimensionBranch = 12,
        CommentBranch = 13,
        NoteBlockBranch = 14
    }
}
