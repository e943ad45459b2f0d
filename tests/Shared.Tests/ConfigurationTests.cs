using System;
using System.IO;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Common.Settings;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which these need because they
    /// share the same registry values.
    /// </summary>
    [Collection("Registry")]
    public class ConfigurationTests
    {
        [Fact]
        public void ConfigurationInfo_ReadsTheAppSettings_AndTheRegistryOverridesThem()
        {
            // The values are deleted before reading, so a value left by an earlier run cannot show
            // up as an override.
            ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.DataAdapterId);
            ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.UpdateUrl);
            try
            {
                var fromFile = new ConfigurationInfo(new ApplicationConfiguration(), new RegistryConfiguration());
                // With no registry values set, 1 and the update URL come from the test project's
                // app settings.
                Assert.Equal(1, fromFile.DataAdapterId);
                Assert.False(fromFile.IsDataAdapterIdOverride);
                Assert.Equal(new Uri("http://localhost:8080/updates/"), fromFile.ProductUpdateUrl);
                Assert.False(fromFile.HasProductUpdateUrlOverride);
                Assert.Equal(BuildVariant.None, fromFile.BuildVariant);

                // The registry values set here must win over the app settings and be flagged as
                // overrides.
                ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.DataAdapterId, 2);
                ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.UpdateUrl, "http://localhost:8090/other/");

                var overridden = new ConfigurationInfo(new ApplicationConfiguration(), new RegistryConfiguration());
                Assert.Equal(2, overridden.DataAdapterId);
                Assert.True(overridden.IsDataAdapterIdOverride);
                Assert.Equal(new Uri("http://localhost:8090/other/"), overridden.ProductUpdateUrl);
                Assert.True(overridden.HasProductUpdateUrlOverride);
            }
            finally
            {
                // Removed again so that later tests in the collection see the app settings alone.
                ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.DataAdapterId);
                ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.UpdateUrl);
            }
        }

        [Fact]
        public void ApplicationRegistry_KeepsUpdateEntriesUnderTheVariantsInstallKey()
        {
            ApplicationRegistry.Initialize(ProductIdentity.Reporting, "Tests");
            try
            {
                ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.UpdateCheckInterval, 90);
                ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.TraceLevel, 4);

                Assert.Equal(90, ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.UpdateCheckInterval));
                Assert.Equal(90, ElvaVio.Common.RegistryUtility.GetIntValue(@"Software\ElvaVio\OfficeConnect\Tests", ApplicationRegistry.Entry.UpdateCheckInterval));
                // An int value reads back as its text: 4 gives "4".
                Assert.Equal("4", ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.TraceLevel));
                // A missing entry yields the default that the caller passes.
                Assert.Equal(7, ApplicationRegistry.GetIntValue("NoSuchEntry", 7));
            }
            finally
            {
                // The variant's key goes as a whole tree. Initializing again without a variant
                // leaves later tests on the default key.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\ElvaVio\OfficeConnect\Tests", false);
                ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.TraceLevel);
                ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            }
        }

        [Fact]
        public void SharedSettings_AreSavedToTheSharedFileAndReadBack()
        {
            string file = Path.Combine(ProductInfo.SharedDataFolder, SharedSettingsProvider.ConfigFileName);
            // The shared file lives outside the test. Its content is put back afterwards, or the
            // file is deleted if there was none.
            string backup = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                var id = Guid.NewGuid();
                var settings = new SharedSettings { LastConnectionId = id, BrowserSizes = new WebBrowserSizeCollection() };
                settings.BrowserSizes.Add(new WebBrowserSize(new Uri("http://localhost:8081/login"), 640, 480));
                settings.Save();

                // A new instance has only the saved file to read from, so this proves the values
                // round-trip.
                var reread = new SharedSettings();
                Assert.Equal(id, reread.LastConnectionId);
                // Browser sizes are looked up by their URI.
                Assert.Equal(480, reread.BrowserSizes[new Uri("http://localhost:8081/login")].Height);
            }
            finally
            {
                if (backup == null)
                    File.Delete(file);
                else
                    File.WriteAllText(file, backup);
            }
        }
    }
}
