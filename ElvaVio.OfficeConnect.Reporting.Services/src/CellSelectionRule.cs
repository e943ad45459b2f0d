namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Linq;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;

    /// <summary>  Validates if user is selecting apply to cell, where as he had selected more than once element. </summary>
    public class CellSelectionRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        /// <summary>
        /// Initializes a new instance of the <see cref="CellSelectionRule"/> class.
        /// </summary>
        /// <param name="input">The provided ApplyActionInput.</param>
        public CellSelectionRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// Checks if the user is trying to select a cell for more than one element.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            var isValid = true;
            // The check applies only when at least one selected location is a value cell.
            var locationCellType = input.Locations.Any(l => l.GetCellType() == LocationType.Value);

            // This fails when several elements go to several cells whose count differs. For
            // example, 3 elements on 2 cells fail, while 3 on 3 cells, or any number on one cell,
            // pass.
            if (locationCellType && input.TotalCount > 1 && input.TotalLocationCount > 1 && input.TotalLocationCount != input.TotalCount)
            {
                isValid = false;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorCellSelectedDoesNotMatchElementCount
            };
        }
    }
}
