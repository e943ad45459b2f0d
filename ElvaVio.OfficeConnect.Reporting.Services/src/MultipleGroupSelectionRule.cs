/*
 * Checks that the selected cells fall either all inside one report group or all outside any report
 * group. Mixing two groups, or mixing grouped and ungrouped cells, fails with a single message. It
 * uses the sheet definition resolved from the first location and looks up each location's group
 * through the shared location manager.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Spreadsheet;

    /// <summary>  Defines a unit class used to validate if multiple group or invalid report group is selected for apply. </summary>
    internal class MultipleGroupSelectionRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Document document;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleGroupSelectionRule"/> class.
        /// </summary>
        /// <param name="locations">The selected locations by the user.</param>
        /// <param name="document">The open document.</param>
        public MultipleGroupSelectionRule(IEnumerable<ILocationInfo> locations, Document document)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            // The document may be null, and IsValid then reports the selection as valid.
            this.document = document;
        }

        /// <summary>
        /// Checks if user selects a valid report group for apply onto the report groups.
        /// </summary>
        /// <returns><c>true</c> if it is valid; otherwise, <c>false</c>.</returns>
        public RuleResult IsValid()
        {
            var isValid = true;

            // Returns null when the location has no sheet info or an empty sheet key, or when the
            // document has no sheet for that key.
            ReportSheetDefinition GetSheetDefinition(ILocationInfo locationInfo)
            {
                var sheetInfo = locationInfo.GetSheetInfo();
                if (sheetInfo == default(SheetInfo) || sheetInfo.SheetKey == Guid.Empty)
                {
                    return null;
                }

                return this.document.GetSheet(sheetInfo.SheetKey)?.GetDefinition<ReportSheetDefinition>();
            }

            if (this.document?.HasReportGroups() == true)
            {
                // One cache serves every location lookup in the loop and is cleared once the loop
                // ends.
                var cache = LocationManager.Instance.CreateCache();
                Guid? groupId = default;
                var foundDefaultGroup = false;
                ReportSheetDefinition sheetDefinition = null;
                foreach (var locationInfo in this.locations)
                {
                    // Only the first location resolves the sheet definition, and every later
                    // location is looked up against that same sheet.
                    if (sheetDefinition == null)
                    {
                        sheetDefinition = GetSheetDefinition(locationInfo);
                        // If the first location's sheet has no groups, the loop stops and the rule
                        // passes.
                        if (sheetDefinition?.HasGroups != true)
                        {
                            break;
                        }
                    }

                    // Very large sheets pass a null cache, so their lookups skip caching.
                    var location = LocationManager.Instance.GetLocation(locationInfo, sheetDefinition.IsVeryLargeSheet ? null : cache);
                    var group = sheetDefinition.GetGroup(location);

                    // For example, locations in group 1 then group 2 fail here on the second
                    // location. Group 1 followed by an ungrouped cell also fails here.
                    if (groupId.HasValue)
                    {
                        if (group == null || groupId.Value != group.Id)
                        {
                            isValid = false;
                            break;
                        }
                    }

                    // A null group means the location lies outside every report group. An
                    // ungrouped cell followed by a cell in group 1 fails at the check below.
                    if (group == null)
                    {
                        foundDefaultGroup = true;
                    }
                    else
                    {
                        if (foundDefaultGroup)
                        {
                            isValid = false;
                            break;
                        }

                        groupId = group.Id;
                    }
                }

                cache.Clear();
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorMultipleGroupsOrInvalidCombinationSelected
            };
        }
    }
}
