using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Tells of a change from one instance to another; a handler may cancel the change.
    /// </summary>
    public class InstanceChangedEventArgs<T> : EventArgs
    {
        public InstanceChangedEventArgs(T oldInstance, T newInstance)
        {
            this.OldInstance = oldInstance;
            this.NewInstance = newInstance;
        }

        public T OldInstance { get; }

        public T NewInstance { get; }

        public bool IsCanceled { get; set; }
    }
}
