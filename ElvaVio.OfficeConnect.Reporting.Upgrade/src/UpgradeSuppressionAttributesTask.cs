/*
 * Moves the suppression settings of a legacy Excel report document from their former flags to new
 * ones; it is exported as an upgrade task for document version 5. Update checks the document type
 * and first rewrites the folio-level hide flags. It then walks every nugget folio cache on each
 * design sheet, moving SuppressIfNull into SuppressIfZero and resetting SuppressIfNull to
 * Undefined. All changes are made in place and no upgrade results are returned.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

    using AM = Jalvono.MAX.Common.Data;
    using AMC = Jalvono.MAX.Common.Data.Category;
    using AMF = Jalvono.MAX.Common.Data.Folio;
    using AMS = Jalvono.MAX.Crossfire.Data;
    using AMD = Jalvono.MAX.Crossfire.Data.Document;

    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeSuppressionAttributesTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion {
        public int AppliesToVersion {
            get { return 5; }
        }


        public int? AppliesToRevision => null;


        /// <summary>
        /// dataSession is not used by this task.
        /// </summary>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession) {
            if (document == null) {
                throw new ArgumentNullException("document");
            }
            AMD.ExcelDocumentData documentData = document as AMD.ExcelDocumentData;
            if (documentData == null) {
                throw new ArgumentException("Invalid document type.", "document");
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating suppression attributes for {documentData.MyFolioProperties.Name} (version {AppliesToVersion})."));

            UpgradeFolioProperties(documentData);
            UpgradeSuppressionAttributes(documentData);

            return Enumerable.Empty<UpgradeResult>();
        }


        private static void UpgradeSuppressionAttributes(AMD.ExcelDocumentData documentData) {
            foreach (AMD.WorksheetInfo sheetInfo in documentData.DesignSheets) {
                foreach (AM.NuggetFolioCache cache in sheetInfo.GetAllNfcs()) {
                    UpgradeSuppressionAttributes(cache);
                }
            }
        }


        /// <summary>
        /// Caches without suppression attributes are skipped.
        /// </summary>
        private static void UpgradeSuppressionAttributes(AM.NuggetFolioCache nuggetFolioCache) {
            if (nuggetFolioCache.MySuppressionAttributes == null) {
                return;
            }
            // The old SuppressIfNull value must be copied before the next line resets it; in the
            // other order SuppressIfZero would receive Undefined.
            nuggetFolioCache.MySuppressionAttributes.SuppressIfZero = nuggetFolioCache.MySuppressionAttributes.SuppressIfNull;
            nuggetFolioCache.MySuppressionAttributes.SuppressIfNull = AM.AttributeValueType.Undefined;
        }


        /// <summary>
        /// The old no-data flags are carried over to the zero-balance flags. After that, rows with
        /// no data are always hidden and columns with no data are never hidden, whatever the old
        /// settings were. The copies must come before the overwrites, which discard the old values.
        /// </summary>
        private static void UpgradeFolioProperties(AMS.DocumentData documentData) {
            documentData.MyFolioProperties.HideZeroBalanceRows = documentData.MyFolioProperties.HideRowsNoData;
            documentData.MyFolioProperties.HideZeroBalanceCols = documentData.MyFolioProperties.HideColsNoData;
            documentData.MyFolioProperties.HideRowsNoData = true;
            documentData.MyFolioProperties.HideColsNoData = false;
        }
    }
}
