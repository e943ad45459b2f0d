using System;
using System.Configuration;

namespace ElvaVio.OfficeConnect.Common.Settings
{
    /// <summary>
    /// User settings shared by all add-ins of the company, kept in
    /// <see cref="SharedSettingsProvider.ConfigFileName"/> in the shared data folder.
    /// </summary>
    [SettingsProvider(typeof(SharedSettingsProvider))]
    public sealed class SharedSettings : ApplicationSettingsBase
    {
        private static readonly SharedSettings defaultInstance = (SharedSettings)Synchronized(new SharedSettings());

        public static SharedSettings Default => defaultInstance;

        /// <summary>
        /// The id of the connection last logged on to; empty when there is none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid LastConnectionId
        {
            get => (Guid)this[nameof(LastConnectionId)];
            set => this[nameof(LastConnectionId)] = value;
        }

        /// <summary>
        /// The sizes of the web login windows; null until one is saved.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public WebBrowserSizeCollection BrowserSizes
        {
            get => (WebBrowserSizeCollection)this[nameof(BrowserSizes)];
            set => this[nameof(BrowserSizes)] = value;
        }
    }
}
