namespace ElvaVio.OfficeConnect.Common
{
    using System.Windows.Input;

    /// <summary>
    /// Inteface extends the standsrd command with the ability to cancel.
    /// </summary>
    public interface IDragDropCommand : ICommand
    {
        /// <summary>
        /// Cancels the command.
        /// </summary>
        void Cancel();
    }
}
