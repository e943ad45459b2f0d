using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides extension methods for <see cref="IEnumerable{IBusinessRule}"/>.
    /// </summary>
    public static class BusinessRuleEnumerableExtensions
    {
        /// <summary>
        /// Executes each rule until the first failure is encountered. If there are no failures, it returns a valid result.
        /// </summary>
        /// <param name="rules">List of rules to execute.</param>
        /// <returns>Returns the first result that failed.</returns>
        public static RuleResult Run(this IEnumerable<IBusinessRule> rules)
        {
            // Throws instead of returning a valid result, so an empty rule set is never silently
            // treated as a pass.
            if (rules.IsNullOrEmpty())
            {
                throw new System.ArgumentException("Value can't be null or empty", "rules");
            }

            // Validate each rule until we find one that fails.
            var result = rules
                .Select(r => r.IsValid())
                .FirstOrDefault(r => !r.IsValid);

            // If there is no rule which fails, then send a valid result.
            if (result == null)
            {
                // Every rule passed; Select is lazy, so each rule ran only until the first failure
                // was found.
                result = new RuleResult { IsValid = true };
            }

            return result;
        }
    }
}
