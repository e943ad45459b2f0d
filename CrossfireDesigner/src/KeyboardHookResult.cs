/*
 * Disposable wrapper around a hook handle; disposing it releases the handle, which unhooks unless
 * the application is exiting.
 */
using System;

namespace CrossfireDesigner
{
    internal class KeyboardHookResult : IDisposable
    {
        public KeyboardHookResult(HookProcedureHandle handle)
        {
            this.Handle = handle;
        }

        public HookProcedureHandle Handle { get; }

        public void Dispose()
        {
            this.Handle.Dispose();
        }
    }
}
