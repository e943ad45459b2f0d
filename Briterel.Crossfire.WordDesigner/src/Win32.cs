using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Keyboard helpers for the keys the tagged-content edit checks look at.
    /// </summary>
    internal static class Win32
    {
        /// <summary>MapVirtualKey translation: virtual key to its unshifted character.</summary>
        public const uint MAPVK_VK_TO_CHAR = 2;

        public enum VirtualKey
        {
            VK_BACK = 0x08,
            VK_DELETE = 0x2E,
        }

        public static uint MapVirtualKey(Keys key, uint mapType)
        {
            return MapVirtualKey((uint)(key & Keys.KeyCode), mapType);
        }

        /// <summary>
        /// The character a number or punctuation key gives with Shift held (US keyboard layout);
        /// without Shift, or for other keys, the character itself.
        /// </summary>
        public static char GetKeyPressedChar(uint ch, bool shift)
        {
            const string plain = "1234567890-=[]\\;',./`";
            const string shifted = "!@#$%^&*()_+{}|:\"<>?~";
            char c = (char)ch;
            int index = plain.IndexOf(c);
            return shift && index >= 0 ? shifted[index] : c;
        }

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);
    }
}
