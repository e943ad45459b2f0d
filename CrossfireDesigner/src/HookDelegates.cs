using System;

namespace CrossfireDesigner
{
    /// <summary>
    /// The hook procedure handed to SetWindowsHookEx.
    /// </summary>
    internal delegate IntPtr HookProcedure(int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Receives each raw hook call; returning false swallows the key.
    /// </summary>
    internal delegate bool Callback(CallbackData data);

    /// <summary>
    /// Installs a hook that calls the callback, and returns the handle that removes it.
    /// </summary>
    internal delegate KeyboardHookResult Subscribe(Callback callback);
}
