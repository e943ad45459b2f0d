namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Linq;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;

    /// <summary>
    /// Provides group element rule.
    /// </summary>
    internal class GroupElementRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupElementRule"/> class.
        /// </summary>
        /// <param name="input">The provided ApplyActionInput.</param>
        public GroupElementRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// Checks if the user account group is valid.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            var isValid = true;

            // Group elements need exactly one location, and it must sit in column 0.
            var isSingleCell = this.input.TotalLocationCount == 1;

            // With no group elements the rule always passes. With one or more, a single location
            // outside column 0 fails, as do two locations in column 0.
            if (this.input.GroupElementCount > 0 && (!isSingleCell || !this.input.Locations.All(x => x.GetCellAddress().Column == 0)))
            {
                isValid = false;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorOneRowMustBeSelectedWhenApplyingGroupElements
            };
        }
    }
}
