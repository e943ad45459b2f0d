using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common.Configuration;
using Microsoft.Win32;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// The connections the user keeps in connections.config, merged with those an installer seeds
    /// under a Connections registry key (here a test key under HKCU).
    /// </summary>
    [Collection("Registry")]
    public sealed class ConnectionConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own file and key and
        /// sees no other test's connections.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "connections-" + Guid.NewGuid().ToString("N") + ".config");
        private readonly string keyPath = @"SOFTWARE\ElvaVio\Tests\" + Guid.NewGuid().ToString("N") + @"\Connections";

        public void Dispose()
        {
            File.Delete(file);
            // Mono's DeleteSubKeyTree fails on nested keys, so the tree is removed key by key; Mono
            // may still be writing a key's values, so removal is best effort.
            try
            {
                // The parent of Connections is the per-test GUID key. Removing it leaves nothing
                // of the test behind.
                DeleteTree(Registry.CurrentUser, Path.GetDirectoryName(keyPath));
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
            }
        }

        private static void DeleteTree(RegistryKey parent, string name)
        {
            using (RegistryKey key = parent.OpenSubKey(name, true))
            {
                if (key == null)
                    return;
                // Children go first because DeleteSubKey refuses a key that still has subkeys.
                foreach (string child in key.GetSubKeyNames())
                    DeleteTree(key, child);
            }

            // The key was closed by the using block above before its parent deletes it. A key that
            // is already gone is not an error.
            parent.DeleteSubKey(name, false);
        }

        private void SaveUserConnection(string name, string url)
        {
            var connections = new ConnectionInfoCollection();
            connections.Add(new ConnectionInfo(name, new ConnectionPropertyCollection { new ConnectionProperty("DataSourceUri", url) }));
            new XmlFileConnectionConfigurationStore(file).SaveConnections(connections);
        }

        // Seeded connections are named after their registry keys; the name is lower case because
        // Mono's registry gives key names back in lower case.
        private void Seed(DateTime lastUpdated, bool removeUnmanaged)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                // These are stored as current-culture text. The tests pass times an hour ahead or
                // a year back, so the comparison with the user's file is never close.
                key.SetValue(RegistryConnectionConfigurationStore.LastUpdatedValueName, lastUpdated.ToString(CultureInfo.CurrentCulture));
                key.SetValue(RegistryConnectionConfigurationStore.RemoveUnmanagedValueName, removeUnmanaged.ToString());
                using (RegistryKey seeded = key.CreateSubKey("seeded"))
                {
                    seeded.SetValue("DataSourceUri", "http://localhost:8081/seeded/");
                }

                using (RegistryKey common = key.CreateSubKey(RegistryConnectionConfigurationStore.CommonPropertiesKeyName))
                {
                    common.SetValue("Region", "north");
                }
            }
        }

        private ConnectionInfoCollection Load()
        {
            return new ConnectionConfiguration(
                new XmlFileConnectionConfigurationStore(file),
                new RegistryConnectionConfigurationStore(keyPath)).LoadConnections();
        }

        [Fact]
        public void NewerSeededConnectionsAreMergedIntoTheUsersFileAndSaved()
        {
            SaveUserConnection("Mine", "http://localhost:8081/mine/");
            // One hour ahead makes the seed newer than the file just written, so it is merged.
            Seed(DateTime.Now.AddHours(1), removeUnmanaged: false);

            ConnectionInfoCollection loaded = Load();

            Assert.Equal(new[] { "Mine", "seeded" }, loaded.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new Uri("http://localhost:8081/seeded/"), loaded.Single(c => c.Name == "seeded").DataSourceUri);

            // The merged list was written back, so the file alone now holds both.
            ConnectionInfoCollection persisted = new XmlFileConnectionConfigurationStore(file).LoadConnections();
            Assert.Equal(new[] { "Mine", "seeded" }, persisted.Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void SeededConnectionsCanRemoveTheUsersOwnConnections()
        {
            SaveUserConnection("Mine", "http://localhost:8081/mine/");
            // With RemoveUnmanaged set, connections that were not seeded are dropped.
            Seed(DateTime.Now.AddHours(1), removeUnmanaged: true);

            Assert.Equal(new[] { "seeded" }, Load().Select(c => c.Name));
        }

        [Fact]
        public void SeededConnectionsOlderThanTheUsersFileAreIgnored()
        {
            SaveUserConnection("Mine", "http://localhost:8081/mine/");
            // A seed a year old is older than the user's file, so even its RemoveUnmanaged flag
            // has no effect.
            Seed(DateTime.Now.AddYears(-1), removeUnmanaged: true);

            Assert.Equal(new[] { "Mine" }, Load().Select(c => c.Name));
        }

        [Fact]
        public void WithoutAUserFileTheSeededConnectionsAreTakenAsTheyAre()
        {
            Seed(DateTime.Now.AddYears(-1), removeUnmanaged: false);

            ConnectionInfoCollection loaded = Load();

            Assert.Equal(new[] { "seeded" }, loaded.Select(c => c.Name));
            Assert.Equal("north", loaded.GetCommonProperty("Region").Value);
            Assert.True(File.Exists(file));
        }
    }
}
