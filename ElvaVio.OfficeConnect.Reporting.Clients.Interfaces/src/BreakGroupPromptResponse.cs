namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Unknown is the default value, used when no answer was given.
    /// </summary>
    /// <remarks>
    /// The prompt answers BreakGroup (Yes) or NoBreakGroup (No); Continue keeps the group.
    /// </remarks>
    public enum BreakGroupPromptResponse
    {
        Unknown = 0,
        Break,
        Keep,
        Cancel,

        None = Unknown,
        BreakGroup = Break,
        Yes = Break,
        NoBreakGroup = Keep,
        No = Keep,
        Continue = Keep
    }
}
