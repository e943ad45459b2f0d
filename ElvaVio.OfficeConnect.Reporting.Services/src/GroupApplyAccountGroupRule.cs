namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

    /// <summary>  Defines a unit class used to validate if users selects an account group to apply onto report group. </summary>
    internal class GroupApplyAccountGroupRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupApplyAccountGroupRule"/> class.
        /// </summary>
        /// <param name="input">The provided ApplyActionInput.</param>
        public GroupApplyAccountGroupRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// Checks if the user account group is valid.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            // Any group element at all makes the selection invalid here.
            if (input.GroupElementCount > 0)
            {
                isValid = false;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorAccountGroupAppliedOnReportGroup
            };
        }
    }
}
