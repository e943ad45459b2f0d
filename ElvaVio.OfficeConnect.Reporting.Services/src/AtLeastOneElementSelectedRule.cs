namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Linq;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

    /// <summary>  Defines a unit class used to validate if atleast one element is Selected while applying to group. </summary>
    internal class AtLeastOneElementSelectedRule : IBusinessRule
    {
        private readonly ReportGroupApplyInput input;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtLeastOneElementSelectedRule"/> class.
        /// </summary>
        /// <param name="input">The provided ReportGroupApplyInput.</param>
        internal AtLeastOneElementSelectedRule(ReportGroupApplyInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// Checks if the At least one element is selected. </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            // SelectedElements must not be null, or Any throws.
            var anyElementSelected = input.SelectedElements.Any();
            return new RuleResult
            { 
                IsValid = anyElementSelected,
                ErrorMessage = anyElementSelected ? string.Empty : Strings.ApplyErrorAtLeastOneElementMustBeSelected
            };
        }
    }
}
