using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Manages report criteria for the document-based reporting system
    /// (inside an Excel file)
    /// </summary>
    public class DocumentCriteriaService : ReportCriteriaService
    {
        /// <summary>
        /// Overrides the base class criteria source so criteria come from the definition stored in
        /// the workbook.
        /// </summary>
        protected override ICriteriaDefinition Definition { get; }

        public DocumentCriteriaService(DataSession session, ReportDocumentDefinition definition) : base(session)
        {
            // A null definition is rejected here, so Definition is never null after construction.
            this.Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }
    }
}
