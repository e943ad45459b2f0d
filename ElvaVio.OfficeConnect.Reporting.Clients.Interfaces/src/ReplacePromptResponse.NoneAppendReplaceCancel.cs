/*
 * Lists the answers to a replace prompt, with None as the default value.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public enum ReplacePromptResponse
    {
        None,
        Append,
        Replace,
        Cancel
    }
}
