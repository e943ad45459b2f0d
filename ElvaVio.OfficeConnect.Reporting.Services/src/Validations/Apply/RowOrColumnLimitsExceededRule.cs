/*
 * Implements a business rule that rejects an apply on whole rows or columns when the result would
 * run past the sheet's row or column limit. It reads the addresses of the selected locations, and
 * an empty selection, or one whose first address is neither a row nor a column, passes at once.
 * Otherwise it counts the selection and finds its largest address. It then checks that the
 * entities not covered by the selection still fit after that address. A group action must
 * additionally fit after the last used row or column.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using Strings = ElvaVio.OfficeConnect.Reporting.Common.Strings;

namespace ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply
{
    public class RowOrColumnLimitsExceededRule : IBusinessRule
    {
        private readonly bool isGroupAction;
        private readonly int entityCount;
        private readonly int maxRows;
        private readonly int maxColumns;
        private readonly int lastUsedRow;
        private readonly int lastUsedColumn;
        private IEnumerable<ILocationInfo> selectedLocations;

        public RowOrColumnLimitsExceededRule(IEnumerable<ILocationInfo> selectedLocations,
            bool isGroupAction, int entityCount,
            int lastUsedRow, int lastUsedColumn,
            int maxRows, int maxColumns)
        {
            this.selectedLocations = selectedLocations;
            this.isGroupAction = isGroupAction;
            this.entityCount = entityCount;
            this.maxRows = maxRows;
            this.maxColumns = maxColumns;
            this.lastUsedRow = lastUsedRow;
            this.lastUsedColumn = lastUsedColumn;
        }

        public RuleResult IsValid()
        {
            var result = new RuleResult
            {
                IsValid = true,
                ErrorMessage = null
            };

            if (selectedLocations.IsNullOrEmpty())
            {
                return result;
            }

            var cellAddresses = selectedLocations.Select(x => LocationHelper.GetCellAddress(x));
            var cellAddress = cellAddresses.First();

            // Only the first address decides whether this is treated as a row or column selection.
            if (!(cellAddress.IsColumn || cellAddress.IsRow))
            {
                return result;
            }

            var cellCount = 0;
            var largestAddress = CellAddress.Empty;

            // The lazy Select is enumerated again here; the largest address is found with
            // CellAddress's comparison operator, starting from Empty.
            foreach (var address in cellAddresses)
            {
                if (address > largestAddress)
                {
                    largestAddress = address;
                }

                cellCount++;
            }

            // no sheet limit check is needed for a single element manipulation
            if (cellCount == 1 && !isGroupAction)
            {
                return result;
            }

            // For example, 3 selected rows with the largest at row 10, entityCount 8 and maxRows
            // 15: 8 - 3 = 5 remain, and 10 + 5 = 15 is within the limit.
            var remainingSpaceFromOrigin = this.entityCount - cellCount;

            // The orientation comes from the largest address, which is checked against maxRows or
            // maxColumns accordingly.
            var hasRoom = largestAddress.IsRow ?
                largestAddress.Row + remainingSpaceFromOrigin <= maxRows
                : largestAddress.Column + remainingSpaceFromOrigin <= maxColumns;

            // Non-group actions end here with the first check's outcome; a group action that
            // passed still needs room after the last used row or column.
            if (!hasRoom || !isGroupAction)
            {
                return new RuleResult
                {
                    IsValid = hasRoom,
                    ErrorMessage = hasRoom ? null : Strings.ApplyLimitedBySheetLimitsMessage
                };
            }

            // For example, with lastUsedRow 12, entityCount 8 and maxRows 15, 12 + 8 = 20 exceeds
            // 15, so the group action is rejected even though it fit after the selection.
            hasRoom = largestAddress.IsRow ?
                lastUsedRow + entityCount <= maxRows
                : lastUsedColumn + entityCount <= maxColumns;

            return new RuleResult
            {
                IsValid = hasRoom,
                ErrorMessage = hasRoom ? null : Strings.ApplyLimitedBySheetLimitsMessage
            };
        }
    }
}
