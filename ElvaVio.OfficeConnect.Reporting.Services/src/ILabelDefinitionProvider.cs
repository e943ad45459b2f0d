using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a service that provides information for present label types.
    /// </summary>
    public interface ILabelDefinitionProvider
    {
        /// <summary>
        /// Gets a list of loaded label types.
        /// </summary>
        /// <param name="document">An instance of document to extract certain information from the document.</param>
        /// <param name="criteriaProvider">The criteria provider. There is some logic that allows evalution of names with the information on sheet, which is needed for this object.</param>
        /// <returns>The list of label type information.</returns>
        IEnumerable<LabelTypeInfo> GetLabelTypes(Document document, ICriteriaProvider criteriaProvider);
    }
}
