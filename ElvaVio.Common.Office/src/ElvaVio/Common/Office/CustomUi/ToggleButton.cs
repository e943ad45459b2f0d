/*
 * Toggle button written as a toggleButton element. It gets getPressed and onAction callbacks from
 * PressableControl and a size attribute from its constructor.
 */
using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    public class ToggleButton : PressableControl
    {
        public override string ControlTypeName => "toggleButton";

        public ToggleButton(string id, string label, string screenTip, string superTip, Bitmap image, string size) : base(
            id, label, screenTip, superTip, image)
        {
            Size = size;
        }
    }
}
