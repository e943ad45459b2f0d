/*
 * Copies preferences from an XML workspace file in the application data folder into the settings
 * store behind SettingsProxy, and can delete that file. The file is named Settings.xml unless
 * SetMyWorkspaceFileNamePrefix has set a name, which affects only later calls to CopySettings and
 * DeleteSettings. The instance CopySettings deserializes the file into MyWorkspace and hands it to
 * the static overloads, which assign each SystemPreferences value to SettingsProxy. It saves only
 * when they report success. A single lazily created instance is shared through TheMgr.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using Jalvono.MAX.Crossfire.Data;
using System.IO;

namespace Jalvono.MAX.Crossfire.Managers
{
    /// <summary>
    /// WorkspaceManager manages the settings file.
    /// </summary>
    public class WorkspaceManager : IWorkspaceManager
    {
        /// <summary>
        /// Set by SetMyWorkspaceFileNamePrefix and used as the whole file name under the folder.
        /// Null falls back to Settings.xml.
        /// </summary>
        private string workSpaceFileName;

        private string GetWorkSpaceFilePath()
        {
            return Path.Combine(ProductInfo.ApplicationDataFolder, workSpaceFileName ?? "Settings.xml");
        }

        #region Singleton Properties/Methods
        /// <summary>
        /// Lazy&lt;T&gt; with a factory defaults to a thread-safe mode, so concurrent first reads
        /// of TheMgr still build only one instance.
        /// </summary>
        private static readonly Lazy<WorkspaceManager> theMgr = new Lazy<WorkspaceManager>(() =>
        {
            return new WorkspaceManager();
        });

        public static WorkspaceManager TheMgr
        {
            get
            {
                return theMgr.Value;
            }
        }
        #endregion

        internal WorkspaceManager() { }

        /// <summary>
        /// Copies the settings from the workspace settings file to the new settings file.
        /// </summary>
        public void CopySettings()
        {
            var path = GetWorkSpaceFilePath();
            // Copies only when no settings file exists yet, so settings already present are never
            // overwritten by the workspace file.
            var hasNewSetting = !SettingsProxy.DoesSettingsFileExist();
            if (File.Exists(path) && hasNewSetting)
            {
                using (XmlTextReader reader = new XmlTextReader(path))
                {
                    // A document that contains a DTD is refused and makes reading fail, and the
                    // catches below handle that failure.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    MyWorkspace sourceWorkspace = null;
                    try
                    {
                        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(MyWorkspace));
                        sourceWorkspace = serializer.Deserialize(reader) as MyWorkspace;
                    }
                    catch (XmlException ex)
                    {
                        Logger.LogException(ex, "Copying settings to the new settings file failed.");
                        return;
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger.LogException(ex, "Copying settings to the new settings file failed.");
                        return;
                    }

                    // The as cast yields null for another root type, and CopySettings then returns
                    // false, so Save is skipped.
                    if (CopySettings(sourceWorkspace))
                    {
                        SettingsProxy.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the settings from the MyWorkspace object to the Settings file.
        /// </summary>
        /// <param name="workspace">The workspace to copy from.</param>
        /// <returns>True if the settings were copied, false otherwise.</returns>
        internal static bool CopySettings(MyWorkspace workspace)
        {
            // A null workspace reports false, so the caller does not save.
            if (workspace == null)
                return false;

            return CopySettings(workspace.MySystemPreferences);
        }

        /// <summary>
        /// Copies the settings from the SystemPreferences object to the Settings file.
        /// </summary>
        /// <param name="preferences">The preferences  to copy from.</param>
        /// <returns>True if the preferences were copied, false otherwise.</returns>
        internal static bool CopySettings(SystemPreferences preferences)
        {
            if (preferences == null)
                return false;

            //Make sure we're copying the values to the Settings file.
            SettingsProxy.DefaultInitialDirectory = preferences.DefaultLocalLibraryDirectory;
            // Each assignment goes straight to SettingsProxy, and nothing is persisted until
            // SettingsProxy.Save is called, as the instance CopySettings does after a true result.
            SettingsProxy.DisplayZeroForNoDataDefault = preferences.DisplayZeroForNoDataDefault;
            SettingsProxy.ElementCellsFillColor = preferences.MyColorPreferences.ExcelMetaDataColor;
            SettingsProxy.LabelCellsFillColor = preferences.MyColorPreferences.ExcelLabelColor;
            SettingsProxy.HideZerosAndBlanks = preferences.IsSuppressionMode;
            SettingsProxy.MessagesSettings.ShowErrors = preferences.MessagesSettings.ShowErrors;
            SettingsProxy.MessagesSettings.ShowInformation = preferences.MessagesSettings.ShowInformation;
            SettingsProxy.MessagesSettings.ShowWarnings = preferences.MessagesSettings.ShowWarnings;
            SettingsProxy.QueryResultReplacementText = preferences.DefaultBlockText;
            // The stored rounding value is converted by Utilities rather than copied as is.
            SettingsProxy.Rounding = Common.Data.Utilities.ConvertToRounding(preferences.MyRoundTo1);
            SettingsProxy.TaskPaneDockPosition = preferences.CrossfirePanelDockPosition;
            SettingsProxy.TaskPaneHeight = preferences.CrossfirePanelHeight;
            SettingsProxy.TaskPaneWidth = preferences.CrossfirePanelWidth;

            return true;
        }

        /// <summary>
        /// Only stores the name, and the path is rebuilt from it on the next CopySettings or
        /// DeleteSettings.
        /// </summary>
        public void SetMyWorkspaceFileNamePrefix(string name)
        {
            workSpaceFileName = name;
        }

        public void DeleteSettings()
        {
            // Removes only the file at the workspace path, and does nothing when that file is
            // missing.
            var path = GetWorkSpaceFilePath();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
