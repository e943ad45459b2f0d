/*
 * Paints each node's text and background itself. The selected node gets a filled background, a
 * focus rectangle and highlight text, using the system highlight color while the tree has focus
 * and a fixed HTML color otherwise. Other nodes get the window background, with black text while
 * hot and the node's own color otherwise. OnDrawNode runs only under an owner-draw DrawMode, which
 * ExplorerControl sets.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jalvono.MAX.Crossfire.DesignerControls.ReviewersGuide
{
    /// <summary>
    /// Tree view that draws its own node text and selection highlight.
    /// </summary>
    public class SpecialTreeView : TreeView
    {
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            TreeNodeStates state = e.State;
            // A node without its own font uses the tree's font.
            var font = e.Node.NodeFont ?? e.Node.TreeView.Font;
            // NoPrefix keeps '&' in labels literal instead of turning it into a mnemonic
            // underline.
            TextFormatFlags flags = TextFormatFlags.ExpandTabs | TextFormatFlags.NoClipping |
                TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.TextBoxControl |
                TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;

            // Color.Empty means the node sets no ForeColor, and the tree's color is used below.
            Color color = e.Node.ForeColor;
            Color cBack = SystemColors.Highlight;
            Color cFocus = ColorTranslator.FromHtml("#6B6E77");  
            var myBackBrush = new SolidBrush(cBack);
            var focusBrush = new SolidBrush(cFocus);

            // use node color property
            if (color == Color.Empty)
                color = e.Node.TreeView.ForeColor;

            if (e.Node == e.Node.TreeView.SelectedNode)
            {
                // Focused is this tree's own focus; because ExplorerControl turns HideSelection
                // off, the selected node is still painted, in the fixed color, after focus moves
                // away.
                if (Focused)
                {
                    color = SystemColors.HighlightText;

                    e.Graphics.FillRectangle(myBackBrush, e.Bounds);

                    ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, color, SystemColors.Highlight);
                        

                    TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, color, flags);
                }
                else
                {
                    color = SystemColors.HighlightText;

                    e.Graphics.FillRectangle(focusBrush, e.Bounds);

                    ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, color, SystemColors.Highlight);
                        

                    TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, color, flags);
                }
            }
            else
            {
                // Hot is set while the pointer is over a node and HotTracking is on; a hot node
                // ignores its own color.
                if ((state & TreeNodeStates.Hot) == TreeNodeStates.Hot)
                {
                    e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);

                    TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, Color.Black, flags);
                }
                else
                {
                    e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);
                    TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds,
                        color, flags);
                }
            }
        }
    }
}
