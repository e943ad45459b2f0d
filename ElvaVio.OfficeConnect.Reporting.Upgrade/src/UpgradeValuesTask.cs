/*
 * Upgrades a version 7 Excel report document by deleting the spreadsheet data held by design-sheet
 * query value caches on each design sheet. It checks that the document is Excel document data and
 * logs the run. It then walks each design sheet's caches and clears those of that data type at
 * their locations, returning no upgrade results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data.Document;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    /// <summary>
    /// Upgrades document version 7 to 8.
    /// </summary>
    [Export(typeof (ILegacyDocumentUpgradeTask))]
    internal class UpgradeValuesTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion
    {
        public int AppliesToVersion
        {
            get { return 7; }
        }

        public int? AppliesToRevision
        {
            get { return null; }
        }

        /// <summary>
        /// Removes all bloated data rows that belong to Query sets from design sheets.
        /// </summary>
        public IEnumerable<UpgradeResult> Update(DocumentModel.IReportDocument document, DataSession dataSession)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            var excelDocumentData = document as ExcelDocumentData;
            // Only Excel document data is handled, so any other report document type is rejected
            // with an ArgumentException.
            if (excelDocumentData == null)
                throw new ArgumentException("Invalid document type.", "document");

            Logger.WriteVerbose(FormattableString.Invariant($"Updating values for {excelDocumentData.MyFolioProperties.Name} (version {AppliesToVersion})."));

            foreach (WorksheetInfo designSheet in excelDocumentData.DesignSheets)
            {
                // ToList takes a snapshot of the matching caches first, so deleting spreadsheet
                // data cannot change the sequence while it is being enumerated.
                foreach (var queryNfc in designSheet.GetAllNfcs().Where(nfc => nfc.MyDataType == NuggetFolioCache.DataType.DesignSheetQueryValues).ToList())
                {
                    designSheet.DeleteSpreadsheetData(queryNfc.Location);
                }
            }

            // The task reports nothing, so callers always receive an empty sequence.
            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
