using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a copy definition service that provides methods for performing copy and paste operation.</summary>
    public interface ICopyDefinitionService
    {
        /// <summary>Copies the definition for the selected rows or columns from the current template to the clipboard.</summary>
        void Copy();

        /// <summary>Copies and deletes the definition for the selected rows or columns from the current template to the clipboard.</summary>
        void Cut();

        /// <summary>Copies definition for the selected rows or columns from the current template to the clipboard.</summary>
        /// <param name="isCutOperation">A Boolean value that specifies if the operation is being used for Cut action.</param>
        void Copy(bool isCutOperation);

        /// <summary>Gets a value indicating whether the definition can be copied.</summary>
        /// <param name="isCutOperation">A Boolean value that specifies if the operation is being used for Cut action.</param>
        /// <param name="locations">The requested locations to Copy/Cut.</param>
        /// <returns>Result of copy operation.</returns>
        bool CanCopy(IEnumerable<ILocationInfo> locations, bool isCutOperation);

        /// <summary>Determines whether the user can copy the definition for the selected rows and/or columns.</summary>
        /// <param name="isCutOperation">A Boolean value that specifies if the operation is being used for Cut action.</param>
        /// <param name="locations">The requested locations to Copy/Cut.</param>
        /// <returns>Result of operation.</returns>
        RuleResult Validate(IEnumerable<ILocationInfo> locations, bool isCutOperation);
    }
}
