/*
 * Report part insert action whose merge step combines new ReportCriteria with the criteria already
 * present at the location.
 */
using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class InsertElementsAction : InsertReportPartContentAction
    {
        public InsertElementsAction(ReportCriteria criteria, Sheet sheet, Location location)
            : base(criteria, sheet, location, true)
        {
        }

        protected override IReportPartContent TryMergeReportPartContent(IReportPartContent originalReportPartContent, IReportPartContent newReportPartContent)
        {
            var originalCriteria = originalReportPartContent as ReportCriteria;

            if (originalCriteria != null)
            {
                var newCriteria = newReportPartContent as ReportCriteria;

                if (newCriteria != null)
                {
                    // Changes the new criteria in place and returns it; when either side is not
                    // ReportCriteria, the new content is returned unchanged.
                    newCriteria.UnionWith(originalCriteria);
                    return newCriteria;
                }
            }

            return newReportPartContent;
        }

        /// <summary>
        /// Builds criteria with a single element set for the given instance holding every given
        /// identity; an empty sequence yields one empty set.
        /// </summary>
        private static ReportCriteria CreateCriteria(IEnumerable<ReportElementIdentity>identities, DataInstance instance)
        {
            var criteria = new ReportCriteria();
            ReportElementSet set = criteria.AddElementSet(instance);

            foreach (var identity in identities)
            {
                set.AddElementIdentity(identity);
            }

            return criteria;
        }
    }
}
