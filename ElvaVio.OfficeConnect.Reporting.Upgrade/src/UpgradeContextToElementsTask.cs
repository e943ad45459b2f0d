namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Runtime.CompilerServices;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Crossfire.Data;
    using Jalvono.MAX.Crossfire.Data.Document;
    using ElvaVio;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using ElvaVio.Reporting.DataAdapter.AP;

    /// <summary>
    /// Represents an upgrade task that converts contexts from being stored as a single element to
    /// being stored as one or more linked elements.
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeContextToElementsTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion
    {
        /// <summary>
        /// Gets the version of the document model this task upgrades.
        /// </summary>
        public int AppliesToVersion
        {
            get { return 9; }
        }

        /// <summary>
        /// Gets the revision of the document model this task upgrades.
        /// </summary>
        public int? AppliesToRevision
        {
            get { return null; }
        }

        /// <summary>
        /// Processes an Excel document.
        /// </summary>
        /// <param name="document">The document to upgrade.</param>
        /// <param name="dataSession">The current data session.</param>
        /// <returns>A collection of objects representing conditions which can't be fixed.</returns>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var documentData = document as ExcelDocumentData;
            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating calendar context for {documentData.MyFolioProperties.Name} (version {this.AppliesToVersion})."));
            UpgradeContextData(documentData, dataSession);

            return new List<UpgradeResult>();
        }

        private static void UpgradeContextData(ExcelDocumentData documentData, DataSession session)
        {
            // Only design sheet caches are converted here; the document-level cache is not
            // touched.
            foreach (WorksheetInfo worksheetInfo in documentData.DesignSheets)
            {
                IEnumerable<NuggetFolioCache> designFolioCaches = worksheetInfo.GetAllNfcs();
                foreach (var folioCache in designFolioCaches)
                {
                    UpgradeContext(folioCache, session);
                }
            }
        }

        /// <summary>
        /// Upgrades a context stored on any calendars in a <see cref="NuggetFolioCache"/>.
        /// </summary>
        /// <param name="nuggetFolioCache">The NFC whose context should be upgraded.</param>
        /// <param name="session">The current data session.</param>
        private static void UpgradeContext(NuggetFolioCache nuggetFolioCache, DataSession session)
        {
            // A cache without a context gets no element set created for it.
            if (nuggetFolioCache.ContextType == ContextType.None)
            {
                return;
            }

            ReportElementSet elementSet = UpgradeUtility.GetElementSet(nuggetFolioCache, session);
            PlanningContextElementIdentity contextIdentity = GetContextIdentity(nuggetFolioCache.ContextType);
            if (contextIdentity != null)
            {
                elementSet.AddElementIdentity(contextIdentity);
            }

            // Resetting to None makes a second run on the same cache a no-op.
            nuggetFolioCache.ContextType = ContextType.None;
        }

        /// <summary>
        /// Gets the element identity for the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The element identity for the specified context.</returns>
        private static PlanningContextElementIdentity GetContextIdentity(ContextType context)
        {
            switch (context)
            {
                case ContextType.Bs:
                    return PlanningContextElementIdentity.StandardBeginningBalance;
                case ContextType.Qtd:
                    return PlanningContextElementIdentity.StandardQtd;
                case ContextType.QtdPriorYearEnd:
                    return PlanningContextElementIdentity.StandardQtdBeginningBalance;
                case ContextType.Ytd:
                    return PlanningContextElementIdentity.StandardYtd;
                case ContextType.YtdPriorYearEnd:
                    return PlanningContextElementIdentity.StandardYtdBeginningBalance;
                // None and any other value have no element identity.
                default:
                    return null;
            }
        }
    }
}
