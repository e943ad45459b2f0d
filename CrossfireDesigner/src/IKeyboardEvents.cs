using System.Windows.Forms;

namespace CrossfireDesigner
{
    /// <summary>
    /// The key events of a keyboard hook.
    /// </summary>
    public interface IKeyboardEvents
    {
        event KeyEventHandler KeyDown;

        event KeyPressEventHandler KeyPress;

        event KeyEventHandler KeyUp;
    }
}
