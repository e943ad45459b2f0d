/*
 * Key-press arguments that add a timestamp and a flag for the null character, with a factory that
 * turns raw keyboard hook data into one argument for each character the key produces.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    public class KeyPressExtensionEventArgs : KeyPressEventArgs
    {
        internal KeyPressExtensionEventArgs(char value, int timestamp)
            : base(value)
        {
            this.IsNonChar = value == '\0';
            this.Timestamp = timestamp;
        }

        /// <summary>
        /// Environment.TickCount counts milliseconds since system start and wraps around, so
        /// timestamps compare reliably only over short spans.
        /// </summary>
        public KeyPressExtensionEventArgs(char value) : this(value, Environment.TickCount)
        {
        }

        public bool IsNonChar { get; }

        public int Timestamp { get; }

        internal static IEnumerable<KeyPressExtensionEventArgs> FromRawDataApp(CallbackData data)
        {
            var virtualKeyCode = data.VirtualKeyCode;
            var flags = data.Flags;

            // In keyboard hook lParam, bit 30 is the previous key state and bit 31 the transition
            // state; the cast to uint keeps bit 31 a plain unsigned mask test.
            var param = (uint)flags.ToInt64();
            var wasDown = (param & 0x40000000) != 0;
            var isReleasing = (param & 0x80000000) != 0;

            // A key that was up before and is not being released produces no characters.
            if ((!wasDown && !isReleasing))
                yield break;

            var virtualKey = (int)virtualKeyCode;
            var scanCode = (int)(param & 0xff0000);
            var chars = KeyboardNativeMethods.TryGetCharFromKeyboardState(virtualKey, scanCode, 0);
            // A null result from the character conversion ends the sequence empty rather than
            // returning null.
            if (chars == null)
                yield break;

            foreach (var ch in chars)
            {
                yield return new KeyPressExtensionEventArgs(ch);
            }
        }
    }
}
