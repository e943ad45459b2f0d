namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;

    /// <summary>
    /// Defines a business rule used to determine whether locations intersect the report hierarchy.
    /// </summary>
    public class LocationsIntersectHierarchyRule : IBusinessRule
    {
        private readonly IEnumerable<Location> locations;
        private readonly ReportSheetDefinition sheetDefinition;
        private IReportHierarchyService reportHierarchyService;
        private string message;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationsIntersectHierarchyRule"/> class.
        /// </summary>
        /// <param name="locationInfos">The locations.</param>
        /// <param name="locationManager">The locationManager.</param>
        /// <param name="sheetDefinition">The sheet definition.</param>
        /// <param name="reportHierarchyService">The report hierarchy service.</param>
        /// <param name="message">The message that is displayed when the rule is broken.</param>
        public LocationsIntersectHierarchyRule(IEnumerable<ILocationInfo> locationInfos, ILocationManager locationManager, ReportSheetDefinition sheetDefinition, IReportHierarchyService reportHierarchyService, string message)
        {
            // An empty list is rejected the same way as null, with an ArgumentNullException.
            if (locationInfos.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(locationInfos));
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            // Resolved once at construction, so later location changes are not seen.
            this.locations = locationManager.GetLocations(locationInfos);
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException(nameof(reportHierarchyService));
            this.message = message ?? throw new ArgumentNullException(nameof(message));
            // sheetDefinition may be null, and then IsValid always passes.
            this.sheetDefinition = sheetDefinition;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationsIntersectHierarchyRule"/> class.
        /// </summary>
        /// <param name="locations">The locations.</param>
        /// <param name="sheetDefinition">The sheet definition.</param>
        /// <param name="reportHierarchyService">The report hierarchy service.</param>
        /// <param name="message">The message that is displayed when the rule is broken.</param>
        public LocationsIntersectHierarchyRule(IEnumerable<Location> locations, ReportSheetDefinition sheetDefinition, IReportHierarchyService reportHierarchyService, string message)
        {
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException(nameof(reportHierarchyService));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.message = message ?? throw new ArgumentNullException(nameof(message));
            this.sheetDefinition = sheetDefinition;
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// Whether the ApplyAction is validate for <see cref="BusinessRule"/> rules.
        /// </returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            // The rule is broken only when there is a sheet definition, the locations are not
            // empty, and they contain part of the hierarchy. This overload accepts an empty
            // locations list, which then passes.
            if (sheetDefinition != null && this.locations.IsNullOrEmpty() == false &&
                this.reportHierarchyService.ContainsHierarchy(this.sheetDefinition, this.locations))
            {
                isValid = false;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? string.Empty : this.message
            };
        }
    }
}
