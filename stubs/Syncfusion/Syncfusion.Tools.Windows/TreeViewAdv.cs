// Stand-in for Syncfusion.Tools.Windows' TreeViewAdv and TreeNodeAdv (a paid library): a thin layer over the
// WinForms TreeView and TreeNode. Nodes are TreeNodeAdv, ItemDrag hands the dragged nodes as a TreeNodeAdv[],
// and hovering a node raises the help-text or tooltip popup's BeforePopup before the text is shown.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public enum TreeSelectionMode
    {
        Single,
        MultiSelectSameLevel,
        MultiSelectAll,
    }

    /// <summary>Style options of a node style; the stand-in keeps them without drawing them.</summary>
    public class TreeNodeAdvStyleInfo
    {
        public bool EnsureDefaultOptionedChild { get; set; }
    }

    public class StyleNamePair
    {
        public StyleNamePair(string name, TreeNodeAdvStyleInfo style)
        {
            Name = name;
            Style = style;
        }

        public string Name { get; }

        public TreeNodeAdvStyleInfo Style { get; }
    }

    public class StyleNamePairCollection : List<StyleNamePair>
    {
    }

    /// <summary>A popup (help text or tooltip) shown for the node under the mouse; BeforePopup may cancel it.</summary>
    public class PopupControl : Label
    {
        public event CancelEventHandler BeforePopup;

        /// <summary>The control the popup is shown over; the tree when not set.</summary>
        public Control ParentControl { get; set; }

        internal bool RaiseBeforePopup()
        {
            var args = new CancelEventArgs();
            BeforePopup?.Invoke(this, args);
            return !args.Cancel;
        }
    }

    /// <summary>The horizontal scroll position of the tree.</summary>
    public class ScrollBarAdv
    {
        public int Value { get; set; }
    }

    public class TreeNodeAdv : TreeNode
    {
        public TreeNodeAdv()
        {
        }

        public TreeNodeAdv(string text) : base(text)
        {
        }

        /// <summary>The text of the help popup shown when the mouse rests on the node.</summary>
        public string HelpText { get; set; }

        public new TreeNodeAdv Parent => base.Parent as TreeNodeAdv;

        /// <summary>The bounds of the node's text.</summary>
        public Rectangle TextBounds => Bounds;

        /// <summary>Scrolls and expands the tree so that the node is visible.</summary>
        public void BringIntoView()
        {
            EnsureVisible();
        }
    }

    public class TreeViewAdv : TreeView
    {
        private readonly ToolTip popup = new ToolTip();

        public TreeViewAdv()
        {
            HelpTextControl = new PopupControl();
            ToolTipControl = new PopupControl();
            HScrollBar = new ScrollBarAdv();
            BaseStylePairs = new StyleNamePairCollection();
            SelectedNodes = new List<TreeNodeAdv>();
        }

        public PopupControl HelpTextControl { get; }

        public PopupControl ToolTipControl { get; }

        public ScrollBarAdv HScrollBar { get; }

        public StyleNamePairCollection BaseStylePairs { get; }

        public AccelerateScrollingBehavior AccelerateScrolling { get; set; }

        public BrushInfo BackgroundColor
        {
            get { return new BrushInfo(BackColor); }
            set { BackColor = value.BackColor; }
        }

        public Size BeforeTouchSize { get; set; }

        /// <summary>Whether a drag starts only on a node's text; the WinForms tree starts it anywhere on the row.</summary>
        public bool DragOnText { get; set; }

        public Color InactiveSelectedNodeForeColor { get; set; }

        public Color MetroColor { get; set; }

        public Color SelectedNodeForeColor { get; set; }

        /// <summary>The WinForms tree selects one node; SelectedNodes holds it.</summary>
        public TreeSelectionMode SelectionMode { get; set; }

        public List<TreeNodeAdv> SelectedNodes { get; }

        public new TreeNodeAdv SelectedNode
        {
            get { return base.SelectedNode as TreeNodeAdv; }
            set { base.SelectedNode = value; }
        }

        public TreeNodeAdv GetNodeAtPoint(int x, int y)
        {
            return GetNodeAt(x, y) as TreeNodeAdv;
        }

        public TreeNodeAdv GetNodeAtPoint(Point point)
        {
            return GetNodeAt(point) as TreeNodeAdv;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            SelectedNodes.Clear();
            if (SelectedNode != null)
            {
                SelectedNodes.Add(SelectedNode);
            }
            base.OnAfterSelect(e);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            var node = e.Item as TreeNodeAdv;
            base.OnItemDrag(new ItemDragEventArgs(e.Button, node != null ? new[] { node } : e.Item));
        }

        protected override void OnNodeMouseHover(TreeNodeMouseHoverEventArgs e)
        {
            base.OnNodeMouseHover(e);
            var node = e.Node as TreeNodeAdv;
            if (node == null)
            {
                return;
            }
            var location = PointToClient(Cursor.Position);
            if (!string.IsNullOrEmpty(node.HelpText))
            {
                if (HelpTextControl.RaiseBeforePopup())
                {
                    popup.Show(node.HelpText, this, location.X, location.Y + ItemHeight);
                }
            }
            else if (ToolTipControl.RaiseBeforePopup())
            {
                popup.Show(node.Text, this, location.X, location.Y + ItemHeight);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            popup.Hide(this);
            base.OnMouseLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                popup.Dispose();
                HelpTextControl.Dispose();
                ToolTipControl.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
