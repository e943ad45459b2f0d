/*
 * Tests how connection settings are written to and read back from the XML configuration file, and
 * how a connection derives values from its properties. SaveAndLoad writes a collection to a unique
 * temporary file through GeneralUtility, reads it back and deletes the file in every case. The
 * other tests cover common properties, the mapping of a Type property to an adapter id,
 * replacement of a connection by name, and skipping of unknown elements while reading.
 */
namespace ElvaVio.Connection.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using ElvaVio.Common;
    using Xunit;

    public class ConnectionInfoXmlTests
    {
        private static ConnectionInfoCollection SaveAndLoad(ConnectionInfoCollection connections)
        {
            // A new Guid in the file name keeps repeated runs from sharing a file; the finally
            // deletes the file even if serialising or reading throws.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            try
            {
                GeneralUtility.SerializeData(file, connections, true);
                return GeneralUtility.DeserializeData<ConnectionInfoCollection>(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ConnectionsRoundTripThroughTheConfigurationFile()
        {
            var connections = new ConnectionInfoCollection();
            var info = new ConnectionInfo(new Uri("https://data.example.test/api"), 2) { Name = "Prod", LoginProviderId = "planning" };
            connections.Add(info);
            // Set on the collection with true as the third argument, the property is read back
            // below as IsCommon on the connection.
            connections.SetCommonProperty(new ConnectionProperty("LoginUrl", "https://login.example.test/", true));

            var loaded = SaveAndLoad(connections);

            var back = Assert.Single(loaded);
            Assert.Equal(info.Id, back.Id);
            Assert.Equal("Prod", back.Name);
            Assert.Equal("planning", back.LoginProviderId);
            Assert.Equal(new Uri("https://data.example.test/api"), back.DataSourceUri);
            Assert.Equal(2, back.DataAdapterId);
            // The common property comes back once, on the collection, and is applied to the connection.
            Assert.Equal("https://login.example.test/", loaded.GetCommonProperty("LoginUrl").Value);
            Assert.True(back.Properties.Single(p => p.Key == "LoginUrl").IsCommon);
            Assert.True(back.IsEquivalentTo(info));
        }

        [Fact]
        public void ConnectionWithOnlyCommonPropertiesIsNotWritten()
        {
            var connections = new ConnectionInfoCollection();
            // This connection has no properties of its own, so with the common DataSourceUri it
            // holds only common properties. It is left out of the file, while the common property
            // itself is still written.
            connections.Add(new ConnectionInfo("Empty", new ConnectionPropertyCollection()));
            connections.SetCommonProperty(new ConnectionProperty("DataSourceUri", "https://data.example.test/", true));

            var loaded = SaveAndLoad(connections);

            Assert.Empty(loaded);
            Assert.NotNull(loaded.GetCommonProperty("DataSourceUri"));
        }

        [Theory]
        [InlineData("FINS", 3)]
        [InlineData("financials", 3)]
        [InlineData("planning", 2)]
        public void TypePropertyBecomesDataAdapterId(string type, int adapterId)
        {
            // The Type value picks the adapter id: FINS and financials both give 3, and planning
            // gives 2. The Type property is then replaced by a DataAdapterId property that holds
            // the id as text.
            var info = new ConnectionInfo("Seeded", new ConnectionPropertyCollection { new ConnectionProperty("Type", type) });

            Assert.Equal(adapterId, info.DataAdapterId);
            Assert.False(info.HasProperty("Type"));
            Assert.Equal(adapterId.ToString(), info.Properties.Single(p => p.Key == "DataAdapterId").Value);
        }

        [Fact]
        public void ConnectionWithoutADataSourceUriPropertyHasNoDefaultDataSourceUri()
        {
            // Neither the default constructor nor an empty property list supplies a DataSourceUri,
            // so neither connection counts as using the default one.
            Assert.False(new ConnectionInfo().IsDefaultDataSourceUri);
            Assert.False(new ConnectionInfo("Seeded", new ConnectionPropertyCollection()).IsDefaultDataSourceUri);
        }

        [Fact]
        public void AddingAConnectionWithAKnownNameReplacesItAndKeepsItsId()
        {
            var connections = new ConnectionInfoCollection();
            // Both connections are named Prod. The second Add replaces the first connection with
            // the second instance, which takes over the first one's Id.
            var first = new ConnectionInfo(new Uri("https://one.example.test/")) { Name = "Prod" };
            connections.Add(first);

            var second = new ConnectionInfo(new Uri("https://two.example.test/")) { Name = "Prod" };
            connections.Add(second);

            var only = Assert.Single(connections);
            Assert.Same(second, only);
            Assert.Equal(first.Id, only.Id);
        }

        [Fact]
        public void ReadingSkipsUnknownElements()
        {
            // The property nested in the unknown other element must not be read as the
            // connection's own; only the direct property child counts.
            var xml = "<connectionInfo id=\"" + Guid.NewGuid() + "\" name=\"A\">" +
                "<other><property key=\"Ignored\" value=\"x\"/></other>" +
                "<property key=\"DataSourceUri\" value=\"https://a.example.test/\"/></connectionInfo>";
            var info = new ConnectionInfo();
            using (var reader = System.Xml.XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent places the reader on the connectionInfo element, where ReadXml
                // starts.
                reader.MoveToContent();
                info.ReadXml(reader);
            }

            Assert.Equal("https://a.example.test/", info.Properties.Single().Value);
            Assert.Equal(new Uri("https://a.example.test/"), info.DataSourceUri);
        }
    }
}
