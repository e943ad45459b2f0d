/*
 * Turns report calendar identities into concrete calendar element identities for a calculation
 * date, and collects the ones the calendar provider cannot resolve in a
 * FilteredElementIdentitySet. Other kinds of identity pass through or are resolved one at a time.
 * A list made only of date parts is combined instead: parts are grouped by duration type and
 * sorted by rank, parts at or above the calendar's year duration pick a set of years, and
 * lower-ranked parts are resolved inside each of those years. Several remaining types are mapped
 * to the lowest-ranked one and intersected.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public static class CalendarElementResolver
    {
        /// <summary>
        /// Returns only the resolved identities of GetResolvedCalendarIdentitySet and drops its
        /// lists of unknown parts.
        /// </summary>
        public static IEnumerable<CalendarElementIdentity> ResolveCalendarIdentities(
            ICalendarProvider calendarProvider, IEnumerable<CalendarElementIdentity> identities, DateTime date)
        {
            return GetResolvedCalendarIdentitySet(calendarProvider, identities, date).FilteredIdentities.Cast<CalendarElementIdentity>();
        }

        /// <summary>
        /// Date parts that resolve on their own are held back and combined through ResolveDateParts
        /// only when every identity in the input is a date part. If any other identity appears,
        /// those held date parts are left out of the result.
        /// </summary>
        public static FilteredElementIdentitySet GetResolvedCalendarIdentitySet(
            ICalendarProvider calendarProvider, IEnumerable<CalendarElementIdentity> identities, DateTime date)
        {
            if (calendarProvider == null)
            {
                throw new ArgumentNullException("calendarProvider");
            }
            if (identities == null)
            {
                throw new ArgumentNullException("identities");
            }

            List<DatePartCalendarElementIdentity> dateParts = new List<DatePartCalendarElementIdentity>();
            var identitySet = new FilteredElementIdentitySet();
            // Set as soon as an identity that is not a date part is seen, which stops the combined
            // date part resolution after the loop.
            var doneProcessing = false;

            foreach (CalendarElementIdentity identity in identities)
            {
                var datePartIdentity = identity as DatePartCalendarElementIdentity;
                if (datePartIdentity != null)
                {
                    // Each date part is first checked alone against the date. One that fails here
                    // is reported as unknown and takes no part in the combination.
                    ReportCalendarElement calenderRowElement = calendarProvider.GetElement(datePartIdentity, date);
                    if (calenderRowElement == null)
                    {
                        identitySet.UnknownDateParts.Add(datePartIdentity);
                        continue;
                    }
                    dateParts.Add(datePartIdentity);
                }
                else
                {
                    doneProcessing = true;
                    var relativeIdentity = identity as RelativeCalendarElementIdentity;
                    if (relativeIdentity != null)
                    {
                        ReportCalendarElement refElement = calendarProvider.GetElement(relativeIdentity, date);
                        if (refElement != null)
                        {
                            // A resolved relative identity is replaced by the identity of the
                            // element it points to for this date.
                            identitySet.FilteredIdentities.Add(refElement.CalendarElementId);
                        }
                        else
                        {
                            identitySet.UnknownRelativeCalendarIdentities.Add(relativeIdentity);
                        }
                    }
                    else
                    {
                        identitySet.FilteredIdentities.Add(identity);
                    }
                }
            }

            // FilteredIdentities only gains entries in the branch that also sets doneProcessing.
            // So the combination runs only when every identity was a date part and at least one of
            // them resolved alone.
            if (identitySet.FilteredIdentities.Count > 0 || doneProcessing || dateParts.Count == 0)
            {
                return identitySet;
            }
            List<DatePartCalendarElementIdentity> unknownStandaloneParts;

            // Parts at or above the year rank that fail inside ResolveDateParts join the parts
            // already found unknown in the loop.
            identitySet.FilteredIdentities.AddRange(ResolveDateParts(calendarProvider, dateParts, date, out unknownStandaloneParts));
            unknownStandaloneParts.ForEach(p => identitySet.UnknownDateParts.Add(p));

            return identitySet;
        }

        /// <summary>
        /// Same as the private overload, but discards the list of parts that did not resolve.
        /// </summary>
        internal static IEnumerable<CalendarElementIdentity> ResolveDateParts(ICalendarProvider calendarProvider,
            IEnumerable<DatePartCalendarElementIdentity> dateParts, DateTime date)
        {
            List<DatePartCalendarElementIdentity> unknownStandaloneParts;
            return ResolveDateParts(calendarProvider, dateParts, date, out unknownStandaloneParts);
        }

        /// <summary>
        /// Parts whose duration type the provider does not return are dropped by the grouping, and
        /// are neither resolved nor reported. The result is empty when the calendar has no year
        /// duration.
        /// </summary>
        private static IEnumerable<CalendarElementIdentity> ResolveDateParts(ICalendarProvider calendarProvider,
            IEnumerable<DatePartCalendarElementIdentity> dateParts, DateTime date, out List<DatePartCalendarElementIdentity> unknownStandaloneParts)
        {
            if(calendarProvider == null)
            {
                throw new ArgumentNullException("calendarProvider");
            }
            if(dateParts.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "dateParts");
            }

            unknownStandaloneParts = new List<DatePartCalendarElementIdentity>();
            // Ascending rank puts the lowest-ranked type first. GetYearSet walks this list from
            // its end, and IntersectParts uses its first entry as the common type.
            List<DatePartSet> datePartSets = dateParts
                .GroupBy(p => calendarProvider.GetDurationType(p.DurationTypeId), p => new DatePartPair(p))
                .Where(p => p.Key != null)
                .OrderBy(p => p.Key.Rank)
                .Select(p => new DatePartSet(p.Key, p.ToList()))
                .ToList();

            SourceCalendar calendar = calendarProvider.GetCalendar(dateParts.First().CalendarId);
            if (calendar.YearDuration == null)
            {
                return Enumerable.Empty<CalendarElementIdentity>();
            }

            // Also removes every set ranked at or above the year from datePartSets, so only
            // lower-ranked sets reach the loop below.
            HashSet<ReportCalendarElement> uniqueYearSet = GetYearSet(calendarProvider, date, datePartSets, calendar, unknownStandaloneParts);

            var filteredIdentities = new List<CalendarElementIdentity>();
            // Each lower-ranked part is resolved once per year, so its ResolvedElements holds one
            // entry per year. With no lower-ranked sets, the years themselves are the result.
            foreach (ReportCalendarElement yearElement in uniqueYearSet)
            {
                if (datePartSets.Count > 0)
                {
                    foreach (DatePartSet dateGroup in datePartSets)
                    {
                        foreach (DatePartPair part in dateGroup.Parts)
                        {
                            ResolvePartByYear(calendarProvider, date, calendar, yearElement, part);
                        }
                    }
                }
                else
                {
                    filteredIdentities.Add(yearElement.CalendarElementId);
                }
            }

            // With one remaining type the result is the union over its parts. For example,
            // absolute month parts with ordinals 1 and 2 across two selected years give four
            // months.
            if (datePartSets.Count == 1)
            {
                foreach (DatePartPair part in datePartSets[0].Parts)
                {
                    filteredIdentities.AddRange(part.ResolvedElements.Select(r => r.CalendarElementId));
                }
            }
            else if (datePartSets.Count > 1)
            {
                IEnumerable<CalendarElementIdentity> results = IntersectParts(datePartSets, calendar);
                filteredIdentities.AddRange(results);
            }


            return filteredIdentities;
        }

        /// <summary>
        /// Walks the sets from the highest rank down. It stops at the first set ranked below the
        /// year, because the sorted list makes every earlier set lower too. Year-rank parts resolve
        /// directly to years, and higher-ranked parts contribute the year elements of their
        /// resolved element. Handled sets are removed, which is why the loop runs backwards.
        /// </summary>
        private static HashSet<ReportCalendarElement> GetYearSet(ICalendarProvider calendarProvider, DateTime date,
            List<DatePartSet> datePartSets, SourceCalendar calendar, List<DatePartCalendarElementIdentity> unresolvedStandaloneParts)
        {
            var uniqueYearSet = new HashSet<ReportCalendarElement>();
            for (int i = datePartSets.Count - 1; i >= 0; i--)
            {
                var set = datePartSets[i];
                if (set.DurationType.Rank > calendar.YearDuration.Rank)
                {
                    foreach (DatePartPair part in set.Parts)
                    {
                        ReportCalendarElement parentDateElement = ResolvePart(calendarProvider, date, calendar, part.Identity);
                        if (parentDateElement == null)
                        {
                            unresolvedStandaloneParts.Add(part.Identity);
                        }
                        // Null entries are skipped. The hash set keeps a year once even when
                        // several parts reach it.
                        foreach (ReportCalendarElement yearElement in calendar.GetElements(parentDateElement, calendar.YearDuration))
                        {
                            if (yearElement != null)
                            {
                                uniqueYearSet.Add(yearElement);
                            }
                        }
                    }
                    datePartSets.RemoveAt(i);
                }
                else if (set.DurationType.Rank == calendar.YearDuration.Rank)
                {
                    foreach (DatePartPair part in set.Parts)
                    {
                        ReportCalendarElement yearElement = ResolvePart(calendarProvider, date, calendar, part.Identity);
                        if (yearElement != null)
                        {
                            uniqueYearSet.Add(yearElement);
                        }
                        else
                        {
                            unresolvedStandaloneParts.Add(part.Identity);
                        }
                    }
                    datePartSets.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
            return uniqueYearSet;
        }

        /// <summary>
        /// An absolute part takes its ordinal within the year that ends at year.EndDate. A relative
        /// part first takes the ordinal the calculation date has for this type within its year,
        /// then finds the element with that ordinal in the given year, then applies the part's
        /// offset from that element's end date. This keeps the date's position in each selected
        /// year.
        /// </summary>
        private static void ResolvePartByYear(ICalendarProvider calendarProvider, DateTime date, SourceCalendar calendar, ReportCalendarElement year,
            DatePartPair part)
        {
            CalendarDurationType partType = calendarProvider.GetDurationType(part.Identity.DurationTypeId);
            if (!part.Identity.IsRelative)
            {
                part.ResolvedElements.Add(calendar.GetElementByOrdinal(partType, calendar.YearDuration, part.Identity.Ordinal, year.EndDate));
            }
            else
            {
                int elementOrdinal = calendar.GetElementOrdinal(partType, calendar.YearDuration, date);
                ReportCalendarElement currentYear = calendar.GetElementByOrdinal(partType, calendar.YearDuration, elementOrdinal, year.EndDate);
                var partElement = calendar.GetElement(partType, calendar.YearDuration, currentYear.EndDate, part.Identity.Offset);
                part.ResolvedElements.Add(partElement);
            }
        }

        /// <summary>
        /// Each set is converted to identities of the first, lowest-ranked duration type. Sets of
        /// that type contribute their resolved elements directly, and the others contribute what
        /// calendar.GetElements returns for each resolved element. For example, a month set {March}
        /// and a quarter set {Q1} whose months are January to March intersect to {March}.
        /// </summary>
        private static IEnumerable<CalendarElementIdentity> IntersectParts(List<DatePartSet> datePartSets, SourceCalendar calendar)
        {
            CalendarDurationType firstType = datePartSets[0].DurationType;

            var setLookUp = new HashSet<CalendarElementIdentity>[datePartSets.Count];
            for (int i = 0; i < setLookUp.Length; i++)
            {
                setLookUp[i] = new HashSet<CalendarElementIdentity>();
                if (datePartSets[i].DurationType == firstType)
                {
                    setLookUp[i].UnionWith(
                        datePartSets[i].Parts.SelectMany(e => e.ResolvedElements.Select(r => r.CalendarElementId))
                    );
                }
                else
                {
                    foreach (DatePartPair part in datePartSets[i].Parts)
                    {
                        foreach (ReportCalendarElement element in part.ResolvedElements)
                        {
                            setLookUp[i].UnionWith(
                                calendar.GetElements(element, firstType).Select(e => e.CalendarElementId)
                            );
                        }
                    }
                }
            }
            // The last set is reused as the accumulator and narrowed in place. An empty set
            // anywhere gives an empty result.
            HashSet<CalendarElementIdentity> uniqueSet = setLookUp[setLookUp.Length - 1];
            for (int i = setLookUp.Length - 2; i >= 0; i--)
            {
                uniqueSet.IntersectWith(setLookUp[i]);
            }
            return uniqueSet;
        }

        /// <summary>
        /// Resolves one date part alone against the date, and may return null, which callers record
        /// as unresolved. With a parent duration type, the ordinal or offset is passed along with
        /// that parent type and the date. Without one, an absolute ordinal is looked up without the
        /// date.
        /// </summary>
        private static ReportCalendarElement ResolvePart(ICalendarProvider calendarProvider,
            DateTime date, SourceCalendar calendar, DatePartCalendarElementIdentity part)
        {
            CalendarDurationType partType = calendarProvider.GetDurationType(part.DurationTypeId);
            CalendarDurationType parentType = calendarProvider.GetDurationType(part.ParentDurationTypeId);
            ReportCalendarElement partElement = null;

            if(parentType != null)
            {
                if(part.IsRelative)
                {
                    partElement = calendar.GetElement(partType, parentType, date, part.Offset);
                }
                else
                {
                    partElement = calendar.GetElementByOrdinal(partType, parentType, part.Ordinal, date);
                }
            }
            else
            {
                if (part.IsRelative)
                {
                    partElement = calendar.GetElement(partType, date, part.Offset);
                }
                else
                {
                    partElement = calendar.GetElementByOrdinal(partType, part.Ordinal);
                }
            }
            return partElement;
        }

        /// <summary>
        /// Pairs a date part with the elements found for it; ResolvePartByYear adds one element per
        /// year.
        /// </summary>
        private class DatePartPair
        {
            public DatePartCalendarElementIdentity Identity { get; }
            public List<ReportCalendarElement> ResolvedElements { get; } =
                new List<ReportCalendarElement>();

            public DatePartPair(DatePartCalendarElementIdentity identity)
            {
                Identity = identity;
            }
        }

        /// <summary>
        /// Holds all parts of one duration type, as built by the grouping in ResolveDateParts.
        /// </summary>
        private class DatePartSet
        {
            public IList<DatePartPair> Parts { get; set; }

            public CalendarDurationType DurationType { get; set; }

            public DatePartSet(CalendarDurationType durationType, IList<DatePartPair> parts)
            {
                Parts = parts;
                DurationType = durationType;
            }
        }
    }
}
