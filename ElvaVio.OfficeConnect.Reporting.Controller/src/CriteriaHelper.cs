using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// A class used to update cells and criteria based on a specified set of options.
    /// </summary>
    public class CriteriaHelper
    {
        /// <summary>
        /// Updaters run in insertion order: currency first, then restricted types.
        /// </summary>
        private readonly List<ICriteriaUpdater> elementHelpers;
        private readonly ICalendarProvider calendarProvider;
        private readonly ReportContext reportContext;

        private IReportElementResultProvider ElementResultProvider => reportContext?.ElementResultProvider;

        /// <summary>
        /// Gets the <see cref="DataInstance"/> the criteria is being updated for.
        /// </summary>
        public DataInstance DataInstance => reportContext?.DataInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="CriteriaHelper"/> class.
        /// </summary>
        /// <param name="reportContext">The <see cref="ReportContext"/> this criteria helper is operating in.</param>
        /// <param name="calendarProvider">A calendarProvider to resolve dynamic calendar elements.</param>
        /// <param name="useCorporateCurrency">Whether or not the data is being retrieved using Corporate Currency.</param>
        public CriteriaHelper(ReportContext reportContext, ICalendarProvider calendarProvider, bool useCorporateCurrency)
        {
            // reportContext is required, but calendarProvider may be null; it is passed on to
            // calendar resolution unchecked.
            GeneralUtility.CheckNotNull(reportContext, nameof(reportContext));
            this.reportContext = reportContext;
            this.calendarProvider = calendarProvider;

            this.elementHelpers = new List<ICriteriaUpdater>();
            // Without a hierarchy result no updaters are added, so UpdateCriteria returns the
            // input criteria unchanged.
            if (this.reportContext?.HierarchyResult != null)
            {
                this.elementHelpers.Add(new CurrencyHelper(this.reportContext?.DataInstance, this.reportContext?.HierarchyResult, useCorporateCurrency));
                this.elementHelpers.Add(new RestrictedTypeElementCriteriaUpdater(this.reportContext?.DataInstance, this.reportContext.ElementResultProvider));
            }
        }

        /// <summary>
        /// Updates and applies logic to a single criteria, based on options in the provided CriteriaProviderOptions.
        /// </summary>
        /// <param name="criteria">The criteria that is to be updated.</param>
        /// <returns>The final criteria used to retrieve data, or null if the criteria parameter is null.</returns>
        public ReportCriteria UpdateCriteria(ReportCriteria criteria)
        {
            // Falls back to CriteriaProviderOptions.None when the context has no options.
            return this.UpdateCriteria(criteria, this.reportContext?.CriteriaProviderOptions ?? CriteriaProviderOptions.None);
        }

        /// <summary>
        /// Updates and applies logic to a single criteria, based on options in the provided CriteriaProviderOptions.
        /// </summary>
        /// <param name="criteria">The criteria that is to be updated.</param>
        /// <param name="options">CriteriaProviderOptions that CriteriaHelper should apply when updating criteria.</param>
        /// <returns>The final criteria used to retrieve data, or null if the criteria parameter is null.</returns>
        public ReportCriteria UpdateCriteria(ReportCriteria criteria, CriteriaProviderOptions options)
        {
            if (criteria == null)
            {
                return null;
            }

            // If at least one element requires changes, we will need to make a deep clone of the criteria.
            // If no updates are required, then we will avoid the extra clone.
            bool requireChanges = false;
            // Operation info is collected first so the clone decision is made once, before any
            // updater mutates the criteria.
            List<(ICriteriaUpdater UpdateHelper, CriteriaOperationInfo opInfo)> operationList = new List<(ICriteriaUpdater UpdateHelper, CriteriaOperationInfo opInfo)>();

            // Based on helper classes we have available, figure out which options we can explicitly honor at this time
            foreach (var elementHelper in this.elementHelpers)
            {
                var opInfo = elementHelper.GetOperationInfo(options, criteria);
                if (opInfo.IsOperationRequired)
                {
                    operationList.Add((elementHelper, opInfo));
                    // One updater needing changes is enough to force a clone for all of them.
                    requireChanges |= opInfo.RequiresChanges;
                }
            }

            if (requireChanges)
            {
                // Clones so updaters do not mutate the caller's criteria; when no clone is made,
                // updaters receive the original instance.
                criteria = criteria.DeepClone() as ReportCriteria;
            }

            // Finally, perform the option operations for each criteria.
            foreach (var (UpdateHelper, opInfo) in operationList)
            {
                UpdateHelper.UpdateCriteria(criteria, opInfo);
            }

            return criteria;
        }

        /// <summary>
        /// Updates and applies logic to a single criteria, based on options in the provided CriteriaProviderOptions.
        /// </summary>
        /// <param name="criteria">The criteria that is to be updated.</param>
        /// <param name="options">CriteriaProviderOptions that CriteriaHelper should apply when updating criteria.</param>
        /// <returns>The final criteria used to retrieve data, or null if the criteria argument is null.</returns>
        public ReportCriteria UpdateFilteredCriteria(ReportCriteria criteria, CriteriaProviderOptions options)
        {
            GeneralUtility.CheckNotNull(criteria, nameof(criteria));
            // Deleted elements are removed before options are applied, so updaters never see them.
            return this.UpdateCriteria(this.GetFilteredCriteria(criteria), options);
        }

        /// <summary>
        /// Updates and applies logic to a single criteria, based on the current options in the CriteriaProviderOptions property.
        /// </summary>
        /// <param name="criteria">The criteria that is to be updated.</param>
        /// <returns>The final criteria used to retrieve data, or null if the criteria argument is null.</returns>
        public ReportCriteria UpdateFilteredCriteria(ReportCriteria criteria)
        {
            GeneralUtility.CheckNotNull(criteria, nameof(criteria));
            return this.UpdateCriteria(this.GetFilteredCriteria(criteria));
        }

        private ReportCriteria GetFilteredCriteria(ReportCriteria criteria)
        {
            // A fresh criteria with a single element set for this instance; only used if something
            // was dropped.
            var filteredCriteria = new ReportCriteria();

            var filteredElementSet = filteredCriteria.AddElementSet(this.DataInstance);

            bool foundDeadElements = false;
            // Only elements for this helper's DataInstance are copied; element sets for other
            // instances are not carried over.
            foreach (var element in criteria.GetElementIdentities(this.DataInstance))
            {
                if (this.IsDeleted(element))
                {
                    foundDeadElements = true;
                }
                else
                {
                    filteredElementSet.AddElementIdentity(element);
                }
            }

            // The original is returned untouched when nothing was deleted, which avoids rebuilding
            // it.
            if (foundDeadElements)
            {
                criteria = filteredCriteria;
            }
            
            return criteria;
        }

        /// <summary>
        /// Given a criteria that may contain dynamic calendar elements, this method returns an enumeration of CalendarElementIdenties, where it will optionally resolve some or all of the calendar elements to a collection of physical calendar elements.
        /// Overridden elements will be found in different dimenions, for example, "Worksheet", "Line Item", and "Management Driver" may all have users specifying a single physical "Current" element.  So we need to store on a per-dimension basis.
        /// </summary>
        /// <param name="criteria">The report criteria containing the relative calendar elements.</param>
        public IEnumerable<CalendarElementIdentity> ResolveCalendarCriteria(ReportCriteria criteria)
        {
            if (criteria == null)
            {
                throw new System.ArgumentNullException(nameof(criteria));
            }

            // Only relative calendar elements are collected; ToArray keeps the later removal from
            // changing this list.
            var relativeCalendarElements = criteria.GetElementSet(this.DataInstance)?.ElementIdentities(ReportElementFilterOptions.AllEnabled | ReportElementFilterOptions.CalendarElements).Cast<CalendarElementIdentity>().ToArray();
            if (relativeCalendarElements == null || relativeCalendarElements.Length == 0)
            {
                // An empty result means there was nothing to resolve; the criteria is not
                // modified.
                return Enumerable.Empty<CalendarElementIdentity>();
            }

            // Call calendar service, resolves both known and unknown identities
            var resolvedIdentities = CalendarElementResolver.GetResolvedCalendarIdentitySet(this.calendarProvider, relativeCalendarElements, this.reportContext.ReportDate);

            // Elements are removed by type, so every element of a relative type is replaced,
            // whether or not it was relative.
            var types = new HashSet<ReportElementType>(relativeCalendarElements.Select(c => c.ElementType));

            // Remove any calculated calendar elements from the final list
            criteria.GetElementSet(this.DataInstance).RemoveWhere(t => types.Contains(t));

            // Get freshly resolved data from the service
            foreach (var id in resolvedIdentities.FilteredIdentities)
            {
                // This mutates the caller's criteria in place rather than a copy.
                criteria.GetElementSet(this.DataInstance).AddElementIdentity(id);
            }

            // If our cache was empty, let the caller know that something is wrong, otherwise return anything we tried but failed to resolve.
            return resolvedIdentities.AllIdentities.Any()
                    ? resolvedIdentities.HasUnknownRelativeCalendarIdentities
                        ? resolvedIdentities.UnknownRelativeCalendarIdentities
                        : (resolvedIdentities.HasUnresolvedDateParts ? (IEnumerable<CalendarElementIdentity>)resolvedIdentities.UnresolvedDateParts : Enumerable.Empty<CalendarElementIdentity>()).Concat(
                         resolvedIdentities.HasUnknownDateParts ? (IEnumerable<CalendarElementIdentity>)resolvedIdentities.UnknownDateParts : Enumerable.Empty<CalendarElementIdentity>())
                    : relativeCalendarElements;

        }

        /// <summary>
        /// Organization elements are checked against the hierarchy; a missing hierarchy result
        /// counts as not deleted.
        /// </summary>
        private bool IsDeleted(ReportElementIdentity identity)
        {
            if (identity is IOrganizationHierarchyIdentity organizationElement)
            {
                return reportContext.HierarchyResult?.IsKnownHierarchyElement(organizationElement) == false;
            }

            // Other elements count as deleted only when a provider exists and has no node for
            // them.
            return (this.ElementResultProvider != null) && (this.ElementResultProvider.GetNode(identity) == null);
        }
    }
}
