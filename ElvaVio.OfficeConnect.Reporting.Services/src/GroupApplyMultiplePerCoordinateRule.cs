namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

    /// <summary>  Verifies MultiplePerCoordinateCount violations while applying to group. </summary>
    internal class GroupApplyMultiplePerCoordinateRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupApplyMultiplePerCoordinateRule"/> class.
        /// </summary>
        /// <param name="input">The provided ApplyActionInput.</param>
        public GroupApplyMultiplePerCoordinateRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// Checks if the user selection is valid.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            // A count of 0 or 1 is allowed; only more than one breaks the rule.
            if (input.PreventMultiplePerCoordinateCount > 1)
            {
                isValid = false;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyToGroupErrorMultiplePerCoordinate
            };
        }
    }
}
