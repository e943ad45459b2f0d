namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Asks whether to break a report group.
    /// </summary>
    public interface IReportGroupUserClient : IDialogClient
    {
        /// <summary>
        /// Prompt user with an alert
        /// </summary>
        BreakGroupPromptResponse GetBreakGroupPromptResponse(string userMessage);
    }
}
