using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// This interface represents a generic logic to Update a Report Model.
    /// </summary>
    public interface IUpgradeDocument : IVersionedDocument
    {
        /// <summary>
        /// The document whose report definition version is checked and raised.
        /// </summary>
        Document Document { get; }
    }
}
