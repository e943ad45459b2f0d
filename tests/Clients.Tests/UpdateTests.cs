namespace Clients.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Windows.ProductUpdate;
    using Xunit;

    /// <summary>
    /// Each test gets its own temporary folder. Dispose deletes it and clears the exit-code
    /// environment variable, so one theory case cannot hand its code to the next.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps parallel or leftover runs from sharing a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "UpdateTests-" + Guid.NewGuid().ToString("N"));

        public UpdateTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            // Environment variables are process-wide, so the value is cleared here rather than
            // left for later tests.
            Environment.SetEnvironmentVariable("INSTALLER_BUNDLE_EXIT_CODE", null);
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void ParametersAreReadFromTheLauncherArguments()
        {
            var launchPath = Path.Combine(this.folder, "app.exe");
            File.WriteAllText(launchPath, string.Empty);

            // Switch names match in any case ("/installationurl"). The value is everything after
            // the switch's colon, so the URL's own colon and the quoted file name survive intact.
            // "/silent" takes no value and sets QuietMode.
            var parameters = UpdateParameters.FromArray(new[]
            {
                "/APPLICATIONNAME:Office Connect",
                "/installationurl:http://localhost:8090/updates/setup.exe",
                "/ASSEMBLYFOLDERPATH:" + this.folder,
                "/LAUNCHAPPLICATIONPATH:" + launchPath,
                "/LAUNCHAPPLICATIONPARAMETERS:-open \"a b.xlsx\"",
                "/silent",
            });

            Assert.Equal("Office Connect", parameters.ApplicationName);
            Assert.Equal(new Uri("http://localhost:8090/updates/setup.exe"), parameters.InstallationUrl);
            Assert.Equal(this.folder, parameters.AssemblyFolderPath);
            Assert.Equal(launchPath, parameters.LaunchApplicationPath);
            Assert.Equal("-open \"a b.xlsx\"", parameters.LaunchApplicationParameters);
            Assert.True(parameters.QuietMode);
        }

        [Fact]
        public void ParametersWithoutApplicationNameAreRefused()
        {
            // ApplicationName is required, and its absence is refused even when the other switches
            // are valid.
            Assert.Throws<UpdaterArgumentException>(() => UpdateParameters.FromArray(new[]
            {
                "/INSTALLATIONURL:http://localhost:8090/updates/setup.exe",
                "/ASSEMBLYFOLDERPATH:" + this.folder,
            }));
        }

        /// <summary>
        /// Expected outcomes per exit code: 0 relaunches the application, 3010 asks exactly one
        /// restart question, 1641 does neither, and 1603 reports a message containing the code.
        /// </summary>
        [Theory]
        [InlineData(0, true, false, false)]
        [InlineData(3010, false, true, false)]
        [InlineData(1641, false, false, false)]
        [InlineData(1603, false, false, true)]
        public void UpdateRunsTheDownloadedBundleAndActsOnItsExitCode(int exitCode, bool relaunched, bool restartAsked, bool failed)
        {
            // The update location is a folder holding the bundle; the application to start again is a script
            // that leaves a mark.
            var bundle = Path.Combine(this.folder, "Setup.exe");
            // The only per-case input given to the copied bundle is the environment variable set
            // below.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallerBundle.exe"), bundle);
            var mark = Path.Combine(this.folder, "relaunched");
            var launchScript = Path.Combine(this.folder, "relaunch.sh");
            // The relaunch target is a shell script that creates the mark file, so a relaunch can
            // be observed from outside.
            File.WriteAllText(launchScript, "#!/bin/sh\ntouch \"" + mark + "\"\n");
            // The script needs the execute bit before it can be started. The wait makes sure chmod
            // has finished before the update runs.
            using (var chmod = Process.Start("chmod", "+x \"" + launchScript + "\""))
            {
                chmod.WaitForExit();
            }

            var parameters = new UpdateParameters
            {
                ApplicationName = "Office Connect",
                InstallationUrl = new Uri(bundle),
                AssemblyFolderPath = this.folder,
                LaunchApplicationPath = launchScript,
            };
            var reporter = new RecordingReporter();
            // This is set before StartUpdate so the bundle process started by the update inherits
            // it.
            Environment.SetEnvironmentVariable("INSTALLER_BUNDLE_EXIT_CODE", exitCode.ToString());

            using (var manager = new UpdateManager(parameters, reporter))
            {
                manager.StartUpdate();
            }

            // Progress must reach 100 in every case, including a failed install.
            Assert.Contains(100, reporter.Progress);
            Assert.Equal(restartAsked, reporter.Questions.Count == 1);
            Assert.Equal(failed, reporter.Messages.Exists(m => m.Contains("1603")));
            // The relaunch runs in another process, so its mark is polled for instead of checked
            // once.
            Assert.Equal(relaunched, WaitForFile(mark));
        }

        /// <summary>
        /// Polls for up to about 3 seconds (30 × 100 ms). A case that expects no relaunch always
        /// waits the full time.
        /// </summary>
        private static bool WaitForFile(string path)
        {
            for (var i = 0; i < 30 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }

            return File.Exists(path);
        }

        /// <summary>
        /// Records every callback so the assertions can inspect it after StartUpdate returns.
        /// </summary>
        private sealed class RecordingReporter : IProgressReporter
        {
            public List<int> Progress { get; } = new List<int>();

            public List<string> Messages { get; } = new List<string>();

            public List<string> Questions { get; } = new List<string>();

            public string ApplicationName { get; set; }

            public bool IsAsyncSupported => false;

            public void Close()
            {
            }

            public void DisplayMessage(string text) => this.Messages.Add(text);

            // Never restart the machine the tests run on.
            public bool DisplayYesNoMessage(string text)
            {
                this.Questions.Add(text);
                return false;
            }

            public void OnUpdateCompleted()
            {
            }

            public void Report(ProgressStatus value) => this.Progress.Add(value.ProgressPercentage);

            /// <summary>
            /// Runs the update on the calling thread, so StartUpdate has finished before the test
            /// asserts.
            /// </summary>
            public void Show(Action startUpdate) => startUpdate();
        }
    }
}
