namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extension methods for sheets.
    /// </summary>
    public static class SheetExtensions
    {
        /// <summary>
        /// Updates the document identifier on all element sets for the specified sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="instanceIdentity">The instance identity.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="sheet"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="instanceIdentity"/> is null.</exception>
        public static void UpdateDataInstanceIdentity(this Sheet sheet, Identity instanceIdentity)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (instanceIdentity == null)
            {
                throw new ArgumentNullException(nameof(instanceIdentity));
            }

            // Every set on the sheet and on its parts is retargeted, including sets whose criteria
            // belong to individual parts.
            foreach (ReportElementSet elementSet in sheet.GetAllElementSets())
            {
                elementSet.InstanceIdentity = instanceIdentity;
            }
        }

        internal static IEnumerable<ReportElementSet> GetAllElementSets(this Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // A sheet without a report definition yields no sets, so updating its identity does
            // nothing rather than failing.
            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return Enumerable.Empty<ReportElementSet>();
            }

            // Get sheet element sets.
            IEnumerable<ReportElementSet> sheetElementSets = sheetDefinition.Criteria?.ElementSets ?? Enumerable.Empty<ReportElementSet>();

            // Get element sets from report parts.
            IEnumerable<ReportElementSet> partElementSets = sheetDefinition.GetParts()
                .Where(p => p.Criteria != null)
                .SelectMany(p => p.Criteria.ElementSets);

            // Return all element sets.
            return sheetElementSets.Concat(partElementSets);
        }

        /// <summary>
        /// Gets report parts at a specified location.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition.</param>
        /// <param name="location">The location.</param>
        /// <returns>The collection of report parts.</returns>
        public static IEnumerable<ReportPart> GetCellParts(this ReportSheetDefinition sheetDefinition, Location location)
        {
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException(nameof(sheetDefinition));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // A row or column of zero marks a whole column or a whole row rather than a single
            // cell.
            CellAddress address = location.GetCellAddress();

            // If the location is of an actual cell, just get the part at that location
            if (address.Row != 0 && address.Column != 0)
            {
                // This may yield a single null when no part sits at the cell, so callers must
                // expect null items.
                yield return sheetDefinition.GetPart(location);
                yield break;
            }

            // But if not, iterate through the parts to find ones on entire row or column as specified in the given location
            IEnumerable<ReportPart> parts = sheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity);
            foreach (ReportPart part in parts)
            {
                CellAddress partCellAddress = part.Location.GetCellAddress();
                // For a whole-row or whole-column location the other coordinate is zero, so
                // matching on either coordinate finds the parts in that row or column. For
                // example, row 0 and column 3 picks every part in column 3, plus any part whose
                // row is zero.
                if (partCellAddress.Column == address.Column || partCellAddress.Row == address.Row)
                {
                    yield return part;
                }
            }
        }
    }
}
