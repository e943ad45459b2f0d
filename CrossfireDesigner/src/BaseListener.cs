/*
 * Base for listeners that pass their own Callback to the given subscribe delegate while being
 * constructed, keep the returned hook result, and dispose that result on Dispose.
 */
using System;

namespace CrossfireDesigner
{
    internal abstract class BaseListener : IDisposable
    {
        protected BaseListener(Subscribe subscribe)
        {
            this.Handle = subscribe(this.Callback);
        }

        protected KeyboardHookResult Handle { get; set; }

        public void Dispose()
        {
            this.Handle.Dispose();
        }

        protected abstract bool Callback(CallbackData data);
    }
}
