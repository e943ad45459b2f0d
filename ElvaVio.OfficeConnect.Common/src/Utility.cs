/*
 * Applies the trace level stored in the application registry to the logger, and counts processes
 * in the current session: Office processes whose main window title contains a given text, and
 * other running instances of the current executable, optionally killing instances of it that have
 * already exited. The Office process names are resolved once, when the class is first used.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using ElvaVio.Common;
    using System.Linq;

    /// <summary>
    /// The Utility class provides any utility specific method.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Names are executable file names without extension, e.g. app.exe becomes app, matching
        /// the form Process.ProcessName reports. Being set in the static initializer, a failure
        /// here surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        private static readonly string excelProcessName = Path.GetFileNameWithoutExtension(OfficeHelper.GetApplicationInfo(OfficeAppType.Excel).ExecutableName);
        private static readonly string wordProcessName = Path.GetFileNameWithoutExtension(OfficeHelper.GetApplicationInfo(OfficeAppType.Word).ExecutableName);
        private static readonly string powerPointProcessName = Path.GetFileNameWithoutExtension(OfficeHelper.GetApplicationInfo(OfficeAppType.PowerPoint).ExecutableName);

        public static void SetTraceLevel()
        {
            string level = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.TraceLevel);

            // Parse TraceLevel settings if invalid configuration value is passed then default trace level will be level off
            SourceLevels sourceLevel;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings; an
            // unparseable value or Off leaves the logger's level unchanged, so Warning sets
            // SourceLevels.Warning while warning does nothing.
            if (Enum.TryParse(level, out sourceLevel) && sourceLevel != SourceLevels.Off)
            {
                Logger.SetTraceLevel(sourceLevel);
            }
        }

        public static ApplicationProcessInfo CheckRunningProcessInformation(string windowTitleContains)
        {
            // Passes false, so this overload never kills exited processes.
            return Utility.CheckRunningProcessInformation(windowTitleContains, false);
        }

        public static ApplicationProcessInfo CheckRunningProcessInformation(string windowTitleContains, bool killExitedCurrentProcesses)
        {
            Process currentProcess = Process.GetCurrentProcess();
            var currentProcessName = currentProcess.ProcessName;

            var excelWorkbooksCount = 0;
            var wordDocumentsCount = 0;
            var powerPointPresentationsCount = 0;
            var coolLinkProcessesCount = 0;

            foreach (var process in Process.GetProcesses().Where(p => p.SessionId == currentProcess.SessionId && !(p.Id == currentProcess.Id)))
            {
                // Title matching is a case-sensitive Contains and a null argument throws; name
                // matching below ignores case. An instance of the current executable whose title
                // matches falls in this branch and is counted nowhere.
                if (process.MainWindowTitle.Contains(windowTitleContains))
                {
                    if (process.ProcessName.Equals(excelProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        excelWorkbooksCount++;
                    }
                    else if (process.ProcessName.Equals(wordProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        wordDocumentsCount++;
                    }
                    else if (process.ProcessName.Equals(powerPointProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        powerPointPresentationsCount++;
                    }
                }
                else if (process.ProcessName.Equals(currentProcessName, StringComparison.OrdinalIgnoreCase))
                {
                    // Only instances still running are counted; exited ones are killed only when
                    // killExitedCurrentProcesses is set, and kill failures are logged rather than
                    // thrown.
                    if (!process.HasExited)
                    {
                        coolLinkProcessesCount++;
                    }
                    else if (killExitedCurrentProcesses)
                    {
                        // Kill cool link processes that has exited
                        try
                        {
                            process.Kill();
                        }
                        catch (InvalidOperationException ex)
                        {
                            Logger.LogException(ex, "Unable to kill process: " + process.ProcessName);
                        }
                        catch (Win32Exception ex)
                        {
                            Logger.LogException(ex, "Unable to kill process: " + process.ProcessName);
                        }
                    }
                }
            }

            return new ApplicationProcessInfo(excelWorkbooksCount, wordDocumentsCount, powerPointPresentationsCount, coolLinkProcessesCount);
        }
    }
}
