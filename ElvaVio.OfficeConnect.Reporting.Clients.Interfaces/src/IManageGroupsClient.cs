using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Manages report groups per workbook; Close acts on a single workbook.
    /// </summary>
    public interface IManageGroupsClient
    {
        void ShowDialog(IWorkbookClient workbookClient);

        /// <summary>
        /// Close this dialog, regardless of it being docked or undocked
        /// </summary>
        void CloseAll();

        void Close(Identity workbookIdentity);
    }
}
