/*
 * Upgrade step for documents at version 4 that deletes the workbook's suppression-category
 * location map. The deletion happens only when the workbook structure is not protected. For a
 * protected workbook the map is left alone and nothing else is changed. In both cases no upgrade
 * results are returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class RemoveSuppressionsHiddenSheetTask : IDocumentContainerUpgradeTask
    {
        #region IDocumentContainerUpgradeTask Members

        /// <inheritdoc />
        public int AppliesToVersion => 4;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, Document document)
        {
            if (workbookClient == null)
                throw new ArgumentNullException(nameof(workbookClient));
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // Deletion is skipped while the workbook structure is protected.
            if (!workbookClient.IsStructureProtected)
            {
                workbookClient.DeleteLocationMap(ElvaVio.OfficeConnect.Spreadsheet.LocationInfo.SuppressionCategory);
            }

            return Enumerable.Empty<UpgradeResult>();
        }

        #endregion
    }
}
