namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using ElvaVio.Common;
    using Microsoft.Win32;

    /// <summary>
    /// Encapsulates the registry structure used by the Office Connect add-ins.
    /// </summary>
    public static class ApplicationRegistry
    {
        /// <summary>
        /// The registry key for Office Connect Reporting.
        /// </summary>
        private const string ReportingRegistryKey = @"Software\ElvaVio\OfficeConnect";

        /// <summary>
        /// The registry key for Planning for Excel.
        /// </summary>
        private const string PlanningRegistryKey = @"SOFTWARE\ElvaVio\Planning for Excel";

        /// <summary>
        /// The registry key that pertains to both products.
        /// </summary>
        public const string SharedRegistryKey = @"SOFTWARE\ElvaVio";

        /// <summary>
        /// The application registry key that stores registy entries that are specific to each product
        /// </summary>
        private static string applicationRegistryKey = ReportingRegistryKey;

        /// <summary>
        /// The application registry key for installation related registries.
        /// </summary>
        private static string applicationInstallRegistrykey = ReportingRegistryKey;

        /// <summary>
        ///  defines the registry keys that  are used by the installer for
        /// the current user during auto-update. These keys need to go in clear text
        /// as any other information stored in the registry may not be readable by
        /// the powershell script that actually install the update.
        /// </summary>
        private static readonly HashSet<string> updateKeys = new HashSet<string>() { Entry.UpdateUrl, Entry.UpdateCheckInfo, Entry.UpdateCheckInterval };

        /// <summary>
        /// Initializes the registry based on product identity and the product variant.
        /// </summary>
        /// <param name="identity">The product identity</param>
        /// <param name="subkeyName">The product variant</param>
        public static void Initialize(ProductIdentity identity, string subkeyName)
        {
            // Both keys default to the Reporting key until Initialize runs. Any other identity
            // leaves the current keys unchanged.
            switch (identity)
            {
                case ProductIdentity.Reporting:
                    applicationRegistryKey = ReportingRegistryKey;
                    // Path.Combine joins with a backslash, which is also the registry path
                    // separator, for example Software\ElvaVio\OfficeConnect\Beta. Only the install
                    // key gets the subkey; other values stay at the product root.
                    applicationInstallRegistrykey = string.IsNullOrEmpty(subkeyName) ? ReportingRegistryKey : Path.Combine(ReportingRegistryKey, subkeyName);
                    break;
                case ProductIdentity.Planning:
                    applicationRegistryKey = PlanningRegistryKey;
                    applicationInstallRegistrykey = string.IsNullOrEmpty(subkeyName) ? PlanningRegistryKey : Path.Combine(PlanningRegistryKey, subkeyName);
                    break;
            };
        }

        #region Public Methods

        /// <summary>
        /// Sets the string value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The string value of the entry.</param>
        public static void SetStringValue(string name, string value)
        {
            SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the byte array value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The byte array value of the entry.</param>
        /// <remarks>If the supplied value is null then we assume a delete opration.</remarks>
        public static void SetBinaryValue(string name, byte[] value)
        {
            // A null value deletes the entry instead of writing it, so a later read returns the
            // default.
            if (value == null)
            {
                DeleteValue(name);
            }
            else
            {
                SetValue(name, value, RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// Sets the integer value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The integer value of the entry.</param>
        public static void SetIntValue(string name, int value)
        {
            SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Sets the boolean value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The boolean value of the entry.</param>
        public static void SetBooleanValue(string name, bool value)
        {
            // The bool is boxed as-is with DWord kind; how it is converted is left to
            // RegistryUtility.SetValue.
            SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Gets the string value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The string value of the entry.</returns>
        public static string GetStringValue(string name)
        {
            return GetStringValue(name, null);
        }

        /// <summary>
        /// Gets the string value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default string value of the entry, which is returned when the entry can't be found or has a string format that isn't correct.</param>
        /// <returns>The string value of the entry.</returns>
        public static string GetStringValue(string name, string defaultValue)
        {
            if ((name == null) || (name.Length == 0))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
            // A value of a non-string registry kind is converted with the current culture, for
            // example a DWord of 5 becomes "5".
            return Convert.ToString(GetValue(name, defaultValue), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the byte array value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The byte array value of the entry.</returns>
        public static byte[] GetBinaryValue(string name)
        {
            return GetBinaryValue(name, null);
        }

        /// <summary>
        /// Gets the byte array value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default byte array value of the entry, which is returned when the entry can't be found or has a string format that isn't correct.</param>
        /// <returns>The byte array value of the entry.</returns>
        public static byte[] GetBinaryValue(string name, string defaultValue)
        {
            if ((name == null) || (name.Length == 0))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
            // Any stored value that isn't a byte array, including a string defaultValue, comes
            // back as null.
            return GetValue(name, defaultValue) as byte[];
        }

        /// <summary>
        /// Gets the integer value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The integer value of the entry.</returns>
        public static int GetIntValue(string name)
        {
            return GetIntValue(name, 0);
        }

        /// <summary>
        /// Gets the integer value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default integer value of the entry, which is returned when the entry can't be found or has a format that isn't an integer.</param>
        /// <returns>The integer value of the entry.</returns>
        public static int GetIntValue(string name, int defaultValue)
        {
            if ((name == null) || (name.Length == 0))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }
            // A string value that isn't numeric makes Convert throw FormatException here; the
            // shared variants catch it, but this one does not.
            return Convert.ToInt32(GetValue(name, defaultValue), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the boolean value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The boolean value of the entry.</returns>
        public static bool GetBooleanValue(string name)
        {
            return GetBooleanValue(name, false);
        }

        /// <summary>
        /// Gets the boolean value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default boolean value of the entry, which is returned when the entry can't be found or has indeterminate value.</param>
        /// <returns>The boolean value of the entry.</returns>
        public static bool GetBooleanValue(string name, bool defaultValue)
        {
            // There is no name check or FormatException handling here. A stored DWord is true when
            // nonzero, and a string must be "True" or "False".
            return Convert.ToBoolean(GetValue(name, defaultValue), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <typeparam name="T">Type of the enum value.</typeparam>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default integer value of the entry, which is returned when the entry can't be found or has an invalid format.</param>
        /// <returns>The enum value.</returns>
        public static T GetEnumValue<T>(string name, T defaultValue) where T : struct
        {
            // This always reads from applicationRegistryKey, even for names in updateKeys, unlike
            // the other getters.
            return RegistryUtility.GetEnumValue(applicationRegistryKey, name, defaultValue);
        }

        /// <summary>
        /// Deletes a value from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key if it exists.
        /// </summary>
        /// <param name="name">The name of the value to delete.</param>
        public static void DeleteValue(string name)
        {
            // Routing by value name targets the install key for update entries, matching where
            // they are stored.
            DeleteValue(GetRegistrySubKey(name), name);
        }

        /// <summary>
        /// Sets the byte array value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The byte array value of the entry.</param>
        /// <remarks>If the supplied value is null then we assume a delete opration.</remarks>
        public static void SetSharedBinaryValue(string name, byte[] value)
        {
            if (value == null)
            {
                DeleteValue(SharedRegistryKey, name);
            }
            else
            {
                SetValue(SharedRegistryKey, name, value, RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// Sets the string value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The string value of the entry.</param>
        public static void SetSharedStringValue(string name, string value)
        {
            if (value == null)
            {
                DeleteValue(SharedRegistryKey, name);
            }
            else
            {
                SetValue(SharedRegistryKey, name, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gets the byte array value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The byte array value of the entry.</returns>
        public static byte[] GetSharedBinaryValue(string name)
        {
            return GetValue(SharedRegistryKey, name, null) as byte[];
        }

        /// <summary>
        /// Gets the string value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The string value of the entry.</returns>
        public static string GetSharedStringValue(string name)
        {
            return GetValue(SharedRegistryKey, name, null)?.ToString();
        }

        /// <summary>
        /// Gets the boolean value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The boolean value of the entry.</returns>
        public static bool GetSharedBooleanValue(string name)
        {
            return GetSharedBooleanValue(name, false);
        }

        /// <summary>
        /// Gets the boolean value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default boolean value of the entry, which is returned when the entry can't be found or has indeterminate value.</param>
        /// <returns>The boolean value of the entry.</returns>
        public static bool GetSharedBooleanValue(string name, bool defaultValue)
        {
            try
            {
                // An invalid string falls back to defaultValue. Other conversion failures, such as
                // InvalidCastException from a binary value, are not caught.
                return Convert.ToBoolean(GetValue(SharedRegistryKey, name, defaultValue), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the Int32 value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The int value of the entry.</returns>
        public static int GetSharedIntValue(string name)
        {
            return GetSharedIntValue(name, 0);
        }

        /// <summary>
        /// Gets the int value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default int value of the entry, which is returned when the entry can't be found or has indeterminate value.</param>
        /// <returns>The int value of the entry.</returns>
        public static int GetSharedIntValue(string name, int defaultValue)
        {
            try
            {
                // An invalid string falls back to defaultValue, while an overflowing value or a
                // binary value still throws.
                return Convert.ToInt32(GetValue(SharedRegistryKey, name, defaultValue), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Deletes a value from the Current user HKEY_CURRENT_USER/Software/ElvaVio registry key if it exists.
        /// </summary>
        /// <param name="name">The name of the value to delete.</param>
        public static void DeleteSharedValue(string name)
        {
            DeleteValue(SharedRegistryKey, name);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deletes a value from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key if it exists.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        /// <param name="name">The name of the value to delete.</param>
        private static void DeleteValue(string keyPath, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty.", "name");
            }

            // All writes and deletes in this class target HKCU only.
            RegistryUtility.DeleteValue(keyPath, name, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Sets the value of an entry in the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The value of the entry.</param>
        /// <param name="valueKind">The value type.</param>
        private static void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            SetValue(GetRegistrySubKey(name), name, value, valueKind);
        }

        /// <summary>
        /// Sets the value of an entry in the Current user HKEY_CURRENT_USER registry key at the given path.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="value">The value of the entry.</param>
        /// <param name="valueKind">The value type.</param>
        private static void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty.", "name");
            }

            RegistryUtility.SetValue(keyPath, name, value, valueKind, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Gets the object value of an entry from the Current user HKEY_CURRENT_USER/Software/ElvaVio/Reporting for Excel registry key.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default value of the entry, which is returned when the entry can't be found.</param>
        /// <returns>The object value of the entry.</returns>
        private static object GetValue(string name, object defaultValue)
        {
            return GetValue(GetRegistrySubKey(name), name, defaultValue);
        }

        /// <summary>
        /// Gets the object value of an entry from the registry.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        /// <param name="name">The name of the value to get.</param>
        /// <param name="defaultValue">The default object of the entry, which is returned when the entry can't be found.</param>
        /// <returns>The object value of the entry.</returns>
        private static object GetValue(string keyPath, string name, object defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty.", "name");
            }

            return RegistryUtility.GetValue(keyPath, name, defaultValue, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Gets the registry base based on the value being accessed.
        /// </summary>
        /// <param name="valueName">Registry value name</param>
        /// <returns>registry key</returns>
        private static string GetRegistrySubKey(string valueName)
        {
            // Routing by value name keeps reads and writes of the update entries in the
            // variant-specific install key.
            if (updateKeys.Contains(valueName))
            {
                return applicationInstallRegistrykey;
            }
            else
            {
                return applicationRegistryKey;
            }
        }

        #endregion

        /// <summary>
        /// Contains the entries of the registry keys.
        /// </summary>
        public static class Entry
        {
            /// <summary>
            /// Name of the value for suppressing workbook open prompt.
            /// </summary>
            private const string suppressWorkbookOpenOverride = "SuppressWorkbookOpenOverride";

            /// <summary>
            /// Name of the value containing the data adapter id.
            /// </summary>
            private const string dataAdapterId = "DataAdapterId";

            /// <summary>
            /// Name of the value for enabling custom automation peers.
            /// </summary>
            private const string enableCustomAutomationPeers = "EnableCustomAutomationPeers";

            /// <summary>
            /// Gets the name of the value for suppressing workbook open prompt.
            /// </summary>
            public static string SuppressWorkbookOpenOverride
            {
                get { return suppressWorkbookOpenOverride; }
            }

            /// <summary>
            /// Gets the name of the value for enabling custom automation peers.
            /// </summary>
            public static string EnableCustomAutomationPeers
            {
                get { return enableCustomAutomationPeers; }
            }

            /// <summary>
            /// Gets the data adapter id.
            /// </summary>
            public static string DataAdapterId
            {
                get { return dataAdapterId; }
            }

            /// <summary>
            /// Gets the accepted End User License Agreement value.
            /// </summary>
            public static string AcceptedLicenseAgreement
            {
                get { return "AcceptedEULA"; }
            }

            /// <summary>
            /// Gets the trace level.
            /// </summary>
            public static string TraceLevel
            {
                get { return "TraceLevel"; }
            }

            /// <summary>
            /// Gets the Reporting user name.
            /// </summary>
            public static string AdaptivePlanningUserName
            {
                get { return "AdaptivePlanningUserName"; }
            }

            /// <summary>
            /// Gets the Reporting password.
            /// </summary>
            public static string AdaptivePlanningPassword
            {
                get { return "AdaptivePlanningPassword"; }
            }

            /// <summary>
            /// Gets the debug definition output path.
            /// </summary>
            public static string DebugDefinitionOutputPath
            {
                get { return "DebugDefinitionOutputPath"; }
            }

            /// <summary>
            /// Gets a value indicating whether debug features should be enabled.
            /// </summary>
            public static string EnableDebugFeatures
            {
                get { return "EnableDebugFeatures"; }
            }

            /// <summary>
            /// Gets the user-specific storage location for the shared Reporting credential.
            /// </summary>
            public static string Credential
            {
                // The entry name is a fixed identifier; renaming it makes previously stored
                // credentials unreachable.
                get { return "e338e3d5-aaaf-4790-9374-06ccb3fc2217"; }
            }

            /// <summary>
            /// Gets the user-specific storage location for the LastActive object in the debug panel.
            /// </summary>
            public static string LastActive
            {
                get { return "9b0f46f0-6bd8-4b47-bd56-5b7291f3fcec"; }
            }

            /// <summary>
            /// Echos the update url from the ProductConfiguration object.  Used to get around the fact
            /// that installer needs to know where to download updates from without loading the assemblies
            /// themselves.
            /// </summary>
            public static string UpdateUrl
            {
                get { return "UpdateUrl"; }
            }

            /// <summary>
            /// The cached update information from the last check for an update.  This provides a way for
            /// the installer to query if an update exists without initializing the assemblies that it downloaded.
            /// </summary>
            public static string UpdateCheckInfo
            {
                get { return "UpdateCheckInfo"; }
            }

            /// <summary>
            /// The number of minutes between update checks.
            /// </summary>
            public static string UpdateCheckInterval
            {
                get { return "UpdateCheckInterval"; }
            }

            /// <summary>
            /// Gets the value entry containing the Refresh presentation timeout.
            /// </summary>
            public static string RefreshPresentationTimeout
            {
                get { return "RefreshPresentationTimeoutInMinutes"; }
            }

            /// <summary>
            /// Gets the value entry containing the state of the custom HTTP header.
            /// </summary>
            public static string EnableCustomHttpHeader
            {
                get { return "EnableCustomHttpHeader"; }
            }
        }
    }
}
