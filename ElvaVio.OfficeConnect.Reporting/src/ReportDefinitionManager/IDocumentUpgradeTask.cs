/*
 * Contract for a MEF-exported task that upgrades an IUpgradeDocument, selected by version and
 * revision and given the data session.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    public interface IDocumentUpgradeTask : IUpgradeTaskVersion
    {
        IEnumerable<UpgradeResult> Update (IUpgradeDocument upgradeDocument,
            DataSession dataSession);
    }
}
