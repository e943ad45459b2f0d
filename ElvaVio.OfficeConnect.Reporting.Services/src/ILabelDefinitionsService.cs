using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Service that handles defintions for <see cref="Label"/> elements.
    /// </summary>
    public interface ILabelDefinitionsService
    {
        /// <summary>
        /// Gets the full name of the element label.
        /// </summary>
        /// <param name="elementLabel">The element label.</param>
        /// <param name="reportElementResult">The report element result.</param>
        /// <returns>The full name of the element label.</returns>
        string GetElementLabelFullName(ReportElementLabelDefinition elementLabel, ReportElementResult reportElementResult);
    }
}
