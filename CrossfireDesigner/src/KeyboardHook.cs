/*
 * Public entry point that builds a new listener, and so installs a new keyboard hook on the
 * calling thread, on every call.
 */
namespace CrossfireDesigner
{
    public static class KeyboardHook
    {
        public static IKeyboardEvents KeyboardEvents()
        {
            return new KeyboardListener();
        }
    }
}
