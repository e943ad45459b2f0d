/*
 * Shows the copy or move sheet dialog and returns its result.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICopyMoveSheetClient
    {
        CopyMoveSheetDialogResult ShowDialog(IApplicationDataStorage applicationDataStorage);
    }
}
