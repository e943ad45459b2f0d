using System.Windows.Forms;

namespace CrossfireDesigner
{
    /// <summary>
    /// A snapshot of which keys are down, taken from the thread's keyboard state.
    /// </summary>
    public class KeyboardState
    {
        private readonly byte[] keyboardStateNative;

        private KeyboardState(byte[] keyboardStateNative)
        {
            this.keyboardStateNative = keyboardStateNative;
        }

        public static KeyboardState RetrieveCurrentState()
        {
            return new KeyboardState(GetKeyboardStateBuffer());
        }

        /// <summary>
        /// Control, Shift and Alt count as down when either their left or right key is down.
        /// </summary>
        public bool IsDown(Keys key)
        {
            switch (key)
            {
                case Keys.Control:
                    return this.IsDownRaw(Keys.LControlKey) || this.IsDownRaw(Keys.RControlKey) || this.IsDownRaw(Keys.ControlKey);
                case Keys.Shift:
                    return this.IsDownRaw(Keys.LShiftKey) || this.IsDownRaw(Keys.RShiftKey) || this.IsDownRaw(Keys.ShiftKey);
                case Keys.Alt:
                    return this.IsDownRaw(Keys.LMenu) || this.IsDownRaw(Keys.RMenu) || this.IsDownRaw(Keys.Menu);
                default:
                    return (int)key < 256 && this.IsDownRaw(key);
            }
        }

        internal static byte[] GetKeyboardStateBuffer()
        {
            var keyboardState = new byte[256];
            KeyboardNativeMethods.GetKeyboardState(keyboardState);
            return keyboardState;
        }

        /// <summary>
        /// The high bit of a key's state byte is set while the key is down.
        /// </summary>
        private bool IsDownRaw(Keys key)
        {
            return (this.keyboardStateNative[(int)key & 0xFF] & 0x80) != 0;
        }
    }
}
