namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Unknown is the default value, used when no answer was given.
    /// </summary>
    public enum BreakGroupPromptResponse
    {
        Unknown = 0,
        Break,
        Keep,
        Cancel
    }
}
