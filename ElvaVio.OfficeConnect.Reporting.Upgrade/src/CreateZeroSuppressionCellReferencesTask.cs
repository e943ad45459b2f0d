/*
 * For each sheet whose report definition lists hidden locations, passes those locations'
 * LocationInfo values to a SetHiddenLocationsAction run through the workbook client. It yields one
 * warning result per sheet where that action fails with a message. The task is exported through
 * MEF as an IDocumentContainerUpgradeTask tied to version 3. Results are produced lazily, so
 * sheets are processed only as the caller enumerates.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

using System.ComponentModel.Composition;
using ElvaVio.OfficeConnect.DocumentModel;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    /// <summary>
    /// Adds zero suppression cells to previous document version
    /// </summary>
    [Export(typeof (IDocumentContainerUpgradeTask))]
    internal class CreateZeroSuppressionCellReferencesTask : IDocumentContainerUpgradeTask
    {
        public int AppliesToVersion
        {
            get { return 3; }
        }

        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, ElvaVio.OfficeConnect.DocumentModel.Document document)
        {
            // Because Update is an iterator, these argument checks throw on the first MoveNext,
            // not when Update is called.
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            foreach (Sheet sheet in document.Sheets)
            {
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                // Sheets with no report definition, or with a null or empty hidden location list,
                // are skipped and produce no result.
                if (sheetDefinition == null || sheetDefinition.HiddenLocations.IsNullOrEmpty())
                {
                    continue;
                }

                ActionResult result = new SetHiddenLocationsAction(workbookClient, sheet, sheetDefinition.HiddenLocations.Select(l => l.LocationInfo)).Execute();

                // Successful runs, and failures without a message, yield nothing, so an empty
                // sequence means no warnings were reported.
                if (result.EndState == ActionEndState.Failed && !String.IsNullOrEmpty(result.Message))
                {
                    UpgradeResult upgradeResult = new UpgradeResult(sheet.Id, 0, 0);
                    upgradeResult.Add(result.Message, ResultMessageType.Warning);
                    yield return upgradeResult;
                }
            }
        }
    }
}
