using System;
using System.IO;
using System.Xml;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.Planning.Common;
using ElvaVio.Reporting.DataAdapter;

namespace CrossfireDesigner
{
    /// <summary>
    /// The add-in's connections: a new one points at the configured Planning web API
    /// (PlanningApiBaseUrl) with the configured data adapter (DataAdapterId); a stored one is
    /// copied with its properties. The configured adapter makes either into its own connection.
    /// </summary>
    internal sealed class ReportingConnectionInfoClient : ConnectionInfoClient
    {
        public override ConnectionInfo CreateNewConnection()
        {
            return DataAdapter.CreateConnectionInfo(ConfigurationInfo.Instance.DataAdapterId, new ConnectionInfo(PlanningConfiguration.Instance.PlanningBaseUrl, ConfigurationInfo.Instance.DataAdapterId));
        }

        public override ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // A copy through the connection's own XML form keeps its id, values and properties.
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                connection.WriteXml(writer);
            }

            var copy = new ConnectionInfo();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                copy.ReadXml(reader);
            }

            return DataAdapter.CreateConnectionInfo(ConfigurationInfo.Instance.DataAdapterId, copy);
        }
    }
}
