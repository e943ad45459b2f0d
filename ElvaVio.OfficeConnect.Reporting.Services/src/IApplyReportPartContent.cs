using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents an interface for applying a report part, such as label definition, to a collection of locations.
    /// </summary>
    public interface IApplyReportPartContent<T> where T : class
    {
        /// <summary>
        /// Checks if a report part can be applied to the specified collection of locations.
        /// </summary>
        /// <param name="locations">The locations</param>
        bool CanApply(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Checks if the 'ApplyLabelDefinitions' can be executed by the rule run at the presenter level.
        /// </summary>
        /// <param name="locations">The locations</param>
        /// <param name="dataToApply">The data to apply</param>
        bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Checks if a report part can be applied to the specified collection of locations.
        /// </summary>
        /// <param name="locations">The locations</param>
        bool CanApply(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Validates if a report part can be applied to the specified collection of locations.
        /// </summary>
        /// <param name="locations">The locations</param>
        RuleResult Validate(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Validates if a report part can be applied to the specified collection of locations.
        /// </summary>
        /// <param name="locations">The locations</param>
        RuleResult Validate(IEnumerable<ILocationInfo> locations, T dataToApply);

        /// <summary>
        /// Applies a report part to the specified collection of locations.
        /// </summary>
        /// <param name="locations">The locations</param>
        void Apply(IEnumerable<ILocationInfo> locations, T dataToApply);
    }
}
