namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System;

    /// <summary>
    /// Event arguments raised when a log off starts.
    /// </summary>
    public class LogOffStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the log off is cancelled.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
