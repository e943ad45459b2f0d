// Stand-in for the Windows Installer DTF ViewModifyMode: how View.Modify changes a table.
namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ViewModifyMode
    {
        /// <summary>Adds the record as a row that lives only as long as the installer session.</summary>
        InsertTemporary
    }
}
