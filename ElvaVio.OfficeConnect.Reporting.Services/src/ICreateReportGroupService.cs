using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a service that provides methods for creating a report group.
    /// </summary>
    public interface ICreateReportGroupService
    {
        /// <summary>
        /// Validates the rules and returns result.
        /// </summary>
        /// <param name="locationInfos">Locations information</param>
        /// <returns>Result of rule validations</returns>
        RuleResult Validate(IEnumerable<ILocationInfo> locationInfos);

        /// <summary>
        /// Execute service with user input.
        /// </summary>
        void Execute();
    }
}
