/*
 * Provides WPF override cursors bound to one dispatcher. Both public getters go through GetCursor,
 * which builds a new WpfOverrideCursor each call: the wait variant passes the WPF Wait cursor and
 * the default variant passes null.
 */
using System;
using System.Windows.Threading;

using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class CursorProvider : ICursorProvider
    {
        private readonly Dispatcher dispatcher;

        public CursorProvider(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public WpfOverrideCursor GetWaitCursor()
        {
            return GetCursor(System.Windows.Input.Cursors.Wait);
        }

        public WpfOverrideCursor GetDefaultCursor()
        {
            return GetCursor(null);
        }

        private WpfOverrideCursor GetCursor(System.Windows.Input.Cursor cursor)
        {
            return new WpfOverrideCursor(this.dispatcher, cursor);
        }
    }
}
