using System.Globalization;

namespace Jalvono.MAX.Common.Resources
{
    /// <summary>
    /// Looks up the product's texts by resource key (such as "Crossfire.Linking.NoLinkedInfo") in the
    /// Strings resources of this assembly.
    /// </summary>
    public static class StringResourceUtility
    {
        /// <summary>
        /// Returns the text stored under the key, or null when no text has that key.
        /// </summary>
        public static string GetString(string key)
        {
            return string.IsNullOrEmpty(key) ? null : Strings.ResourceManager.GetString(key, Strings.Culture ?? CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Indicates whether a text is stored under the key.
        /// </summary>
        public static bool ContainsKey(string key)
        {
            return GetString(key) != null;
        }
    }
}
