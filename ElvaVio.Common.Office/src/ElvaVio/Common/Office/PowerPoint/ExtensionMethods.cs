using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common.Office.Excel;

namespace ElvaVio.Common.Office.PowerPoint
{
    /// <summary>
    /// Extension methods for classes from Office library.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Gets all valid links within a <see cref="IEnumerable{Link}"/>.
        /// </summary>
        /// <param name="links">Link collections to be analized.</param>
        /// <returns>A <see cref="IEnumerable{Link}"/> with all valid links.</returns>
        public static IEnumerable<Link> ValidLinks(this IEnumerable<Link> links)
        {
            if (links == null)
            {
                // Null input gives null, not an empty sequence, so callers must check before
                // enumerating.
                return null;
            }

            return links.Where(l => l != null && l.Source != null);
        }

        /// <summary>
        /// Gets all refreshable links within a <see cref="IEnumerable{Link}"/>.
        /// </summary>
        /// <param name="links">Link collections to be analized.</param>
        /// <returns>A <see cref="IEnumerable{Link}"/> with all refreshable links.</returns>
        public static IEnumerable<Link> RefreshableLinks(this IEnumerable<Link> links)
        {
            if (links == null)
            {
                return null;
            }

            // The filter is deferred, so Status is read each time the result is enumerated. Links
            // built without a LinkFormat are excluded, as are those whose source status is not
            // Found.
            return links.ValidLinks().Where(l => l.Source.Status == LinkSourceStatus.Found && l.LinkFormat != null);
        }
    }
}
