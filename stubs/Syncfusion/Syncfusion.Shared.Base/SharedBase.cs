// Stand-in for Syncfusion.Shared.Base (a paid library): BrushInfo, a solid fill colour, and the
// AccelerateScrollingBehavior flags. Only the members the Crossfire designer controls call.
using System;
using System.Drawing;

namespace Syncfusion.Drawing
{
    /// <summary>A fill; the stand-in knows solid colours only.</summary>
    public class BrushInfo
    {
        public BrushInfo(Color color)
        {
            BackColor = color;
        }

        public Color BackColor { get; }
    }
}

namespace Syncfusion.Windows.Forms
{
    /// <summary>Which scroll directions speed up while the mouse is held at a control's edge.</summary>
    [Flags]
    public enum AccelerateScrollingBehavior
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
    }
}
