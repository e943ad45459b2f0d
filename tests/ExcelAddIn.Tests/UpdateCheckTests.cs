using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CrossfireDesigner;
using ElvaVio.OfficeConnect.Common.Configuration;
using OfficeStandIn.Excel;
using Xunit;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// The check for update from the ribbon's help menu, on the Excel stand-in with the Mock adapter.
    /// </summary>
    [Collection("Excel")]
    public class UpdateCheckTests : IDisposable
    {
        private readonly ExcelAddIn addIn;
        private readonly string folder = ConfigurationInfo.Instance.ProductUpdateUrl.LocalPath;

        public UpdateCheckTests(ExcelAddIn addIn)
        {
            this.addIn = addIn;
            Directory.CreateDirectory(folder);
        }

        private ThisAddIn AddIn => (ThisAddIn)addIn.Host.AddIn;

        public void Dispose()
        {
            File.Delete(Path.Combine(folder, "updateInfo.xml"));
            if (AddIn.ApplicationViewModel.ApplicationSession.IsLoggedIn)
            {
                addIn.Press("UserLoginButton");
            }
        }

        [Fact]
        public void CheckForUpdateReadsTheUpdateInfoFromTheConfiguredFolder()
        {
            WriteUpdateInfo("0.0.0.1");
            addIn.LogOn();

            // The folder offers an older version than the one running: the user is told so.
            Assert.Contains("no update available", Assert.Single(addIn.Perform("UpdateButton")));
        }

        [Fact]
        public void ANewerVersionAcceptedClosesExcelAndRunsTheUpdateLauncher()
        {
            string bundle = Path.Combine(folder, "OfficeConnectSetup.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallerBundle.exe"), bundle, true);
            WriteUpdateInfo("99.0.0.0");
            string[] launchers = LauncherFolders();
            try
            {
                addIn.LogOn();

                // The user answers Yes to the offer: Excel is closed for the installer.
                Assert.Contains("available", Assert.Single(addIn.Perform("UpdateButton", f => DesignSteps.Click(f, "Yes"))));
                Assert.Equal(0, addIn.Application.Workbooks.Count);

                // The launcher, copied to a folder of its own, downloads the bundle, runs it and starts Excel again.
                string log = Path.Combine(LauncherFolders().Except(launchers).Single(), "UpdateLauncher.log");
                for (int i = 0; i < 600 && !(File.Exists(log) && File.ReadAllText(log).Contains("Starting launch application")); i++)
                {
                    Thread.Sleep(100);
                }

                string text = File.ReadAllText(log);
                Assert.Contains("/INSTALLATIONURL:" + new Uri(bundle), text);
                Assert.Contains("/LAUNCHAPPLICATIONPATH:" + Process.GetCurrentProcess().MainModule.FileName, text);
                Assert.Contains("Update installed successfully.", text);
                Assert.Contains("Starting launch application", text);
            }
            finally
            {
                File.Delete(bundle);
                if (addIn.Application.Workbooks.Count == 0)
                {
                    // Excel as it is started again.
                    ((ExcelWorkbooks)addIn.Application.Workbooks).Add();
                }
            }
        }

        private void WriteUpdateInfo(string version)
        {
            File.WriteAllText(Path.Combine(folder, "updateInfo.xml"),
                "<updateInfo><version>" + version + "</version><userPackageRelativeLocation>OfficeConnectSetup.exe</userPackageRelativeLocation>" +
                "<machinePackageRelativeLocation>OfficeConnectSetup.exe</machinePackageRelativeLocation><allowedPostponement>0</allowedPostponement>" +
                "<maxPostponement>0</maxPostponement><releaseDate>2020-01-01T00:00:00Z</releaseDate></updateInfo>");
        }

        /// <summary>The folders that 019's ProductUpdater copied the launcher to.</summary>
        private static string[] LauncherFolders()
        {
            return Directory.GetDirectories(Path.GetTempPath()).Where(d => File.Exists(Path.Combine(d, "UpdateLauncher.exe"))).ToArray();
        }
    }
}
