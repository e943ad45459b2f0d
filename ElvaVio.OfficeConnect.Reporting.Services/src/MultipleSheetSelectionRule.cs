namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.OfficeConnect.Reporting.Common;

    /// <summary>  Defines a unit class used to validate if multiple sheet is selected for apply. </summary>
    internal class MultipleSheetSelectionRule : IBusinessRule
    {
        private readonly int numberOfSheetsSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleSheetSelectionRule"/> class.
        /// </summary>
        /// <param name="numberOfSheetsSelected">The selected number of sheets by the user.</param>
        public MultipleSheetSelectionRule(int numberOfSheetsSelected)
        {
            this.numberOfSheetsSelected = numberOfSheetsSelected;
        }

        /// <summary>
        /// Checks if user selects more than one sheet for apply onto the report groups.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            bool isValid = false;

            // Only exactly one sheet passes; zero sheets fail just like several.
            if (this.numberOfSheetsSelected == 1)
            {
                isValid = true;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorMultipleSheetsValidation
            };
        }
    }
}
