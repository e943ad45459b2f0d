/*
 * Classifies a tree item; None, value zero, is the default.
 */
namespace ElvaVio.OfficeConnect.Common
{
    public enum ItemType
    {
        None,
        Folder,
        GroupMember,
        HierarchyMember
    }
}
