/*
 * Collapses left and right Control, Shift and Alt key codes into their modifier flags, so either
 * side of a modifier compares equal.
 */
using System.Windows.Forms;

namespace CrossfireDesigner
{
    internal static class KeysExtensions
    {
        public static Keys Normalize(this Keys key)
        {
            
            // Only the key-code bits are tested, and the result drops every other bit: LShiftKey |
            // Control returns Shift.
            if ((key & Keys.KeyCode) == Keys.LControlKey || (key & Keys.KeyCode) == Keys.RControlKey)
            {
                return Keys.Control;
            }

            if ((key & Keys.KeyCode) == Keys.LShiftKey || (key & Keys.KeyCode) == Keys.RShiftKey)
            {
                return Keys.Shift;
            }

            if ((key & Keys.KeyCode) == Keys.LMenu || (key & Keys.KeyCode) == Keys.RMenu)
            {
                return Keys.Alt;
            }

            return key;
        }
    }
}
