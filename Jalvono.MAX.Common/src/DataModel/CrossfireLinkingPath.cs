/*
 * Whether linking was invoked from a right-click or from the menu.
 */
namespace Jalvono.MAX.Common.DataModel
{
    public enum CrossfireLinkingPath
    {
        RightMouseClick,
        Menu
    }
}
