using System;
using System.Windows.Forms;

namespace Jalvono.MAX.Common.Utilities
{
    /// <summary>
    /// Shows a cursor (the wait cursor by default) until disposed, then puts the previous one back.
    /// </summary>
    public sealed class CursorHelper : IDisposable
    {
        private readonly Cursor previousCursor;
        private bool disposed;

        public CursorHelper()
            : this(Cursors.WaitCursor)
        {
        }

        public CursorHelper(Cursor cursor)
        {
            this.previousCursor = Cursor.Current;
            Cursor.Current = cursor;
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                Cursor.Current = this.previousCursor;
                this.disposed = true;
            }
        }
    }
}
