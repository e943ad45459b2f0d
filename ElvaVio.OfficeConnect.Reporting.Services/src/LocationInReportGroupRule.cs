/*
 * Validates a report action by checking whether the first given location already falls inside a
 * report group on one sheet. IsValid reads that sheet's report definition from the document,
 * resolves the location through the location manager and asks the definition for a group there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal class LocationInReportGroupRule : IBusinessRule
    {
        #region Fields

        private readonly Document document;
        private readonly Guid sheetKey;
        private readonly IEnumerable<ILocationInfo> locationsInfo;

        #endregion

        #region Constructor

        public LocationInReportGroupRule(Document document, Guid sheetKey, IEnumerable<ILocationInfo> locationsInfo)
        {
            this.locationsInfo = locationsInfo ?? throw new ArgumentNullException(nameof(locationsInfo));
            this.document = document;
            this.sheetKey = sheetKey;
        }
        
        #endregion

        public RuleResult IsValid()
        {
            // Only the first location is examined, and an empty sequence throws instead of
            // producing a result.
            var location = locationsInfo.FirstOrDefault();
            if (location == null)
            {
                throw new InvalidOperationException("This business rule can't be invoked with no locations.");
            }

            var errorMessage = string.Empty;

            // Without a document there is no sheet definition to consult, so the rule passes with
            // an empty message.
            if (document == null)
            {
                return new RuleResult { IsValid = true, ErrorMessage = errorMessage };
            }

            var reportSheetDefinition = document.GetReportSheetDefinition(sheetKey);

            var loc = LocationManager.Instance.GetLocation(location);

            // A missing sheet definition short-circuits to null here, so it also counts as valid.
            if (reportSheetDefinition?.GetGroup(loc) != null)
            {
                errorMessage = Strings.ApplyErrorCannotApplyGroupToExistingGroupLocation;
            }

            // Validity is derived from the message alone: an empty message means valid.
            return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
        }
    }
}
