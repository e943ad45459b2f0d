using System;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    /// <summary>
    /// A key down or key up seen by the hook, with the modifiers held at that moment.
    /// </summary>
    public class KeyExtensionEventArgs : KeyEventArgs
    {
        public KeyExtensionEventArgs(Keys keyData, int timestamp, bool isKeyDown, bool isKeyUp)
            : base(keyData)
        {
            this.Timestamp = timestamp;
            this.IsKeyDown = isKeyDown;
            this.IsKeyUp = isKeyUp;
        }

        public int Timestamp { get; }

        public bool IsKeyDown { get; }

        public bool IsKeyUp { get; }

        /// <summary>
        /// The hook's wParam is the virtual key; bit 31 of its lParam (the transition state) is
        /// set while the key is released.
        /// </summary>
        internal static KeyExtensionEventArgs FromRawDataApp(CallbackData data)
        {
            var keyCode = (Keys)(int)data.VirtualKeyCode;
            var param = (uint)data.Flags.ToInt64();
            bool isKeyReleased = (param & 0x80000000) != 0;

            var state = KeyboardState.RetrieveCurrentState();
            Keys keyData = keyCode;
            if (state.IsDown(Keys.Control))
            {
                keyData |= Keys.Control;
            }

            if (state.IsDown(Keys.Shift))
            {
                keyData |= Keys.Shift;
            }

            if (state.IsDown(Keys.Alt))
            {
                keyData |= Keys.Alt;
            }

            return new KeyExtensionEventArgs(keyData, Environment.TickCount, !isKeyReleased, isKeyReleased);
        }
    }
}
