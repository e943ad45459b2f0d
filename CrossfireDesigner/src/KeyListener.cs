using System.Collections.Generic;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    /// <summary>
    /// Raises KeyDown, KeyPress and KeyUp for each raw hook call; a handler that marks the key
    /// handled swallows it.
    /// </summary>
    internal abstract class KeyListener : BaseListener, IKeyboardEvents
    {
        protected KeyListener(Subscribe subscribe)
            : base(subscribe)
        {
        }

        public event KeyEventHandler KeyDown;

        public event KeyPressEventHandler KeyPress;

        public event KeyEventHandler KeyUp;

        /// <summary>
        /// Returns false to swallow the key and true to pass it on. The events are raised in order:
        /// KeyDown, then one KeyPress per char, then KeyUp.
        /// </summary>
        protected override bool Callback(CallbackData data)
        {
            var keyEventArgs = this.GetKeyEventArgs(data);
            if (keyEventArgs.IsKeyDown)
            {
                this.KeyDown?.Invoke(this, keyEventArgs);
            }

            foreach (var pressEventArgs in this.GetPressEventArgs(data))
            {
                this.KeyPress?.Invoke(this, pressEventArgs);
                // One handled KeyPress marks the whole key as handled, so KeyUp already sees
                // Handled and the key is swallowed.
                keyEventArgs.Handled |= pressEventArgs.Handled;
            }

            if (keyEventArgs.IsKeyUp)
            {
                this.KeyUp?.Invoke(this, keyEventArgs);
            }

            return !keyEventArgs.Handled;
        }

        protected abstract IEnumerable<KeyPressExtensionEventArgs> GetPressEventArgs(CallbackData data);

        protected abstract KeyExtensionEventArgs GetKeyEventArgs(CallbackData data);
    }
}
