/*
 * Container upgrade step, applying from version 0, that copies each document sheet's Id onto the
 * workbook worksheet with the same name. It reports no upgrade results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class SetReportingSheetKey : IDocumentContainerUpgradeTask
    {
        public int AppliesToVersion => 0;

        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, Document document)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            foreach (var sheet in document.Sheets)
            {
                var worksheetClient = workbookClient.GetWorksheetClient(sheet.Name);

                // The null-conditional call skips, without error, any sheet whose name has no
                // worksheet client in the workbook.
                worksheetClient?.SetSheetId(sheet.Id);
            }

            return Enumerable.Empty<UpgradeResult>();
        }
    }
}
