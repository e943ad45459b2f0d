using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Raised by a dialog's view model to close its window with the given dialog result.
    /// </summary>
    public class WindowClosingEventArgs : EventArgs
    {
        public static readonly WindowClosingEventArgs True = new WindowClosingEventArgs(true);

        public static readonly WindowClosingEventArgs False = new WindowClosingEventArgs(false);

        public WindowClosingEventArgs(bool? closeResult)
        {
            this.CloseResult = closeResult;
        }

        public bool? CloseResult { get; }
    }
}
