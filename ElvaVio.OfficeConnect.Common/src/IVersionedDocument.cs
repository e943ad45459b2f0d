/*
 * Exposes a document's version and revision numbers, whether it is the latest, and a call to
 * update it.
 */
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Common
{
    public interface IVersionedDocument
    {
        bool IsLatestVersion { get; }

        int CurrentVersion { get; }

        int CurrentRevision { get; }

        void UpdateVersion();
    }
}
