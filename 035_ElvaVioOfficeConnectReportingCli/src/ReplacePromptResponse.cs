namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Unknown is the default value, used when no answer was given.
    /// </summary>
    public enum ReplacePromptResponse
    {
        Unknown = 0,
        Apply,
        Keep,
        Cancel
    }
}
