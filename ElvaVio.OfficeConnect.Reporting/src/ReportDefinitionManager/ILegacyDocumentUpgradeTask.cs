/*
 * Contract for a MEF-exported task that upgrades an IReportDocument through the legacy overload,
 * selected by version and revision.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    public interface ILegacyDocumentUpgradeTask : IUpgradeTaskVersion
    {
        IEnumerable<UpgradeResult> Update (IReportDocument document, DataSession dataSession);
    }
}
