using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalvono.MAX.Common.Utilities
{
    /// <summary>
    /// Date names used when reading report text.
    /// </summary>
    public static class DateUtilities
    {
        /// <summary>
        /// Gets the twelve month names of the current culture.
        /// </summary>
        public static IEnumerable<string> Months
        {
            get { return CultureInfo.CurrentCulture.DateTimeFormat.MonthNames.Where(m => !string.IsNullOrEmpty(m)); }
        }
    }
}
