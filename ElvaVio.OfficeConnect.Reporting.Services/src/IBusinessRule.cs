namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents an interface for business rules.
    /// </summary>
    public interface IBusinessRule
    {
        /// <summary>
        /// Runs the business rule.
        /// </summary>
        /// <returns>The business rule result</returns>
        RuleResult IsValid();
    }
}
