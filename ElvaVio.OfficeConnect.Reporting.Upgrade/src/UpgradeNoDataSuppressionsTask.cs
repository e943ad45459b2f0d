/*
 * Upgrade step for version 14 documents that sets the no-data suppression settings from the
 * existing zero-based ones. At folio level, the hide-rows and hide-columns no-data flags copy the
 * zero-balance flags, and zeros are shown for missing data. On each design-sheet node that has
 * suppression attributes, SuppressIfNull copies SuppressIfZero. A data session is required, but it
 * is only null-checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeNoDataSuppressionsTask : ILegacyDocumentUpgradeTask
    {
        public int AppliesToVersion => 14;
        public int? AppliesToRevision => null;

        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            var documentData = document as ExcelDocumentData;

            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating no data suppression attributes for {documentData.MyFolioProperties.Name} (version {AppliesToVersion})."));

            // Example: a folio that hid zero-balance rows but not zero-balance columns ends with
            // HideRowsNoData true and HideColsNoData false.
            documentData.MyFolioProperties.HideRowsNoData = documentData.MyFolioProperties.HideZeroBalanceRows;
            documentData.MyFolioProperties.HideColsNoData = documentData.MyFolioProperties.HideZeroBalanceCols;
            // This is set to true for every document, whatever its earlier settings were.
            documentData.MyFolioProperties.DisplayZeroForNoData = true;

            foreach (var sheetInfo in documentData.DesignSheets)
            {
                foreach (var nfc in sheetInfo.GetAllNfcs())
                {
                    if (nfc.MySuppressionAttributes != null)
                    {
                        // Nodes without suppression attributes are left unchanged.
                        nfc.MySuppressionAttributes.SuppressIfNull = nfc.MySuppressionAttributes.SuppressIfZero;
                    }
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
