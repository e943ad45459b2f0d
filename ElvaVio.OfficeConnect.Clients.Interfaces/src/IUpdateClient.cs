using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface IUpdateClient
    {
        string ApplicationName { get; }
        Uri UpdateLocation { get; }
        string CustomUpdateMessageSegment { get; }

        /// <summary>
        /// Returns whether the add-in is installed on this machine or on the current user
        /// </summary>
        bool IsMachineInstallation { get; }

        /// <summary>
        /// Null when no interval is configured.
        /// </summary>
        int? UpdateCheckInterval { get; }

        /// <summary>
        /// Update state is kept as opaque bytes; GetUpdateData returns what was last saved until
        /// ClearUpdateData runs.
        /// </summary>
        void SaveUpdateData(byte[] data);
        byte[] GetUpdateData();
        void ClearUpdateData();
        void DisplayMessage(string message);
        bool DisplayYesNoMessage(string message);
        void CloseApplication();
        /// <summary>
        /// The token lets a handler cancel the pending close.
        /// </summary>
        void BeforeClose(SimpleCancellationToken cancellationToken);
    }
}
