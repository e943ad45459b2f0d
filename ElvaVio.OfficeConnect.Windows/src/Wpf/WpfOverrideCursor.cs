namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Overrides the WPF mouse cursor of a dispatcher's thread until disposed, then restores the
    /// cursor that was overriding before. The one-argument form shows the wait cursor; a null
    /// cursor clears the override.
    /// </summary>
    public sealed class WpfOverrideCursor : IDisposable
    {
        private readonly Dispatcher dispatcher;
        private readonly Cursor previousCursor;
        private bool isDisposed;

        public WpfOverrideCursor(Dispatcher dispatcher)
            : this(dispatcher, Cursors.Wait)
        {
        }

        public WpfOverrideCursor(Dispatcher dispatcher, Cursor cursor)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.previousCursor = dispatcher.Invoke(() =>
            {
                var previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = cursor;
                return previous;
            });
        }

        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }

            this.isDisposed = true;
            this.dispatcher.Invoke(() => Mouse.OverrideCursor = this.previousCursor);
        }
    }
}
