namespace Jalvono.MAX.Common.Data.Interfaces
{
    /// <summary>
    /// An interface used to handle common status bar display mechanisms across Shell 
    /// and Menu.
    /// </summary>
    public interface IDisplayStatus
    {
        /// <summary>
        /// Sets the status bar display.
        /// </summary>
        /// <param name="message">The status message to display in the status bar.</param>
        void SetStatus(string message);
    }
}
