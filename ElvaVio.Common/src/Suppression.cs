using System.Threading;

namespace ElvaVio.Common
{
    /// <summary>
    /// A nestable flag: each Suppress is matched by one Resume, and IsSuppressed holds until the
    /// last Resume.
    /// </summary>
    public sealed class Suppression
    {
        private int count;

        public bool IsSuppressed
        {
            get { return Volatile.Read(ref this.count) > 0; }
        }

        public void Suppress()
        {
            Interlocked.Increment(ref this.count);
        }

        public void Resume()
        {
            int current;
            do
            {
                current = Volatile.Read(ref this.count);
                if (current == 0)
                {
                    return;
                }
            }
            while (Interlocked.CompareExchange(ref this.count, current - 1, current) != current);
        }
    }
}
