using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    /// <summary>
    /// General utilities for upgrading documents and sessions.
    /// </summary>
    internal static class UpgradeUtility
    {
        /// <summary>
        /// Gets the element set from the document.  Creates it if it doesn't
        /// already exist.
        /// </summary>
        public static ReportElementSet GetElementSet(NuggetFolioCache nuggetFolioCache, DataSession session)
        {
            NuggetData nuggetData;
            // Without a category container, new nugget data is created and added to the cache so
            // the criteria built below are kept with the document.
            if (nuggetFolioCache.MyCategoryNuggetContainer != null)
            {
                nuggetData = nuggetFolioCache.MyCategoryNuggetContainer.NuggetData;
            }
            else
            {
                nuggetData = new NuggetData();
                nuggetFolioCache.AddNuggetData(nuggetData);
            }

            // Criteria may be absent on existing nugget data too, so this check runs on both
            // branches.
            if (nuggetData.Criteria == null)
            {
                nuggetData.Criteria = new ReportCriteria();
            }

            // Reuses the element set for this data instance when one exists and adds one only when
            // it is missing, so repeated calls never create duplicates.
            return nuggetData.Criteria.GetElementSet(session.DataInstance) ??
                   nuggetData.Criteria.AddElementSet(session.DataInstance);
        }
    }
}
