/*
 * Exposes one read-only flag that tells whether the EULA is accepted.
 */
namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface IEulaCheckClient
    {
        bool IsEulaAccepted { get; }
    }
}
