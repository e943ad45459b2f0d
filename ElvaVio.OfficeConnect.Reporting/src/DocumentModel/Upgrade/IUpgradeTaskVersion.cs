/*
 * Declares the version and optional revision an upgrade task targets, which DocumentUpgrader uses
 * to filter and order document upgrade tasks.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade
{
    public interface IUpgradeTaskVersion
    {
        int AppliesToVersion { get; }
        int? AppliesToRevision { get; }
    }
}
