using System;
using System.Globalization;
using System.Security;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides extension methods for the <see cref="String"/> class.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts the specified string to a <see cref="SecureString"/> instance.
        /// </summary>
        /// <param name="unsecureText">The string to convert.</param>
        /// <returns>The converted string.</returns>
        /// <exception cref="ArgumentException">
        /// The string is <see langword="null" /> or empty.
        /// </exception>
        public static SecureString ConvertToSecureString(this string unsecureText)
        {
            // An empty string is rejected as well as null, so a caller never receives an empty
            // SecureString from this method.
            if (String.IsNullOrEmpty(unsecureText))
                throw new ArgumentException("Value can't be null or empty.", "unsecureText");

            // The helper creates the SecureString and disposes it if appending throws, so a
            // half-filled instance never leaks; on success the caller owns it and must dispose it.
            return GeneralUtility.SafeDisposableExecute<SecureString>(secureString =>
                                                                      {
                                                                          // Characters are appended one at a time because
                                                                          // SecureString has no constructor that takes a
                                                                          // managed string.
                                                                          foreach (var c in unsecureText.ToCharArray())
                                                                              secureString.AppendChar(c);
                                                                      });
        }

        /// <summary>
        /// Returns a value indicating whether a specified substring occurs within this string.
        /// </summary>
        /// <param name="source">The string to search.</param>
        /// <param name="value">The string to seek.</param>
        /// <param name="stringComparison">One of the enumeration values that specifies the rule to use in the comparison.</param>
        /// <returns>
        /// True if the <paramref name="value" /> parameter occurs within this string, or if
        /// a <paramref name="value" /> parameter is the empty string (""); otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="source" /> is <see langword="null" />.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// <paramref name="value" /> is <see langword="null" />.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentException"><p>
        /// <paramref name="stringComparison" /> is not a valid <see cref="StringComparison" /> value.
        /// </p></exception>
        public static bool Contains(this string source, string value, StringComparison stringComparison)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (value == null)
                throw new ArgumentNullException("value");

            // IndexOf returns 0 for an empty value, so an empty search string always counts as
            // contained.
            return source.IndexOf(value, stringComparison) >= 0;
        }

        /// <summary>
        /// Determines whether the end of the string object matches the specified character.
        /// </summary>
        /// <param name="source">The string to search in.</param>
        /// <param name="value">The character to compare string with.</param>
        /// <returns>
        /// True if the <paramref name="value" /> parameter matches the end of the string;
        /// otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source" /> is <see langword="null" />.
        /// </exception>
        public static bool EndsWith(this string source, char value)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            var length = source.Length;

            // The length check comes first so that an empty string returns false instead of
            // indexing position -1.
            return length != 0 && source[length - 1] == value;
        }

        /// <summary>
        /// Returns either the string instance, if it's not null or empty; otherwise,
        /// the specified default value.
        /// </summary>
        /// <param name="value">The string instance to return.</param>
        /// <param name="defaultValue">The default value to return if the string is empty or null.</param>
        /// <returns>Either the string instance or the specified default value.</returns>
        public static string ValueOrDefault(this string value, string defaultValue)
        {
            // Both null and "" fall back to the default, so a caller can't get an empty string
            // back unless the default is itself empty.
            return String.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// Parses the specified string as a <see cref="int"/> value.
        /// </summary>
        /// <param name="number">The string that represents the whole number.</param>
        /// <returns>The resulting <see cref="int"/> value.</returns>
        public static int ParseAsInt(this string number)
        {
            int result;
            // Input that is null, malformed or outside the Int32 range returns 0 without throwing,
            // so 0 can't be told apart from a real zero. Invariant culture keeps parsing the same
            // on every machine locale.
            return Int32.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Determines whether the specified value matches the instance
        /// value based on the <see cref="StringComparison.InvariantCulture"/> flag.
        /// </summary>
        /// <param name="a">The string to compare the specified value.</param>
        /// <param name="b">The other string.</param>
        /// <returns><see langword="true"/> when the <paramref name="a"/> is equal to <paramref name="b"/>. Otherwise, <see langword="false"/>.</returns>
        public static bool EqualsInvariant(this string a, string b)
        {
            // This is a culture-aware comparison rather than an ordinal one, and it is
            // case-sensitive.
            return String.Equals(a, b, StringComparison.InvariantCulture);
        }
    }
}
