using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides helper methods for ReportElement and ReportElement style objects.
    /// </summary>
    public class ReportElementHelper
    {
        private readonly ReportElementResult elementResult;
        private readonly DataInstance instance;
        private readonly ICalendarProvider calendarProvider;

        /// <summary>
        /// Creates a new ReportElementHelper, which provides helper methods for interfacing with the supplied
        /// ReportElementResult.
        /// </summary>
        /// <param name="elementResult">The report elements the helper methods will operate on.</param>
        public ReportElementHelper(ReportElementResult elementResult, DataInstance instance, ICalendarProvider calendarProvider)
        {
            GeneralUtility.CheckNotNull(elementResult, nameof(elementResult));
            GeneralUtility.CheckNotNull(instance, nameof(instance));
            GeneralUtility.CheckNotNull(calendarProvider, nameof(calendarProvider));
            this.elementResult = elementResult;
            this.instance = instance;
            this.calendarProvider = calendarProvider;
        }

        /// <summary>
        /// Generates a report element criteria that only contains exact element identities.
        /// </summary>
        /// <param name="properties">The properties to generate the criteria from.</param>
        /// <param name="reportDate">The date to use when getting offset durations.</param>
        /// <returns>The report element criteria that filters for the element identities for the specified properties.</returns>
        public ReportElementCriteria GetFilteredElementCriteria(CoordinateProperties properties, DateTime reportDate)
        {
            GeneralUtility.CheckNotNull(properties, nameof(properties));
            return new ReportElementCriteria(GetFilteredElementIdentities(properties, reportDate).FilteredIdentities);
        }

        /// <summary>
        /// Generates a filtered element identity set that only contains exact element identities.
        /// </summary>
        /// <param name="properties">The properties to generate the filtered element identity set from.</param>
        /// <param name="reportDate">The date to use when getting offset durations.</param>
        /// <param name="excludeCalendarDateParts">Whether the calendar date parts should be excluded from the filtered element identities.</param>
        /// <returns>The filtered element identity set that filters for the element identities for the specified properties.</returns>
        public FilteredElementIdentitySet GetFilteredElementIdentities(
            CoordinateProperties properties, DateTime reportDate, bool excludeCalendarDateParts)
        {
            GeneralUtility.CheckNotNull(properties, nameof(properties));
            var result = new FilteredElementIdentitySet();
            foreach (ReportElementIdentity identity in properties.GetElementIdentities(
                instance, calendarProvider, reportDate, excludeCalendarDateParts))
            {
                // Identities that resolve to a node are kept for the criteria; every other
                // identity is sorted into one of the unknown or unresolved buckets below, so each
                // identity lands in exactly one collection.
                if (elementResult.GetElementNode(identity) is {})
                {
                    result.FilteredIdentities.Add(identity);
                    // A restricted type is recorded once per matching identity; duplicates in
                    // RestrictedTypes depend on the set type behind it.
                    if (elementResult.IsTypeRestricted(identity.ElementType))
                    {
                        result.RestrictedTypes.Add(identity.ElementType);
                    }
                }
                else if (elementResult.GetResolvedElementType(identity.ElementType).KnownElementType ==
                    KnownElementType.Duration)
                {
                    if (identity is RelativeCalendarElementIdentity calendarIdentity)
                    {
                        result.UnknownRelativeCalendarIdentities.Add(calendarIdentity);
                    }
                    else if (identity is DatePartCalendarElementIdentity datePartIdentity)
                    {
                        // When date parts are excluded, the identity is only flagged on the set
                        // and not added to any list.
                        if (excludeCalendarDateParts)
                        {
                            result.AreDatePartsExcluded = true;
                        }
                        //  the durationType was generated in fall back, durationType is null
                        else if (calendarProvider.GetDurationType(datePartIdentity.DurationTypeId) == null
                            || !string.IsNullOrEmpty(datePartIdentity.ParentDurationTypeId)
                            && !datePartIdentity.ParentDurationTypeId.EqualsInvariant("0")
                            && calendarProvider.GetDurationType(datePartIdentity.ParentDurationTypeId) == null)
                        {
                            result.UnknownDateParts.Add(datePartIdentity);
                        }
                        else
                        {
                            // With a real parent, the date part counts as unresolved without
                            // asking the calendar; without one, it is unresolved only if the
                            // calendar can produce an element for the report date.
                            if (!string.IsNullOrEmpty(datePartIdentity.ParentDurationTypeId) &&
                                    !datePartIdentity.ParentDurationTypeId.EqualsInvariant("0")
                                || calendarProvider.GetElement(datePartIdentity, reportDate) is {})
                            {
                                result.UnresolvedDateParts.Add(datePartIdentity);
                            }
                            else
                            {
                                result.UnknownDateParts.Add(datePartIdentity);
                            }
                        }
                    }
                    else
                    {
                        result.UnknownIdentities.Add(identity);
                    }
                }
                else
                {
                    result.UnknownIdentities.Add(identity);
                }
            }

            return result;
        }

        /// <summary>
        /// Generates a filtered element identity set that only contains exact element identities.
        /// </summary>
        /// <param name="properties">The properties to generate the filtered element identity set from.</param>
        /// <param name="reportDate">The date to use when getting offset durations.</param>
        /// <returns>The filtered element identity set that filters for the element identities for the specified properties.</returns>
        public FilteredElementIdentitySet GetFilteredElementIdentities(CoordinateProperties properties, DateTime reportDate)
            => GetFilteredElementIdentities(properties, reportDate, false);

        /// <summary>
        /// Gets the display name for a given <see cref="ReportElementType" />.
        /// </summary>
        /// <param name="type">The element type to get the name for.</param>
        /// <returns>The display name for the supplied report element type.</returns>
        public string GetElementTypeName(ReportElementType type)
        {
            GeneralUtility.CheckNotNull(type, nameof(type));
            // Prefers the name held by the element result for this type id and falls back to the
            // type's own name when the result has no such type.
            return elementResult.GetElementType(type.Id)?.Name ?? type.Name;
        }

        /// <summary>
        /// Validates that criteria matches the requirements of the result.
        /// </summary>
        /// <param name="criteria">The criteria to validate.</param>
        /// <returns>
        /// The missing required type message if the criteria does not match the requirements of the result; otherwise,
        /// null.
        /// </returns>
        public string GetMissingRequiredTypeMessage(ReportElementCriteria criteria)
        {
            // Sets are checked in order and only the first unmatched set's message is returned; an
            // empty RequiredElementTypeSets always yields null.
            foreach (var requiredTypeSet in elementResult.RequiredElementTypeSets)
            {
                if (!requiredTypeSet.HasMatch(criteria))
                {
                    return requiredTypeSet.ErrorMessage;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the leaf <see cref="ReportElementNode">nodes</see> belonging to the subtree defined by the
        /// supplied element type to use as a restriction for a report item.
        /// </summary>
        /// <param name="elementType">The element type defining a subtree to be used as a restriction.</param>
        /// <returns>The set of <see cref="ReportElement" />s defining the restricted set.</returns>
        public IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType)
            => elementResult.GetRestrictedElements(elementType);
    }
}
