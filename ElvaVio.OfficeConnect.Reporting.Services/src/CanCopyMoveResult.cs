/*
 * Names the possible outcomes of a copy or move check, with None first.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public enum CanCopyMoveResult
    {
        None,
        Allowed,
        NotAllowed,
        MovingAllSheetsNotAllowed,
        InstanceConvert
    }
}
