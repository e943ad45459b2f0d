using System.Windows.Forms;

namespace CrossfireDesigner
{
    internal static class KeysExtensions
    {
        public static Keys Normalize(this Keys key)
        {
            
            // Left and right Control, Shift and Alt collapse into the generic modifier values,
            // checked in that order; a key matching none is returned unchanged.
            if ((key & Keys.LControlKey) == Keys.LControlKey || (key & Keys.RControlKey) == Keys.RControlKey)
            {
                return Keys.Control;
            }

            if ((key & Keys.LShiftKey) == Keys.LShiftKey || (key & Keys.RShiftKey) == Keys.RShiftKey)
            {
                return Keys.Shift;
            }

            if ((key & Keys.LMenu) == Keys.LMenu || (key & Keys.RMenu) == Keys.RMenu)
            {
                return Keys.Alt;
            }

            return key;
        }
    }
}
