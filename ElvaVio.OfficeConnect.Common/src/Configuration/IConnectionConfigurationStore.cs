/*
 * Loads connection collections, either all of them or against a last-updated date, saves them
 * back, and exposes an unmanaged-connection removal flag.
 */
using System;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Common.Configuration
{
    public interface IConnectionConfigurationStore
    {
        bool RemoveUnmanagedConnections { get; }

        ConnectionInfoCollection LoadConnections();
        ConnectionInfoCollection LoadConnections(DateTime lastUpdatedDate);

        void SaveConnections(ConnectionInfoCollection connections);
    }
}
