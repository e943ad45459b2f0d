namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

    /// <summary>  Verifies MemberAlreadyExist violations while applying to group. </summary>
    internal class GroupApplyMemberExistsRule : IBusinessRule
    {
        private readonly ApplyActionInput input;
        private readonly ReportGroup reportGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupApplyMemberExistsRule"/> class.
        /// </summary>
        /// <param name="input">The provided ApplyActionInput.</param>
        /// <param name="reportGroup"> The provided ReportGroup.</param>
        public GroupApplyMemberExistsRule(ApplyActionInput input, ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        }

        /// <summary>
        /// Checks if the user selection is valid.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            // The loop stops at the first identity already in the group. An empty list is valid.
            foreach (var entityIdentityInfo in this.input.EntityIdentityInfoList)
            {
                if (reportGroup.ContainsElement(entityIdentityInfo.Identity))
                {
                    isValid = false;
                    break;
                }
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorPrimaryMemberAlreadyExist
            };
        }
    }
}
