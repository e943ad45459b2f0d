/*
 * Downloads an installer bundle from a URL into a per-instance temp folder, runs it, and then
 * either restarts Windows or starts a follow-up application. StartUpdate hands the work to a
 * progress reporter, which runs the async or the blocking update path depending on
 * IsAsyncSupported. With no reporter, StartUpdate runs the blocking path itself. Progress, errors
 * and prompts flow back through the reporter, and every call to it is null-conditional, so quiet
 * mode without a reporter runs with no UI. Dispose releases the reporter and deletes the temp
 * folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    public class UpdateManager : MarshalByRefObject, IDisposable
    {
        private readonly UpdateParameters parameters;
        /// <summary>
        /// A new GUID per instance gives each update its own folder under the user's temp path,
        /// which Dispose deletes with everything in it.
        /// </summary>
        private readonly string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private IProgressReporter progressReporter;
        private readonly string localInstallationPath;
        /// <summary>
        /// Set when the bundle reports a reboot initiated or required, so StartLaunchApplication
        /// does not start the application before the reboot.
        /// </summary>
        private bool skipApplicationStartup;

        /// <summary>
        /// Returning null gives this remoted object an unlimited lease, so it is not disconnected
        /// while a long download or install runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public UpdateManager(UpdateParameters parameters, IProgressReporter progressReporter)
        {
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            this.parameters = parameters;

            if (!Directory.Exists(this.tempFolder))
            {
                Directory.CreateDirectory(this.tempFolder);
            }

            // The installer keeps the file name from the URL path, so a URL ending in
            // /files/setup.exe is saved as setup.exe in the temp folder.
            this.localInstallationPath = Path.Combine(this.tempFolder, Path.GetFileName(parameters.InstallationUrl.AbsolutePath));

            InitializeReporter(progressReporter);
        }

        public UpdateManager(UpdateParameters parameters)
            : this(parameters, progressReporter: null)
        {
        }

        private void InitializeReporter(IProgressReporter progressReporter)
        {
            // A missing reporter falls back to the window only outside quiet mode; in quiet mode
            // it stays null and every reporter call is skipped.
            if (progressReporter == null && !parameters.QuietMode)
            {
                this.progressReporter = new ProgressForm();
            }
            else
            {
                this.progressReporter = progressReporter;
            }

            if (this.progressReporter != null)
            {
                this.progressReporter.ApplicationName = parameters.ApplicationName;
            }
        }

        /// <summary>
        /// Performs application update.
        /// </summary>
        public void StartUpdate()
        {
            // If the progress reporter is not defined, show interactive form
            if (this.progressReporter != null)
            {
                // Picks the routine that matches the reporter: the window starts the async one
                // from its load handler, and the console reporter runs the blocking one inside
                // Show.
                var updateAction = this.progressReporter.IsAsyncSupported ? new Action(this.PerformUpdateAsync) : new Action(this.PerformUpdate);

                Logger.WriteInformation("Showing progress reporter...");

                this.progressReporter.Show(updateAction);
            }
            else
            {
                // With no reporter the update runs on the calling thread, and its exceptions reach
                // the caller.
                this.PerformUpdate();
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The window reporter is a Form and so is released here; the console reporter is
                // not disposable and is left alone.
                if (this.progressReporter is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                // An IOException while deleting the folder, such as the installer file still being
                // in use, is ignored so disposal completes.
                try
                {
                    if (Directory.Exists(this.tempFolder))
                    {
                        Directory.Delete(this.tempFolder, recursive: true);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Because this is async void, the caller gets control back at the first await. Every
        /// exception is caught here and turned into the update-failed message, and the reporter is
        /// closed in every case.
        /// </summary>
        private async void PerformUpdateAsync()
        {
            try
            {
                await this.DownloadInstallation().ConfigureAwait(false);
                this.InstallUpdate();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
                this.progressReporter?.DisplayMessage(Strings.UpdateFailed);
            }
            finally
            {
                this.progressReporter?.Close();
            }
        }

        private void PerformUpdate()
        {
            // Blocks until the download ends; there is no catch here, so an exception from
            // download or install propagates and Close is not reached.
            this.DownloadInstallation().GetAwaiter().GetResult();
            this.InstallUpdate();

            this.progressReporter?.Close();
        }

        private void InstallUpdate()
        {
            if (this.Install())
            {
                this.StartLaunchApplication();
            }
        }

        private async Task DownloadInstallation()
        {
            using (var webClient = new WebClient())
            {
                // These handlers feed download progress to the reporter and report the outcome,
                // including any error, when the download ends.
                webClient.DownloadProgressChanged += this.WebClientDownloadProgressChanged;
                webClient.DownloadFileCompleted += this.WebClientDownloadFileCompleted;

                try
                {
                    Logger.WriteInformation("Downloading installation...");

                    // A WebException is swallowed here because the completed handler reports the
                    // error; Install's file check then decides whether to continue.
                    await webClient.DownloadFileTaskAsync(this.parameters.InstallationUrl, this.localInstallationPath).ConfigureAwait(false);
                }
                catch (WebException)
                {
                }
            }
        }

        private void WebClientDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.LogException(e.Error);
                this.progressReporter?.DisplayMessage(string.Format(CultureInfo.CurrentCulture, Strings.DownloadErrorOccurred, e.Error.Message));
            }
            else
            {
                // A successful download is reported as 100 percent under the download-complete
                // status.
                this.progressReporter?.Report(new ProgressStatus(Strings.StatusDownloadComplete, 100));

                Logger.WriteInformation("Download complete.");
            }
        }

        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.progressReporter?.Report(new ProgressStatus(Strings.StatusDownloading, e.ProgressPercentage));
        }

        /// <returns><c>true</c> installation successful; <c>false</c> otherwise.</returns>
        private bool Install()
        {
            // Reached when the download produced no file; returning false stops the application
            // launch.
            if (!File.Exists(this.localInstallationPath))
            {
                Logger.WriteError("Installation wasn't found at the expected path: " + this.localInstallationPath);

                this.progressReporter?.DisplayMessage(string.Format(CultureInfo.CurrentCulture, Strings.UpdateFileNotFound));

                return false;
            }

            Logger.WriteInformation("Starting update installation...");

            var runner = new BundleRunner(this.localInstallationPath);
            // Keeps the bundle from restarting on its own; any restart is handled below according
            // to the exit code.
            runner.SuppressRestart = true;
            runner.ErrorOccurred += new EventHandler<BundleErrorEventArgs>(this.RunnerErrorOccurred);
            runner.ProgressChanged += new EventHandler<BundleProgressEventArgs>(this.RunnerProgressChanged);
            var result = runner.Run();
            // Called before the exit code is examined, so the window restores its normal cursor
            // before any result prompt.
            this.progressReporter?.OnUpdateCompleted();

            switch (result)
            {
                case 0:
                    Logger.WriteInformation("Update installed successfully.");

                    break;

                // Per the log text, a reboot is already under way, so only the application launch
                // is skipped.
                case (int)NativeConstants.ERROR_SUCCESS_REBOOT_INITIATED:
                    Logger.WriteInformation("Update installed successfully. A reboot has been initiated.");
                    this.skipApplicationStartup = true;

                    break;

                case (int)NativeConstants.ERROR_SUCCESS_REBOOT_REQUIRED:
                    Logger.WriteInformation("Updated installed successfully. A reboot is required.");
                    this.skipApplicationStartup = true;

                    // If we are in silent mode, always reboot
                    var reboot = this.progressReporter?.DisplayYesNoMessage(string.Format(CultureInfo.CurrentCulture, Strings.UpdateInstalledRestartRequired, this.parameters.ApplicationName)) ?? true;

                    // A failed restart is logged and shown, but it still counts as a successful
                    // install, so Install returns true and the launch stays skipped.
                    if (reboot)
                    {
                        try
                        {
                            RestartWindows();
                        }
                        catch (System.ComponentModel.Win32Exception exception)
                        {
                            Logger.LogException(exception);
                            this.progressReporter?.DisplayMessage(Strings.ErrorOccurredTryingToRestart);
                        }
                    }

                    break;

                // Any other exit code is a failure: the user is told, the code is logged, and
                // returning false prevents the launch.
                default:
                    this.progressReporter?.DisplayMessage(Strings.UpdateFailed);
                    Logger.WriteError("Unsuccessful exit code from installation bundle. Exit code: " + result.ToString(CultureInfo.InvariantCulture));
                    return false;
            }

            return true;
        }

        private void StartLaunchApplication()
        {
            // Both a pending reboot and an empty launch path skip the launch; null launch
            // parameters become an empty argument string.
            if (!this.skipApplicationStartup && !string.IsNullOrEmpty(this.parameters.LaunchApplicationPath))
            {
                Logger.WriteInformation("Starting launch application...");

                // Disposing the returned Process releases this side's handle without stopping the
                // started application.
                using (Process.Start(this.parameters.LaunchApplicationPath, this.parameters.LaunchApplicationParameters ?? string.Empty))
                {
                }
            }
        }

        private void RunnerProgressChanged(object sender, ElvaVio.OfficeConnect.Windows.ProductUpdate.BundleProgressEventArgs e)
        {
            // Install progress goes to the same reporter as the download progress, with the
            // installing status text.
            this.progressReporter?.Report(new ProgressStatus(Strings.StatusInstalling, e.ProgressPercentage));
        }

        private void RunnerErrorOccurred(object sender, BundleErrorEventArgs e)
        {
            // Errors raised during the bundle run are only shown and logged here; the final
            // outcome is decided by the exit code in Install.
            this.progressReporter?.DisplayMessage(string.Format(CultureInfo.CurrentCulture, Strings.UpdateErrorOccurred, e.Message));

            Logger.WriteError("An error occurred during installation. Code: " + e.Code.ToString(CultureInfo.InvariantCulture) + ", Message: " + e.Message);
        }

        /// <summary>
        /// Logs off the current user, and then shuts down and restarts the computer.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception">There was an operating system error.</exception>
        private static void RestartWindows()
        {
            // Get a handle to the current process.
            var currentProcess = Process.GetCurrentProcess().Handle;

            // Zero marks the token as not opened, so the finally block closes it only if
            // OpenProcessToken set it.
            IntPtr currentAccessToken = IntPtr.Zero;

            try
            {
                // Get the current process token handle so that the token privileges can be adjusted.
                if (!NativeMethods.OpenProcessToken(currentProcess, NativeConstants.TOKEN_ADJUST_PRIVILEGES | NativeConstants.TOKEN_QUERY, out currentAccessToken))
                {
                    // Each failing step throws a Win32Exception carrying the last Win32 error,
                    // which Install catches, logs and shows.
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Unable to obtain process token handle.");
                }

                var adjustedPrivileges = default(TOKEN_PRIVILEGES);
                // Exactly one privilege entry, the shutdown privilege, is enabled; its LUID is
                // filled in by the lookup below.
                adjustedPrivileges.PrivilegeCount = 1;
                adjustedPrivileges.Privileges = new LUID_AND_ATTRIBUTES[1];
                adjustedPrivileges.Privileges[0].Attributes = NativeConstants.TOKEN_PRIVILEGES_SE_PRIVILEGE_ENABLED;

                // Get the locally unique identifier (LUID) used on this system to represent the privilege value.
                if (!NativeMethods.LookupPrivilegeValue(null, NativeConstants.SE_SHUTDOWN_NAME, out adjustedPrivileges.Privileges[0].Luid))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Shutdown privilege lookup failed.");
                }

                // Apply the system reboot privilege to the process token
                if (!NativeMethods.AdjustTokenPrivileges(currentAccessToken, false, ref adjustedPrivileges, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Token privilege adjustment failed.");
                }

                // Call Windows API to perform a system restart.
                if (!NativeMethods.ExitWindowsEx(ExitWindows.EWX_REBOOT, ShutdownReason.SHTDN_REASON_MAJOR_APPLICATION | ShutdownReason.SHTDN_REASON_MINOR_INSTALLATION | ShutdownReason.SHTDN_REASON_FLAG_PLANNED))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "System reboot failed.");
                }
            }
            finally
            {
                // Close the token handle if it's still defined.
                if (currentAccessToken != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(currentAccessToken);
                }
            }
        }
    }
}
