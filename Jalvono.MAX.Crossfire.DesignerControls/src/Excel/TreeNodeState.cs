/*
 * Holds three flags describing a tree node's expansion: whether it is expanded, whether expansion
 * is suppressed, and whether it starts expanded.
 */
namespace Jalvono.MAX.Crossfire.DesignerControls.Excel
{
    class TreeNodeState
    {
       public  bool IsExpanded { get; set; }
        public bool SuppressExpansion { get; set; }
        public bool IsExpandedByDefault { get; set; }
    }
}
