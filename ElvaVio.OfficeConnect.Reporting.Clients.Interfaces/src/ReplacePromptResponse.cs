namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Unknown is the default value, used when no answer was given.
    /// </summary>
    /// <remarks>
    /// An answer can go by several names: the prompts answer with Yes/No, the actions read
    /// Replace*/Append*, so each name of one answer shares its value.
    /// </remarks>
    public enum ReplacePromptResponse
    {
        Unknown = 0,
        Apply,
        Keep,
        Cancel,

        None = Unknown,
        Replace = Apply,
        Append = Keep,

        Yes = Replace,
        ReplaceAll = Replace,
        ReplaceEntities = Replace,
        ReplaceSelection = Replace,
        No = Append,
        AppendAll = Append
    }
}
