using System;
using System.Globalization;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Helpers for getting messages from the Strings resource file.
    /// </summary>
    public static class ResourcesHelper
    {
        /// <summary>
        /// Gets a formatted string containing the copyright text
        /// with the current year.
        /// </summary>
        public static string CopyrightText
        {
            // The year is read on every get, so it follows the clock. The resource text needs a
            // {0} placeholder to show it.
            get { return string.Format(CultureInfo.CurrentCulture, Strings.CopyrightText, DateTime.Now.Year); }
        }
    }
}
