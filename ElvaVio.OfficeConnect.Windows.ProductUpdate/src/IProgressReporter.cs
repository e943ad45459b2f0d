namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    using System;
    using ElvaVio.Common;

    /// <summary>
    /// Defines a contract for reporting update manager progress to external observers.
    /// </summary>
    public interface IProgressReporter : IProgress<ProgressStatus>
    {
        /// <summary>
        /// Gets or sets a user-friendly name for the application instance hosting the update.
        /// </summary>
        /// <value>A string representing the user-friendly name of the application being updated.</value>
        string ApplicationName { get; set; }

        /// <summary>
        /// Closes the progress reporter.
        /// </summary>
        void Close();

        /// <summary>
        /// Displays a message to the progress reporter host.
        /// </summary>
        /// <param name="text">The text of the message to display.</param>
        void DisplayMessage(string text);

        /// <summary>
        /// Displays a yes/no message dialog with the specified text.
        /// </summary>
        /// <param name="text">The text of the message to display.</param>
        /// <returns><c>true</c> if the user chose the "yes" answer, <c>false</c> if the user chose the "no" answer.</returns>
        bool DisplayYesNoMessage(string text);

        /// <summary>
        /// Gets a value indicating whether this progress reporter supports asynchronous display of the progress reporting interface.
        /// </summary>
        /// <value><c>true</c> if this instance of the progress reporter supports asynchronous display of the progress reporting interface; otherwise, <c>false</c>.</value>
        bool IsAsyncSupported { get; }

        /// <summary>
        /// Called when the update processes has completed, until a call to close the reporting mechanism.
        /// </summary>
        void OnUpdateCompleted();

        /// <summary>
        /// Shows the update manager UI.
        /// </summary>
        /// <param name="startUpdate">An action used to initiate the update process.</param>
        void Show(Action startUpdate);
    }
}
