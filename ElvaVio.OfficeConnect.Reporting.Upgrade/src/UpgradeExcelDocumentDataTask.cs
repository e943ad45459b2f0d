namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using Jalvono.MAX.Crossfire.Data.Document;
    using UpgradeResult = ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager.UpgradeResult;

    /// <summary>
    /// Represents a object to upgrade document from version 16.
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    public class UpgradeExcelDocumentDataTask : ILegacyDocumentUpgradeTask
    {
        /// <summary>
        /// Runs for documents at format version 16, across all revisions.
        /// </summary>
        public int AppliesToVersion => 16;

        public int? AppliesToRevision => null;
        
        /// <summary>
        /// Update checks for obsolete sheets or objects and upgrades them if needed.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="dataSession">Data session of the document.</param>
        /// <returns>List of results we got during the conversion.</returns>
        /// <exception cref="ArgumentNullException">Thrown when a required argument is null or empty.</exception>
        /// <exception cref="ArgumentException">Thrown when an argument's value is out of bounds.</exception>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            var documentData = document as ExcelDocumentData;

            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", "document");
            }

            // Unlike the other steps, the document type is checked before the session, so a wrong
            // document type raises ArgumentException even when the session is also null.
            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // Every sheet is moved into the newer model here, and the result is stored on
            // UpgradedDocument, which later steps read instead of the legacy sheets.
            ModelUpgradeHelper upgradeHelper = new ModelUpgradeHelper(documentData).UpgradeAll(dataSession);
            documentData.UpgradedDocument = upgradeHelper.UpgradedDocument;

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
