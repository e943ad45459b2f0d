/*
 * Fails when any given location already belongs to a report group on the sheet picked by the key,
 * and returns the caller's message as the error.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    /// <summary>
    /// Business requirement: Locations in Report Group can't have labels.
    /// </summary>
    internal class LocationsInReportGroupRule : IBusinessRule {
        private readonly Document document;
        private readonly Guid sheetKey;
        private readonly IEnumerable<Location> locations;
        private readonly string message;

        /// <summary>
        /// Only locations is null-checked; a null document is accepted and makes IsValid pass
        /// without looking at any location.
        /// </summary>
        public LocationsInReportGroupRule(Document document, Guid sheetKey, IEnumerable<Location> locations, string message) {
            if (locations == null) {
                throw new ArgumentNullException("locations");
            }
            this.locations = locations;
            this.document = document;
            this.sheetKey = sheetKey;
            this.message = message;
        }

        public RuleResult IsValid() {
            string errorMessage = string.Empty;

            // Automated Tests do not have document
            if (document == null) {
                return new RuleResult { IsValid = true, ErrorMessage = errorMessage };
            }

            // The sheet definition is fetched once per call, then each location is asked for its
            // group; the first hit sets the message and ends the loop.
            ReportSheetDefinition definition = document.GetReportSheetDefinition(sheetKey);
            foreach (var location in locations) {
                if (definition.GetGroup(location)!= null) {
                    errorMessage = message;
                    break;
                }
            }

            // Validity comes from the message, so a hit only fails the rule when the caller
            // supplied a non-empty message.
            return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
        }
    }
}
