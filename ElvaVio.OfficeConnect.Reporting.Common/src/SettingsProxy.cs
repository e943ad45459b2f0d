using System.Configuration;
using System.IO;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// The user's report settings (defaults of new reports, pane layout, highlight colours,
    /// message filters), kept by <see cref="ReportSettingsProvider"/> in the add-in's application
    /// data folder.
    /// </summary>
    public static class SettingsProxy
    {
        /// <summary>
        /// Every property goes through the one synchronized instance; setters change only memory
        /// until Save.
        /// </summary>
        private static ReportSettings Settings => ReportSettings.Default;

        public static bool DisplayZeroForNoDataDefault { get => Settings.DisplayZeroForNoDataDefault; set => Settings.DisplayZeroForNoDataDefault = value; }

        public static bool ClearDataOnSave { get => Settings.ClearDataOnSave; set => Settings.ClearDataOnSave = value; }

        public static Rounding Rounding { get => Settings.Rounding; set => Settings.Rounding = value; }

        public static bool RefreshOnExpand { get => Settings.RefreshOnExpand; set => Settings.RefreshOnExpand = value; }

        public static bool ExpandColumnsLeft { get => Settings.ExpandColumnsLeft; set => Settings.ExpandColumnsLeft = value; }

        public static bool ExpandRowsBelow { get => Settings.ExpandRowsBelow; set => Settings.ExpandRowsBelow = value; }

        public static bool UpdateExpandedElementsOnRefresh { get => Settings.UpdateExpandedElementsOnRefresh; set => Settings.UpdateExpandedElementsOnRefresh = value; }

        public static bool UpdateReportGroupsOnRefresh { get => Settings.UpdateReportGroupsOnRefresh; set => Settings.UpdateReportGroupsOnRefresh = value; }

        public static bool HideZerosAndBlanks { get => Settings.HideZerosAndBlanks; set => Settings.HideZerosAndBlanks = value; }

        public static string QueryResultReplacementText { get => Settings.QueryResultReplacementText; set => Settings.QueryResultReplacementText = value; }

        public static string DefaultInitialDirectory { get => Settings.DefaultInitialDirectory; set => Settings.DefaultInitialDirectory = value; }

        public static int ElementCellsFillColor { get => Settings.ElementCellsFillColor; set => Settings.ElementCellsFillColor = value; }

        public static int LabelCellsFillColor { get => Settings.LabelCellsFillColor; set => Settings.LabelCellsFillColor = value; }

        public static int TaskPaneDockPosition { get => Settings.TaskPaneDockPosition; set => Settings.TaskPaneDockPosition = value; }

        public static int TaskPaneHeight { get => Settings.TaskPaneHeight; set => Settings.TaskPaneHeight = value; }

        public static int TaskPaneWidth { get => Settings.TaskPaneWidth; set => Settings.TaskPaneWidth = value; }

        public static MessagesSettings MessagesSettings { get => Settings.MessagesSettings; set => Settings.MessagesSettings = value; }

        /// <summary>
        /// Whether the settings were ever saved (the settings file exists).
        /// </summary>
        public static bool DoesSettingsFileExist() => File.Exists(ReportSettingsProvider.FilePath);

        /// <summary>
        /// Writes the user-scoped values through ReportSettingsProvider to ConfigFileName.
        /// </summary>
        public static void Save() => Settings.Save();
    }

    /// <summary>
    /// Keeps the report settings in <see cref="ConfigFileName"/> in the add-in's application data folder.
    /// </summary>
    public class ReportSettingsProvider : CustomSettingsProvider
    {
        public const string ConfigFileName = "user.config";

        /// <summary>
        /// Must name the same file as SettingsDirectory and SettingsFileName, or
        /// DoesSettingsFileExist checks a file the provider never writes.
        /// </summary>
        internal static string FilePath => Path.Combine(ProductInfo.ApplicationDataFolder, ConfigFileName);

        public override string ApplicationName
        {
            get => ProductInfo.ProductNameShort;
            // Assignments are ignored, so the name always comes from ProductInfo.
            set { }
        }

        protected override string SettingsDirectory => ProductInfo.ApplicationDataFolder;

        protected override string SettingsFileName => ConfigFileName;
    }

    /// <summary>
    /// The report settings with their defaults.
    /// </summary>
    [SettingsProvider(typeof(ReportSettingsProvider))]
    internal sealed class ReportSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so all threads share one thread-safe settings object.
        /// </summary>
        private static readonly ReportSettings defaultInstance = (ReportSettings)Synchronized(new ReportSettings());

        public static ReportSettings Default => defaultInstance;

        /// <summary>
        /// A default applies only until a value for the setting is saved; the string is converted
        /// to the property's type.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DisplayZeroForNoDataDefault { get => (bool)this[nameof(DisplayZeroForNoDataDefault)]; set => this[nameof(DisplayZeroForNoDataDefault)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ClearDataOnSave { get => (bool)this[nameof(ClearDataOnSave)]; set => this[nameof(ClearDataOnSave)] = value; }

        /// <summary>
        /// Must be the name of a Rounding member.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Ones")]
        public Rounding Rounding { get => (Rounding)this[nameof(Rounding)]; set => this[nameof(Rounding)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool RefreshOnExpand { get => (bool)this[nameof(RefreshOnExpand)]; set => this[nameof(RefreshOnExpand)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ExpandColumnsLeft { get => (bool)this[nameof(ExpandColumnsLeft)]; set => this[nameof(ExpandColumnsLeft)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ExpandRowsBelow { get => (bool)this[nameof(ExpandRowsBelow)]; set => this[nameof(ExpandRowsBelow)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpdateExpandedElementsOnRefresh { get => (bool)this[nameof(UpdateExpandedElementsOnRefresh)]; set => this[nameof(UpdateExpandedElementsOnRefresh)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpdateReportGroupsOnRefresh { get => (bool)this[nameof(UpdateReportGroupsOnRefresh)]; set => this[nameof(UpdateReportGroupsOnRefresh)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool HideZerosAndBlanks { get => (bool)this[nameof(HideZerosAndBlanks)]; set => this[nameof(HideZerosAndBlanks)] = value; }

        /// <summary>
        /// Empty by default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string QueryResultReplacementText { get => (string)this[nameof(QueryResultReplacementText)]; set => this[nameof(QueryResultReplacementText)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DefaultInitialDirectory { get => (string)this[nameof(DefaultInitialDirectory)]; set => this[nameof(DefaultInitialDirectory)] = value; }

        /// <summary>
        /// An Excel colour index (6: yellow).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("6")]
        public int ElementCellsFillColor { get => (int)this[nameof(ElementCellsFillColor)]; set => this[nameof(ElementCellsFillColor)] = value; }

        /// <summary>
        /// An Excel colour index (8: cyan).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("8")]
        public int LabelCellsFillColor { get => (int)this[nameof(LabelCellsFillColor)]; set => this[nameof(LabelCellsFillColor)] = value; }

        /// <summary>
        /// A task pane dock position (2: right).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2")]
        public int TaskPaneDockPosition { get => (int)this[nameof(TaskPaneDockPosition)]; set => this[nameof(TaskPaneDockPosition)] = value; }

        /// <summary>
        /// Height and width share the default of 300.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("300")]
        public int TaskPaneHeight { get => (int)this[nameof(TaskPaneHeight)]; set => this[nameof(TaskPaneHeight)] = value; }

        [UserScopedSetting, DefaultSettingValue("300")]
        public int TaskPaneWidth { get => (int)this[nameof(TaskPaneWidth)]; set => this[nameof(TaskPaneWidth)] = value; }

        /// <summary>
        /// Stored as XML, so the element names in the default must match the members of
        /// MessagesSettings; the default turns all three message kinds on.
        /// </summary>
        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("<MessagesSettings><ShowErrors>true</ShowErrors><ShowWarnings>true</ShowWarnings><ShowInformation>true</ShowInformation></MessagesSettings>")]
        public MessagesSettings MessagesSettings { get => (MessagesSettings)this[nameof(MessagesSettings)]; set => this[nameof(MessagesSettings)] = value; }
    }
}
