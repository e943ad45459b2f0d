/*
 * Two settable flags answering a clear-data prompt; both default to false.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ClearDataPromptResponse
    {
        public bool ClearData { get; set; }

        public bool ContinueToPrompt { get; set; }
    }
}
