using System;
using System.Globalization;
using Microsoft.Win32;

namespace ElvaVio.Common
{
    /// <summary>
    /// Reads and writes single registry values by key path; the hive is HKEY_CURRENT_USER unless
    /// one is given.
    /// </summary>
    public static class RegistryUtility
    {
        public static bool DoesKeyExist(RegistryHive hive, string keyPath, RegistryView view = RegistryView.Default)
        {
            if (string.IsNullOrEmpty(keyPath))
                throw new ArgumentException("Value can't be null or empty.", "keyPath");

            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(keyPath, false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Returns the value, or <paramref name="defaultValue"/> when the key or the value is missing.
        /// </summary>
        public static object GetValue(string keyPath, string name, object defaultValue, RegistryHive hive = RegistryHive.CurrentUser, RegistryView view = RegistryView.Default)
        {
            if (string.IsNullOrEmpty(keyPath))
                throw new ArgumentException("Value can't be null or empty.", "keyPath");

            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(keyPath, false))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        public static string GetStringValue(string keyPath, string name, string defaultValue = null, RegistryHive hive = RegistryHive.CurrentUser)
        {
            return Convert.ToString(GetValue(keyPath, name, defaultValue, hive), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns <paramref name="defaultValue"/> also when the stored value is no integer.
        /// </summary>
        public static int GetIntValue(string keyPath, string name, int defaultValue = 0, RegistryHive hive = RegistryHive.CurrentUser)
        {
            try
            {
                return Convert.ToInt32(GetValue(keyPath, name, defaultValue, hive), CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A DWord is true when nonzero, a string when it reads "True" (or a nonzero number);
        /// anything else gives <paramref name="defaultValue"/>.
        /// </summary>
        public static bool GetBooleanValue(string keyPath, string name, bool defaultValue = false, RegistryHive hive = RegistryHive.CurrentUser)
        {
            var value = GetValue(keyPath, name, defaultValue, hive);

            var text = value as string;
            if (text != null)
            {
                bool result;
                int number;
                if (bool.TryParse(text, out result))
                    return result;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return number != 0;
                return defaultValue;
            }

            try
            {
                return Convert.ToBoolean(value, CultureInfo.CurrentCulture);
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an enum stored by name or number; a missing or unknown value gives
        /// <paramref name="defaultValue"/>.
        /// </summary>
        public static T GetEnumValue<T>(string keyPath, string name, T defaultValue, RegistryHive hive = RegistryHive.CurrentUser) where T : struct
        {
            var value = GetValue(keyPath, name, null, hive);
            if (value == null)
                return defaultValue;

            T result;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (Enum.TryParse(text, true, out result) && Enum.IsDefined(typeof(T), result))
                return result;

            return defaultValue;
        }

        /// <summary>
        /// Creates the key when needed. A bool written as a DWord is stored as 1 or 0.
        /// </summary>
        public static void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind, RegistryHive hive = RegistryHive.CurrentUser)
        {
            if (string.IsNullOrEmpty(keyPath))
                throw new ArgumentException("Value can't be null or empty.", "keyPath");
            if (value == null)
                throw new ArgumentNullException("value");

            if (valueKind == RegistryValueKind.DWord && value is bool)
                value = (bool)value ? 1 : 0;

            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.CreateSubKey(keyPath))
            {
                key.SetValue(name, value, valueKind);
            }
        }

        /// <summary>
        /// Deletes the value if the key and the value exist.
        /// </summary>
        public static void DeleteValue(string keyPath, string name, RegistryHive hive = RegistryHive.CurrentUser)
        {
            if (string.IsNullOrEmpty(keyPath))
                throw new ArgumentException("Value can't be null or empty.", "keyPath");

            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath, true))
            {
                if (key != null)
                    key.DeleteValue(name, false);
            }
        }
    }
}
