/*
 * Turns planning calendar element identities, optionally paired with a context element, into
 * request elements for the planning service, and remembers which input combinations produced each
 * request element. GetCalendarElement builds the element through CreateElement, hashes its content
 * keys and files the combination's criteria under that hash. GetCriteria later hashes the content
 * keys of coordinate elements the same way to look those criteria back up. Criteria can only be
 * found for elements built earlier through GetCalendarElement on the same instance. Context
 * conversion uses only the first calendar of the result and its duration types, ordered from
 * highest to lowest rank.
 */
#region using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client.CustomReportValues;
using ComplexType = ElvaVio.Planning.Client.ComplexType;
using RequestElement = ElvaVio.Planning.Client.CustomReportValues.RequestElement;

#endregion

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CalendarConverter
    {
        #region Fields

        private readonly CalendarResult calendarResult;
        private SourceCalendar calendar;
        /// <summary>
        /// Duration types of the calendar, highest rank first. GetToDateElement relies on this
        /// order when it takes the first type ranked below a context.
        /// </summary>
        private List<PlanningCalendarDurationType> durationTypesByRank;
        /// <summary>
        /// The type flagged IsDefault. The constructor guarantees it is non-null, and beginning
        /// balances of a higher-ranked context are narrowed to it.
        /// </summary>
        private readonly PlanningCalendarDurationType defaultDurationType;

        /// <summary>
        /// A map of Planning element combinations than can be mapped to a single planning element.
        /// </summary>
        /// <remarks>
        /// Note that the hashcode of the element combinations and not the code of the element combinations should be used for lookups.
        /// </remarks>
        private readonly Dictionary<int, HashSet<ReportElementCriteria>> calendarElementMapping = new Dictionary<int, HashSet<ReportElementCriteria>>();
        #endregion

        #region Constructors

        public CalendarConverter(CalendarResult calendarResult)
        {
            if (calendarResult == null)
            {
                throw new ArgumentNullException("calendarResult");
            }

            this.calendarResult = calendarResult;
            // Only the first calendar is used, and First throws if Calendars is empty.
            calendar = this.calendarResult.Calendars.First();
            durationTypesByRank = calendar.DurationTypes.Cast<PlanningCalendarDurationType>().OrderByDescending(dt => dt.Rank).ToList();
            // If several types are flagged as default, the highest-ranked one wins because the
            // list is already ordered by rank.
            defaultDurationType = durationTypesByRank.FirstOrDefault(d => d.IsDefault);

            if (defaultDurationType == null)
            {
                throw new PlanningDataSourceException("A default duration type was expected, but not found.");
            }
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Gets a Calendar element for the calendar elements and context.
        /// </summary>
        /// <param name="calendarElements">The calendar elements to use.</param>
        /// <param name="contextId">The context to use.</param>
        /// <returns>The Calendar element corresponding to the element combination.</returns>
        public RequestElement GetCalendarElement(IEnumerable<PlanningCalendarElementIdentity> calendarElements, PlanningContextElementIdentity contextId)
        {
            if (calendarElements == null)
            {
                throw new ArgumentNullException("calendarElements");
            }
            // A null context is allowed and yields a plain element or rollup. A non-null context
            // must be of the context element type.
            if (contextId != null && !(contextId.PlanningElementType.Equals(PlanningElementType.ContextElementType)))
            {
                throw new ArgumentException("Value's type must be ContextElementType.", "contextId");
            }

            RequestElement element = CreateElement(calendarElements, contextId);

            // The key comes from the built request element, not from the input ids. Different
            // combinations that build the same element therefore share one set; for example, ids
            // 5,5 and id 5 both become Element "5".
            int key = GetElementHashCode(element);
            HashSet<ReportElementCriteria> reportElementCriteria;
            if (!calendarElementMapping.TryGetValue(key, out reportElementCriteria))
            {
                reportElementCriteria = new HashSet<ReportElementCriteria>();
                calendarElementMapping.Add(key, reportElementCriteria);
            }
            // The stored criteria keep the original ids plus the context, so a later lookup
            // returns every combination behind a shared element.
            var criteria = new ReportElementIdentityCollection(calendarElements);
            if (contextId != null)
            {
                criteria.Add(contextId);
            }
            var entityElementCriteria = new ReportElementCriteria(criteria);
            reportElementCriteria.Add(entityElementCriteria);
            return element;
        }

        /// <summary>
        /// Gets the criteria for the elements.
        /// </summary>
        /// <param name="coordinateElements">The coordinate elements to use.</param>
        /// <returns>The criteria required to retrieve the calendar elements.</returns>
        public IEnumerable<ReportElementCriteria> GetCriteria(IEnumerable<CoordinateElement> coordinateElements)
        {
            if (coordinateElements == null)
            {
                throw new ArgumentNullException("coordinateElements");
            }

            // Content keys are sorted before they are combined, so the key does not depend on the
            // order of the coordinate elements; GetElementHashCode sorts a Rollup the same way.
            int key = GeneralUtility.CombineHashCodes(from ce in coordinateElements
                                                      orderby ce.ContentKey
                                                      select ce.ContentKey);

            calendarElementMapping.TryGetValue(key, out HashSet<ReportElementCriteria> set);

            // An unknown key yields an empty sequence, never null.
            return set ?? Enumerable.Empty<ReportElementCriteria>();
        }

        #endregion

        /// <summary>
        /// Duplicate ids are removed first. A single remaining id gives an Element keyed by that id
        /// in invariant digits, so ids 7,7 give Element "7", while ids 7,9 give a Rollup of "7" and
        /// "9".
        /// </summary>
        internal static RequestElement CreateElement(IEnumerable<PlanningCalendarElementIdentity> calendarElements)
        {
            if (calendarElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "calendarElements");
            }

            var elementIds = new List<int>(calendarElements.Select(e => e.Id).Distinct());
            if (elementIds.Count == 1)
            {
                return new Element(elementIds[0].ToString(CultureInfo.InvariantCulture));
            }

            var rollup = new Rollup();
            foreach (int id in elementIds)
            {
                rollup.AddElement(id.ToString(CultureInfo.InvariantCulture));
            }
            return rollup;
        }

        internal RequestElement CreateElement(IEnumerable<PlanningCalendarElementIdentity> calendarElements, PlanningContextElementIdentity contextId)
        {
            if (calendarElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "calendarElements");
            }

            if (contextId == null)
            {
                return CreateElement(calendarElements);
            }

            // With several calendar elements, only the one with the latest EndDate carries the
            // context; for example, January, February and March resolve to March.
            var id = calendarElements.HasOnlyOneItem()
                         ? calendarElements.First()
                         : calendarElements.Select(e => calendar.GetElement(e))
                                           .OrderByDescending(e => e.EndDate)
                                           .First().Id as PlanningCalendarElementIdentity;

            // The context's related duration type is looked up by its id string and must be a
            // PlanningCalendarDurationType.
            var contextType = calendar.GetDurationType(contextId.RelatedDurationTypeId.ToString(CultureInfo.InvariantCulture)) as PlanningCalendarDurationType;
            if (contextType == null)
            {
                throw new PlanningDataSourceException("Unexpected context type.");
            }

            ReportCalendarElement element = calendar.GetElement(id);
            if (element == null)
            {
                throw new PlanningDataSourceException("The calendar doesn't contain an element for ID " + id.Id.ToString(CultureInfo.InvariantCulture));
            }

            if (contextId.IsBeginningBalance)
            {
                return GetBeginningBalanceElement(contextType, element);
            }

            return GetToDateElement(id, contextType, element);
        }

        private TimeElement GetToDateElement(PlanningCalendarElementIdentity calendarElementId, PlanningCalendarDurationType contextDurationType, ReportCalendarElement element)
        {
            // Higher rank is the coarser duration. An element ranked at or above the context
            // cannot itself be the as-of point, so it is replaced by the last element of the
            // highest type ranked below the context. With ranks month 1, quarter 2 and year 3, a
            // year with a quarter context gives 3 >= 2, picks month, and uses the year's last
            // month as AsOf.
            if (element.DurationType.Rank >= contextDurationType.Rank)
            {
                var durationType = durationTypesByRank.FirstOrDefault(dt => dt.Rank < contextDurationType.Rank);
                var endof = calendar.GetElements(element, durationType).ToList();

                if (endof.Count == 0)
                {
                    throw new PlanningDataSourceException(String.Format(CultureInfo.CurrentCulture, "No elements returned for conversion of element with end date {0} and duration type {1} to target duration type {2}.", element.EndDate, element.DurationType.Name, durationType.Name));
                }

                calendarElementId = endof.Last().CalendarElementId as PlanningCalendarElementIdentity;
            }

            // AsOf is the resolved element id, and StratumId comes from the context type.
            return new TimeElement
            {
                AsOf = calendarElementId.Id.ToString(CultureInfo.InvariantCulture),
                ComplexType = ComplexType.ToDate,
                StratumId = contextDurationType.StratumId.ToString(CultureInfo.InvariantCulture)
            };
        }

        private Element GetBeginningBalanceElement(CalendarDurationType contextDurationType, ReportCalendarElement element)
        {
            // The calendar is asked for the element of the context's type at offset -1 from the
            // input element's end date, and that element replaces the input.
            element = calendar.GetElement(contextDurationType, element.EndDate, -1);
            // When the context ranks above the default type, the result is narrowed to the last
            // default-type element that GetElements returns for it. With a month default, a year
            // beginning balance ends on that year's last month.
            if (contextDurationType.Rank > defaultDurationType.Rank)
            {
                var elements = calendar.GetElements(element, defaultDurationType).ToArray();
                if (elements.Length == 0)
                {
                    throw new PlanningDataSourceException(string.Format(CultureInfo.CurrentCulture, "No elements returned for conversion of element with end date {0} and duration type {1} to target duration type {2}.", element.EndDate, element.DurationType.Name, defaultDurationType.Name));
                }

                element = elements.Last();
            }

            var result = new Element();
            result.Id = (element.Id as PlanningCalendarElementIdentity).Id.ToString(CultureInfo.InvariantCulture);
            return result;
        }

        private static int GetElementHashCode(RequestElement element)
        {
            // A rollup's key combines its members' content keys in sorted order, so member order
            // does not change the key.
            if (element is Rollup rollup)
            {
                return GeneralUtility.CombineHashCodes(from e in rollup.Elements
                                                       orderby e.ContentKey
                                                       select e.ContentKey);
            }

            if (element is Element singleElement)
            {
                return singleElement.ContentKey.GetHashCode();
            }
            // Anything that is neither a Rollup nor an Element gets key 0, so all such elements
            // share one set in the mapping.
            return 0;
        }
        #endregion
    }
}
