namespace Install.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ElvaVio.Install.Common.CustomActions;
    using Microsoft.Deployment.WindowsInstaller;
    using Xunit;

    public class ConnectionActionsTests : IDisposable
    {
        /// <summary>
        /// The connections are a named one, an unnamed one, and one without a url.
        /// </summary>
        private const string Connections =
            "<connections>" +
            "<connection name='Planning'><url>http://localhost/p</url><user>admin</user><type>planning</type></connection>" +
            "<connection><url>http://localhost/d</url><user>guest</user></connection>" +
            "<connection name='NoUrl'><user>nobody</user></connection>" +
            "</connections>";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "Install.Tests." + Guid.NewGuid().ToString("N"));

        public ConnectionActionsTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void ProcessConnectionConfigAddsRegistryRowsPerConnection()
        {
            var session = this.CreateSession(Connections, "False");

            Assert.Equal(ActionResult.Success, ConnectionActions.ProcessConnectionConfig(session));

            // The unnamed connection is keyed by its 1-based position, "connection2". url and user
            // are renamed by the required mapping, while the optional "type" keeps its name. The
            // absent optional "missing" writes nothing. The NoUrl connection adds no rows, yet the
            // action still succeeds.
            Assert.Equal(
                new[]
                {
                    "-1|" + Path.Combine("Connections", "Planning") + "|Url|http://localhost/p|Component",
                    "-1|" + Path.Combine("Connections", "Planning") + "|User|admin|Component",
                    "-1|" + Path.Combine("Connections", "Planning") + "|type|planning|Component",
                    "-1|" + Path.Combine("Connections", "connection2") + "|Url|http://localhost/d|Component",
                    "-1|" + Path.Combine("Connections", "connection2") + "|User|guest|Component",
                },
                RegistryRows(session));
        }

        [Fact]
        public void ProcessConnectionConfigWritesACommonConfigUnderOneKey()
        {
            var session = this.CreateSession("<connections><connection><url>http://localhost/c</url><user>u</user></connection></connections>", "true");

            Assert.Equal(ActionResult.Success, ConnectionActions.ProcessConnectionConfig(session));

            // With a common config, the values go under the key itself, with no per-connection
            // subkey.
            Assert.Equal(new[] { "-1|Connections|Url|http://localhost/c|Component", "-1|Connections|User|u|Component" }, RegistryRows(session));
        }

        [Theory]
        [InlineData(null, "False")]
        [InlineData("<connections><connection>", "False")]
        [InlineData("<settings><connection><url>u</url><user>u</user></connection></settings>", "False")]
        [InlineData("<connections><connection name='NoUrl'><user>nobody</user></connection></connections>", "False")]
        [InlineData("<connections><connection name='NoUser'><url>http://localhost/n</url><type>planning</type></connection></connections>", "False")]
        [InlineData("<connections><connection><url>u</url><url>v</url><user>u</user></connection></connections>", "False")]
        [InlineData(Connections, "yes")]
        public void ProcessConnectionConfigFailsOnBadInput(string xml, string isCommonConfig)
        {
            var session = this.CreateSession(xml, isCommonConfig);

            Assert.Equal(ActionResult.Failure, ConnectionActions.ProcessConnectionConfig(session));
        }

        private Session CreateSession(string xml, string isCommonConfig)
        {
            if (xml != null)
            {
                File.WriteAllText(Path.Combine(this.folder, "connections.xml"), xml);
            }

            var database = new Database();
            database.AddTable("ProcessConnectionConfig", "ConfigPath", "RegistryKeyPath", "ComponentName", "RequiredValueNames", "OptionalValueNames", "IsCommonConfig");
            // Required names map element=registry name; optional names are written under the
            // element's own name.
            database.AddRow("ProcessConnectionConfig", "[CONFIGFOLDER]connections.xml", "Connections", "Component", "url=Url,user=User", "type,missing", isCommonConfig);
            database.AddTable("Registry", "Registry", "Root", "Key", "Name", "Value", "Component_");
            var session = new Session(database, null);
            // The trailing separator is needed because ConfigPath appends "connections.xml"
            // directly after the property.
            session["CONFIGFOLDER"] = this.folder + Path.DirectorySeparatorChar;
            return session;
        }

        private static List<string> RegistryRows(Session session)
        {
            var rows = new List<string>();
            using (var view = session.Database.OpenView("select `Root`, `Key`, `Name`, `Value`, `Component_` from `Registry`"))
            {
                view.Execute();
                for (var record = view.Fetch(); record != null; record = view.Fetch())
                {
                    // Record fields are numbered from 1.
                    rows.Add(string.Join("|", record.GetString(1), record.GetString(2), record.GetString(3), record.GetString(4), record.GetString(5)));
                }
            }

            return rows;
        }
    }
}
