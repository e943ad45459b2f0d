/*
 * Implements a business rule that passes only when at least one of the given locations lands on a
 * criteria or label part of a report sheet's definition. The sheet is taken from the first
 * location, and its ReportSheetDefinition is fetched from the document. Each location is then
 * resolved through the location manager and looked up as a part of that definition. A failed check
 * carries the cut message or the copy message, depending on the flag given to the constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using Strings = ElvaVio.OfficeConnect.Reporting.Common.Strings;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ReportDefinitionExistRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly bool isCutOperation;
        private readonly Document document;
        private readonly ILocationManager locationManager;

        public ReportDefinitionExistRule(
            Document document,
            ILocationManager locationManager,
            IEnumerable<ILocationInfo> locations,
            bool isCutOperation)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.isCutOperation = isCutOperation;
            // The document may be null; IsValid then finds no definition and returns an invalid
            // result.
            this.document = document;
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <summary>
        /// Make sure that report element exist in the cells to be copied/cut.
        /// </summary>
        public RuleResult IsValid()
        {
            var foundReportDefinition = false;

            // Only the first location decides which sheet is searched; an empty sequence makes
            // First throw InvalidOperationException.
            var firstLocation = locations.First();
            var sheetInfo = LocationHelper.GetSheetInfo(firstLocation);
            // A location whose sheet key is Guid.Empty skips the search entirely, so the rule
            // fails.
            if (sheetInfo.SheetKey != Guid.Empty)
            {
                var sourceSheet = document?.GetSheet(sheetInfo.SheetKey);
                var reportSheetDefinition = sourceSheet?.GetDefinition<ReportSheetDefinition>();
                if (reportSheetDefinition != null)
                {
                    foreach (var locationInfo in locations)
                    {
                        var locationPart = reportSheetDefinition.GetPart(locationManager.GetLocation(locationInfo));

                        // One criteria or label hit is enough, so the loop stops at the first
                        // match; locations on other part kinds, or on no part, are passed over.
                        if (locationPart?.IsCriteria == true || locationPart?.IsLabel == true)
                        {
                            foundReportDefinition = true;
                            break;
                        }
                    }
                }
            }

            // The message is set only on failure: with no match and isCutOperation true, the cut
            // message is used, otherwise the copy message.
            return new RuleResult
            {
                IsValid = foundReportDefinition,
                ErrorMessage = foundReportDefinition
                    ? null
                    : isCutOperation
                        ? Strings.NoElementsFoundForCut
                        : Strings.NoElementsFoundForCopy
            };
        }
    }
}
