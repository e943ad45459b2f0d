// Stand-in for Telerik.WinControls (a paid library): RadControl, a WinForms control with a root element whose
// element tree finds the element at a point; RadElement, a visual part with enabled state, font and colour;
// and the ToolTipTextNeeded event. Only the members the Crossfire designer controls call.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public class RadElement
    {
        public RadElement()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        /// <summary>The element's font, or null for the control's font.</summary>
        public Font Font { get; set; }

        /// <summary>The element's text colour, or Color.Empty for the control's colour.</summary>
        public Color ForeColor { get; set; }

        /// <summary>Clicks the element; the control calls it when the element is clicked.</summary>
        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected virtual void OnClick(EventArgs e)
        {
        }
    }

    /// <summary>The control's elements: a control finds the element at a point of its client area.</summary>
    public class ComponentThemableElementTree
    {
        private readonly Func<Point, RadElement> hitTest;

        public ComponentThemableElementTree(Func<Point, RadElement> hitTest)
        {
            this.hitTest = hitTest;
        }

        public RadElement GetElementAtPoint(Point point)
        {
            return hitTest(point);
        }
    }

    public class RootRadElement : RadElement
    {
        public RootRadElement(ComponentThemableElementTree elementTree)
        {
            ElementTree = elementTree;
        }

        public ComponentThemableElementTree ElementTree { get; }

        public Rectangle ControlBounds { get; set; }
    }

    public abstract class RadControl : UserControl
    {
        protected RadControl()
        {
            RootElement = new RootRadElement(new ComponentThemableElementTree(GetElementAtPoint));
        }

        public RootRadElement RootElement { get; }

        /// <summary>The element shown at a point of the client area, or null.</summary>
        protected abstract RadElement GetElementAtPoint(Point point);
    }

    public class ToolTipTextNeededEventArgs : EventArgs
    {
        public ToolTipTextNeededEventArgs(string toolTipText)
        {
            ToolTipText = toolTipText;
        }

        public string ToolTipText { get; set; }
    }

    /// <summary>The sender is the element under the mouse.</summary>
    public delegate void ToolTipTextNeededEventHandler(object sender, ToolTipTextNeededEventArgs e);
}
