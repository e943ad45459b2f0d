using System;
using System.Globalization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides a set of utilities for enumerations.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Converts an enumeration value to string.
        /// </summary>
        /// <param name="value">The value to convert to string.</param>
        /// <returns>The string representation of value.</returns>
        [CLSCompliant(false)]
        public static string ValueToString<T>(this T value)
            where T : struct, IConvertible
        {
            // The struct and IConvertible constraints still admit int, double and similar, so the
            // enum check can only happen at run time.
            if (!typeof(T).IsEnum)
            {
                throw new InvalidOperationException("The type T must be an enumeration.");
            }

            // Converting to the enum's own type code turns the value into its underlying integer,
            // so the result is the number rather than the member name, for example "2" instead of
            // "Second".
            var changeType = Convert.ChangeType(
                value,
                value.GetTypeCode(),
                CultureInfo.InvariantCulture);
            // The invariant culture keeps the digits free of any culture's formatting.
            return Convert.ToString(changeType, CultureInfo.InvariantCulture);
        }
    }
}
