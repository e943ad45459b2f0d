/*
 * Passes only when every location info is a whole row or column, as judged by the location helper.
 */
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    internal class RowColumnSelectionRule : IBusinessRule {
        
        private readonly IEnumerable<ILocationInfo> locationInfos;

        public RowColumnSelectionRule(IEnumerable<ILocationInfo> locationInfos) {
            this.locationInfos = locationInfos ?? throw new ArgumentNullException("locationInfos");
        }

        public RuleResult IsValid() {
            string errorMessage = string.Empty;
            bool valid = true;

            // The loop does not stop at a failure; later entries just set the same flag and
            // message again. An empty sequence passes with an empty message.
            foreach(var locationInfo in locationInfos) {
                if(!LocationHelper.IsRowOrColumn(locationInfo)) {
                    valid = false;
                    errorMessage = Strings.CreateGroupsNoncontiguousRowsOrColumnsError;
                }
            }
            return new RuleResult() { IsValid = valid, ErrorMessage = errorMessage };
        }
    }
}
