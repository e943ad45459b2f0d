namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The outcome of a business rule: whether the selection passes, and the message to show when it does not.
    /// </summary>
    public class RuleResult
    {
        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }
    }
}
