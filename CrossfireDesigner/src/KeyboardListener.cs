/*
 * Keyboard listener bound to the thread-local keyboard hook: it hands the hook install function to
 * its base and builds key and key-press arguments from raw hook data.
 */
using System.Collections.Generic;

namespace CrossfireDesigner
{
    internal class KeyboardListener : KeyListener
    {
        public KeyboardListener()
            : base(KeyboardHookHelper.HookKeyboardApi)
        {
        }

        protected override IEnumerable<KeyPressExtensionEventArgs> GetPressEventArgs(CallbackData data)
        {
            return KeyPressExtensionEventArgs.FromRawDataApp(data);
        }

        protected override KeyExtensionEventArgs GetKeyEventArgs(CallbackData data)
        {
            return KeyExtensionEventArgs.FromRawDataApp(data);
        }
    }
}
