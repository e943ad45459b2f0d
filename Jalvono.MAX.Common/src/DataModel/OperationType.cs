/*
 * Names the kinds of operation performed on comments, content, tags, locks, status and items, plus
 * Excel linking and paste, each paired with readable label text.
 */
namespace Jalvono.MAX.Common.DataModel
{
    /// <summary>
    /// None is the first member, so it has the value zero and is what an unset field of this type
    /// holds.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// The Description attribute holds each member's display text. The member order sets the
        /// numeric values, so new members must go at the end.
        /// </summary>
        [System.ComponentModel.Description("None")]
        None,

        /// <summary>
        /// Comment, content and tag operations each use the same Add, Approve, Delete, Edit order,
        /// so AddComment is 1, AddContent is 5 and AddTag is 9.
        /// </summary>
        [System.ComponentModel.Description("Add Comment")]
        AddComment,

        [System.ComponentModel.Description("Approve Comment")]
        ApproveComment,

        [System.ComponentModel.Description("Delete Comment")]
        DeleteComment,

        [System.ComponentModel.Description("Edit Comment")]
        EditComment,

        [System.ComponentModel.Description("Add Content")]
        AddContent,

        [System.ComponentModel.Description("Approve Content")]
        ApproveContent,

        [System.ComponentModel.Description("Delete Content")]
        DeleteContent,

        [System.ComponentModel.Description("Edit Content")]
        EditContent,

        [System.ComponentModel.Description("Add Tag")]
        AddTag,

        [System.ComponentModel.Description("Approve Tag")]
        ApproveTag,

        [System.ComponentModel.Description("Delete Tag")]
        DeleteTag,

        [System.ComponentModel.Description("Edit Tag")]
        EditTag,

        /// <summary>
        /// AcquireLock (13) and ReleaseLock (14) are separate members for the two halves of a lock.
        /// </summary>
        [System.ComponentModel.Description("Acquire Lock")]
        AcquireLock,

        [System.ComponentModel.Description("Release Lock")]
        ReleaseLock,

        [System.ComponentModel.Description("Update Status")]
        UpdateStatus,

        [System.ComponentModel.Description("Item Created")]
        ItemCreated,

        [System.ComponentModel.Description("Item Removed")]
        ItemRemoved,
        [System.ComponentModel.Description("Excel Linking")]
        ExcelLinking,
        /// <summary>
        /// Paste is the last member, with the value 19.
        /// </summary>
        [System.ComponentModel.Description("Paste")]
        Paste,
    }
}
