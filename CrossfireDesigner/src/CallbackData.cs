/*
 * Immutable pair of the raw values a keyboard hook passes on: the wParam, held as the virtual-key
 * code, and the lParam, held as the flags.
 */
using System;

namespace CrossfireDesigner
{
    internal struct CallbackData
    {
        public CallbackData(IntPtr virtualKeyCode, IntPtr flags)
        {
            this.VirtualKeyCode = virtualKeyCode;
            this.Flags = flags;
        }

        public IntPtr VirtualKeyCode { get; }

        public IntPtr Flags { get; }
    }
}
