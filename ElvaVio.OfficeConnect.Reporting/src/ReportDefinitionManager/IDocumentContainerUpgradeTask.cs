/*
 * Contract for a MEF-exported task that upgrades a workbook container. DocumentUpgrader runs every
 * such export whose AppliesToVersion is at or above the workbook's current version, in ascending
 * order.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    public interface IDocumentContainerUpgradeTask
    {
        int AppliesToVersion { get; }
        /// <summary>
        /// Results are enumerated right after the call, and their messages are merged into the
        /// caller's UpgradeResults.
        /// </summary>
        IEnumerable<UpgradeResult> Update (IWorkbookClient workbookClient, Document document);
    }
}
