namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Crossfire.Data;
    using Jalvono.MAX.Crossfire.Data.Document;

    /// <summary>
    /// Explicitly sets the default currency type of legacy documents.
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeDefaultCurrencyTask : ILegacyDocumentUpgradeTask
    {
        /// <summary>
        /// Runs for documents at format version 4; a null revision means the step covers every
        /// revision of that version.
        /// </summary>
        public int AppliesToVersion => 4;

        public int? AppliesToRevision => null;
        
        /// <summary>
        /// Update requests:
        /// 
        /// <item>
        ///  <term>DefaultCurrency</term>
        ///  <description>For consistency, this value needs to be explicitly initialized for all documents.</description>
        /// </item>
        /// </summary>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Only the DocumentData model carries folio properties, so any other implementation of
            // IReportDocument is rejected instead of skipped.
            var reportingModel = document as DocumentData;
            if (reportingModel == null)
            {
                throw new ArgumentException("Invalid document type.", "document");
            }
        
            Logger.WriteInformation(FormattableString.Invariant($"Updating default currency for {reportingModel.MyFolioProperties.Name} (version {this.AppliesToVersion})."));

            // Overwrites whatever value was stored, so every version 4 document ends up with
            // the corporate (reporting) currency as its default.
            reportingModel.MyFolioProperties.DefaultCurrencyType = DefaultCurrencyType.UseCorporateCurrency;

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
