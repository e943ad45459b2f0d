using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents the calendar and how calendar element lookups work.
    /// </summary>
    public class SourceCalendar
    {
        // Qualifies the "not found" result for certain calendar lookup operations.
        const int ItemNotFound = -1;

        /// <summary>
        /// Gets the identity for the calendar.
        /// </summary>
        public CalendarIdentity Id { get; }

        /// <summary>
        /// Gets the name of the calendar.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the description of the calendar.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the year duration type for this calendar.
        /// </summary>
        public CalendarDurationType YearDuration { get; }

        /// <summary>
        /// Gets the start date of this calendar.
        /// </summary>
        public DateTime StartDate { get; } = DateTime.MaxValue;

        /// <summary>
        /// Gets the end date of this calendar.
        /// </summary>
        public DateTime EndDate { get; } = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of <see cref="SourceCalendar"/>.
        /// </summary>
        /// <param name="id">The identity of the calendar.</param>
        /// <param name="name">The name of the calendar.</param>
        /// <param name="description">The description of the calendar.</param>
        /// <param name="calendarElements">A sequence of calendar elements detailing the calendar elements like years, quarters, etc.</param>
        public SourceCalendar(CalendarIdentity id, string name, string description, IEnumerable<ReportCalendarElement> calendarElements)
        {
            // The elements are grouped into one list per duration type, keyed by end date. Every
            // lookup below depends on this grouping.
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (calendarElements.IsNullOrEmpty())
                throw new ArgumentException("Value can't be null or empty.", nameof(calendarElements));
            Id = id;
            Name = name;
            Description = description;

            foreach (ReportCalendarElement calendarElement in calendarElements)
            {
                SortedList<DateTime, ReportCalendarElement> elementsByDate;
                // The dictionary key uses CalendarDurationType equality, which compares Id. Two
                // instances with the same Id share one list.
                if (!elementsByDuration.TryGetValue(calendarElement.DurationType, out elementsByDate))
                {
                    elementsByDate = new SortedList<DateTime, ReportCalendarElement>();
                    elementsByDuration.Add(calendarElement.DurationType, elementsByDate);
                    // This runs only when a type is first seen, so Add never meets a duplicate Id
                    // here.
                    durationTypes.Add(calendarElement.DurationType.Id, calendarElement.DurationType);

                    // If this is the year duration type, save a reference in a less generic form.
                    if (calendarElement.DurationType.IsYear)
                        YearDuration = calendarElement.DurationType;
                }

                // End dates must be unique within a type because they are the SortedList keys.
                // Exact end-date lookups and the binary searches rely on this.
                if (elementsByDate.ContainsKey(calendarElement.EndDate))
                {
                    throw new DataAdapterException("Calendar contains multiple elements with the same duration type and end date.");
                }

                // StartDate and EndDate begin at MaxValue and MinValue, so the first element
                // replaces both. The non-empty check above ensures they are always set. The range
                // spans the earliest start to the latest end across all types.
                if (calendarElement.StartDate < StartDate)
                    StartDate = calendarElement.StartDate;

                if (calendarElement.EndDate > EndDate)
                    EndDate = calendarElement.EndDate;

                // SortedList keeps each type's elements in ascending end-date order. The date
                // binary search in GetIndex also assumes that elements of one type don't overlap.
                elementsByDate.Add(calendarElement.EndDate, calendarElement);
                // Dictionary.Add throws ArgumentException on a repeated element Id, which aborts
                // construction.
                elementsById.Add(calendarElement.CalendarElementId, calendarElement);
            }
        }

        /// <summary>
        /// Gets all of the duration types for the calendar.
        /// </summary>
        public IEnumerable<CalendarDurationType> DurationTypes => elementsByDuration.Keys;

        /// <summary>
        /// Gets the duration type object for a given duration type Id.
        /// </summary>
        /// <param name="id">The id of the desired duration type.</param>
        /// <returns>The corresponding duration type.  Null of the type isn't part of the calendar.</returns>
        public CalendarDurationType GetDurationType(string id)
        {
            CalendarDurationType cdt;
            // TryGetValue leaves the result null when the Id isn't in this calendar.
            durationTypes.TryGetValue(id, out cdt);
            return cdt;
        }

        /// <summary>
        /// Determines whether the calendar contains a particular date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        /// <returns>true if the date is in the range for this calendar, otherwise false.</returns>
        public bool Contains(DateTime date)
        {
            // Both bounds are inclusive. A date in a gap between elements still counts as
            // contained, so per-type lookups can still find nothing.
            return date.Date >= StartDate && date.Date <= EndDate;
        }

        /// <summary>
        /// Gets the calendar elements for a given duration type.
        /// </summary>
        /// <param name="durationType">The duration type to request.</param>
        /// <returns>An enumeration of the calendar elements.  These will be ordered by end date ascending.</returns>
        public IEnumerable<ReportCalendarElement> Elements(CalendarDurationType durationType)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            // Returns null, not an empty sequence, when the calendar has no elements of this type.
            return GetList(durationType)?.Values;
        }

        /// <summary>
        /// Gets an element by duration type and end date.
        /// </summary>
        /// <param name="durationType">The duration type to request.</param>
        /// <param name="endDate">The end date of the desired element.  This must match exactly.</param>
        /// <returns>A calendar element that matches the description or null if no element exists.</returns>
        public ReportCalendarElement GetElementByEndDate(CalendarDurationType durationType, DateTime endDate)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            CheckDate(endDate, nameof(endDate));
            ReportCalendarElement result = null;
            // The key must match exactly, time of day included. An absent type or a missing date
            // gives null.
            GetList(durationType)?.TryGetValue(endDate, out result);
            return result;
        }

        /// <summary>
        /// Retrieves an element by its Id.
        /// </summary>
        /// <param name="identity">The Id of the element to retrieve</param>
        /// <returns>The element if it exists, otherwise null.</returns>
        public ReportCalendarElement GetElement(CalendarElementIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            ReportCalendarElement element;
            elementsById.TryGetValue(identity, out element);
            return element;
        }

        /// <summary>
        /// Gets a calendar element containing the date for a given duration type.
        /// </summary>
        /// <param name="durationType">The duration type that the element must match.</param>
        /// <param name="date">The date that should be contained by the element.</param>
        /// <returns>A calendar element that matches the description or null if no element exists.</returns>
        public ReportCalendarElement GetElement(CalendarDurationType durationType, DateTime date)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            CheckDate(date, nameof(date));
            // The exact end-date hit is a keyed lookup. Only on a miss does this fall back to a
            // linear scan, which returns the first containing element in end-date order.
            ReportCalendarElement result = GetElementByEndDate(durationType, date);
            if (result != null)
                return result;
            SortedList<DateTime, ReportCalendarElement> list = GetList(durationType);
            return list?.Values.FirstOrDefault(e => e.Contains(date));
        }

        /// <summary>
        /// Gets a calendar element with a given offset relative to the element that contains a given date.
        /// </summary>
        /// <param name="durationType">The duration type that the element must match.</param>
        /// <param name="date">The date that is contained by the base calendar.</param>
        /// <param name="offset">The distance between the base calendar element and the element that will be returned.  This can be negative.</param>
        /// <returns>A calendar element that matches the description or null if no element exists.</returns>
        public ReportCalendarElement GetElement(CalendarDurationType durationType, DateTime date, int offset)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            CheckDate(date, nameof(date));
            //First, grab the elements.
            SortedList<DateTime, ReportCalendarElement> list = GetList(durationType);
            if (list == null) return null;

            //Next, find the specific element that falls in the provided date.
            int index = GetIndex(list.Values, date);
            // -1 means the date falls in a gap between this type's elements.
            if (index < 0) return null;

            //Apply the offset
            int offsetIndex = index + offset;

            //Now, verify there are enough elements in the set to satisfy the request.
            if (offsetIndex < 0 || offsetIndex >= list.Count) return null;
            return list.Values[offsetIndex];
        }

        /// <summary>
        /// Gets a calendar element with a given offset based on an element of a larger duration type.
        /// </summary>
        /// <param name="durationType">The duration type of the element to request.</param>
        /// <param name="relativeToDurationType">A larger duration type that is used to find the base element.</param>
        /// <param name="date">The date that falls within the base element of the new element.</param>
        /// <param name="offset">The distance between the base calendar element and the element that will be returned. This can be negative.</param>
        /// <returns>A calendar element that matches the description or null if no element exists.</returns>
        public ReportCalendarElement GetElement(CalendarDurationType durationType, CalendarDurationType relativeToDurationType, DateTime date, int offset)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            if (relativeToDurationType == null)
                throw new ArgumentNullException(nameof(relativeToDurationType));
            CheckDate(date, nameof(date));
            // The larger type must have a strictly higher rank, so types of equal rank are
            // rejected.
            if (relativeToDurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException("Value must be a larger duration than the new duration type being requested.", nameof(relativeToDurationType));
            }

            //First pull the element for the "relativeTo" duration type using the date
            ReportCalendarElement element = GetElement(relativeToDurationType, date);
            //Convert the selected element to a list of elements with the requested duration
            List<ReportCalendarElement> convertedElements = ConvertElement(element, durationType);
            //Find the index of the converted element
            int baseElementIndex = GetIndex(convertedElements, date);
            // -1 means no converted element contains the date, including when there are none.
            if (baseElementIndex < 0) return null;
            //Use the index plus the offset to figure out what the element should be.
            int resultIndex = baseElementIndex + offset % convertedElements.Count;
            if (resultIndex < 0)
            {
                resultIndex = convertedElements.Count + resultIndex % convertedElements.Count;
            }
            else if (resultIndex > (convertedElements.Count - 1))
            {
                resultIndex %= convertedElements.Count;
            }
            return convertedElements[resultIndex];
        }

        /// <summary>
        /// Gets the difference between one element and another element.
        /// </summary>
        /// <param name="element">Element relative to which the difference is calculated</param>
        /// <param name="date">The date of a period for which we want to get the difference</param>
        public int GetOffset(ReportCalendarElement element, DateTime date)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            // The element must belong to this calendar, checked through its CalendarId.
            if (!element.CalendarId.Equals(Id))
                throw new ArgumentException("Element isn't part of this calendar.", nameof(element));

            CheckDate(date, nameof(date));
            SortedList<DateTime, ReportCalendarElement> list = GetList(element.DurationType);
            if (list == null)
                throw new ArgumentException("Element has an unexpected DurationType.", nameof(element));
            // Only the date can fall in a gap. The element is matched by its exact end date.
            int dateIndex = GetIndex(list.Values, date);
            int elementIndex = GetIndex(list.Values, element);
            if (dateIndex < 0)
                throw new ArgumentException("Value is outside of the date range for the calendar for the specified duration type.", nameof(date));
            // A positive result means the element lies after the one containing the date. Example:
            // element at index 5 and date in index 2 give 3.
            return elementIndex - dateIndex;
        }

        /// <summary>
        /// Gets the ordinal for a given duration type relative to another element that contains the specified date.
        /// </summary>
        /// <param name="durationType">The calendar duration type to get the ordinal for.</param>
        /// <param name="relativeToElement">The element relative to which the calculation will be performed.</param>
        /// <param name="date">The date of a member within the durationType.</param>
        public int GetElementOrdinal(CalendarDurationType durationType, ReportCalendarElement relativeToElement, DateTime date)
        {
            if (relativeToElement == null)
                throw new ArgumentNullException(nameof(relativeToElement));
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            // The ordinal counts within relativeToElement only. Example: a date in the third week
            // of a month gives 3. It is -1 when no converted element contains the date.
            if (relativeToElement.DurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException("Value's duration type must be a larger duration than the duration type being requested.", nameof(relativeToElement));
            }
            CheckDate(date, nameof(date));

            //Convert the selected element to a list of elements with the requested duration
            List<ReportCalendarElement> convertedElements = ConvertElement(relativeToElement, durationType);
            //Find the index of the converted element
            return GetOrdinalFromIndex(GetIndex(convertedElements, date));
        }

        /// <summary>
        /// Gets the ordinal for one duration type based on the ordinal of a larger duration type.
        /// </summary>
        /// <param name="durationType">The duration type to get the ordinal for.</param>
        /// <param name="relativeToDurationType">The duration type to be used to get the ordinal for the calendar element.</param>
        /// <param name="date">The date within the duration type being requested.</param>
        public int GetElementOrdinal(CalendarDurationType durationType, CalendarDurationType relativeToDurationType, DateTime date)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            if (relativeToDurationType == null)
                throw new ArgumentNullException(nameof(relativeToDurationType));
            if (relativeToDurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException("Value must be a larger duration than the descendent duration.", nameof(relativeToDurationType));
            }
            // Unlike the overload taking an element, this throws when no element of the larger
            // type contains the date.
            ReportCalendarElement relativeToElement = GetElement(relativeToDurationType, date);
            if (relativeToElement == null)
                throw new ArgumentException("No element exists for the specified date and duration type.", nameof(date));

            return GetElementOrdinal(durationType, relativeToElement, date);
        }

        /// <summary>
        /// Gets the ordinal for a given date based on a duration type.
        /// </summary>
        /// <param name="durationType">The duration type for which to calculate the ordinal.</param>
        /// <param name="date">The date on which to base the calculation.</param>
        public int GetElementOrdinal(CalendarDurationType durationType, DateTime date)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            CheckDate(date, nameof(date));
            SortedList<DateTime, ReportCalendarElement> list = GetList(durationType);
            // This is the 1-based position across the whole calendar for this type, or -1 when the
            // date falls in a gap.
            return GetOrdinalFromIndex(GetIndex(list.Values, date));
        }

        /// <summary>
        /// Gets the element based on calendar position for a given duration type.
        /// </summary>
        /// <param name="durationType">The duration type whose element should be returned by ordinal.</param>
        /// <param name="ordinal">The 1-based ordinal for the requested element.</param>
        public ReportCalendarElement GetElementByOrdinal(CalendarDurationType durationType, int ordinal)
        {
            return GetElementByOrdinalInternal(durationType, ordinal);
        }

        /// <summary>
        /// Gets the element based on calendar position for a given duration type, relative to a date in another duration type.
        /// </summary>
        /// <param name="durationType">The duration type whose element should be returned by ordinal.</param>
        /// <param name="date">The date on which the relative calculation will be based.</param>
        /// <param name="relativeToDurationType">The duration type that the date is based on.</param>
        /// <param name="ordinal">The 1-based ordinal for the requested element.</param>
        public ReportCalendarElement GetElementByOrdinal(CalendarDurationType durationType, CalendarDurationType relativeToDurationType, int ordinal, DateTime date)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));
            if (relativeToDurationType == null)
                throw new ArgumentNullException(nameof(relativeToDurationType));
            if (ordinal <= int.MinValue)
                throw new ArgumentOutOfRangeException(nameof(ordinal), "Value must be greater than int.MinValue.");
            CheckDate(date, nameof(date));

            if (relativeToDurationType.Rank <= durationType.Rank)
            {
                throw new ArgumentException("Value must be a larger duration than the descendent duration.", nameof(relativeToDurationType));
            }
            ReportCalendarElement relativeToElement = GetElement(relativeToDurationType, date);
            if (relativeToElement == null)
                throw new ArgumentException("No element exists for the specified date and duration type.", nameof(date));

            //Convert the selected element to a list of elements with the requested duration
            List<ReportCalendarElement> elements = GetElements(relativeToElement, durationType).ToList();
            // The ordinal counts within the larger element. Example: ordinal 2 in a year holding 4
            // quarters returns the second quarter, and ordinal 5 returns null.
            if (ordinal > elements.Count)
            {
                return null;
            }
            return elements[ordinal - 1];
        }

        /// <summary>
        /// Gets elements for another duration type that match a specified element.
        /// </summary>
        /// <param name="element">The base element.  It can be of any duration type that exists in this calendar.</param>
        /// <param name="newDurationType">The duration type that the matching elements should have.</param>
        public IEnumerable<ReportCalendarElement> GetElements(ReportCalendarElement element, CalendarDurationType newDurationType)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (newDurationType == null)
                throw new ArgumentNullException(nameof(newDurationType));
            // Requires a strictly smaller rank, so a type of equal rank is rejected.
            if (newDurationType.Rank >= element.DurationType.Rank)
            {
                throw new ArgumentException("Value must be a smaller duration than the element's duration.", nameof(newDurationType));
            }
            return ConvertElement(element, newDurationType);
        }

        private static int GetOrdinalFromIndex(int index)
        {
            // -1 passes through unchanged so callers still see "not found". Any other index
            // becomes 1-based.
            return index == ItemNotFound ? ItemNotFound : (index + 1);
        }

        private static int GetIndex(IList<ReportCalendarElement> elements, ReportCalendarElement element)
        {
            // Matches by exact end date, which is unique within a type.
            return GetIndex(elements, element, (searchElement, listElement) => listElement.EndDate.CompareTo(searchElement.EndDate));
        }

        private static int GetIndex(IList<ReportCalendarElement> elements, DateTime date)
        {
            // -1 sends the search toward earlier elements and 1 toward later ones. Both element
            // ends count as inside, whatever the date's time of day.
            Func<ReportCalendarElement, DateTime, int> compare = (e, dt) => dt.Date < e.StartDate ? -1 : (dt.Date > e.EndDate ? 1 : 0);
            return GetIndex(elements, date, compare);
        }

        private static int GetIndex<T>(IList<ReportCalendarElement> elements, T value, Func<ReportCalendarElement, T, int> compare)
        {
            // This is a binary search over a list in ascending end-date order. It returns the
            // index of the matching element, or ItemNotFound.
            int first = 0;
            int last = elements.Count - 1;

            while (first <= last)
            {
                // Written this way so first + last can't overflow.
                int mid = first + (last - first) / 2;
                int result = compare(elements[mid], value);

                if (result == 0)
                {
                    return mid;
                }
                if (result < 0)
                {
                    last = mid - 1;
                }
                else
                {
                    first = mid + 1;
                }
            }

            return ItemNotFound;
        }

        private ReportCalendarElement GetElementByOrdinalInternal(CalendarDurationType durationType, int ordinal)
        {
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));

            // Ordinals start at 1, so 0 and negative values are rejected. Ordinals past the end
            // give null instead.
            if (ordinal <= 0)
                throw new ArgumentOutOfRangeException(nameof(ordinal), "Value must be a positive, 1-based ordinal for a calendar element.");

            //First, verify that the duration type exists
            SortedList<DateTime, ReportCalendarElement> elementsList = GetList(durationType);
            if (elementsList == null || elementsList.Values.Count < ordinal)
            {
                return null;
            }

            // SortedList.Values is an IList, so ElementAt uses its indexer.
            return elementsList.Values.ElementAt(ordinal - 1);
        }

        /// <summary>
        /// Returns the elements of the smaller type that the given element contains, in ascending
        /// end-date order. The result may be empty.
        /// </summary>
        private List<ReportCalendarElement> ConvertElement(ReportCalendarElement element, CalendarDurationType newDurationType)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            if (newDurationType == null)
                throw new ArgumentNullException(nameof(newDurationType));
            if (element.DurationType.Rank <= newDurationType.Rank)
            {
                throw new ArgumentException("Duration\u00A0type's\u00A0period\u00A0of\u00A0time\u00A0must\u00A0be\u00A0less\u00A0than\u00A0the\u00A0element's\u00A0duration\u00A0type.", nameof(newDurationType));
            }

            //Get the list of elements from the specified duration type.
            SortedList<DateTime, ReportCalendarElement> elementsList = GetList(newDurationType);
            if (elementsList == null)
            {
                throw new ArgumentException("This\u00A0calendar\u00A0doesn't\u00A0contain\u00A0any\u00A0elements\u00A0for\u00A0the\u00A0duration\u00A0type.", nameof(newDurationType));
            }

            var matchingElements = new List<ReportCalendarElement>();

            //Now gather all the elements in the element list that match the specified time period
            //by searching each element within the new list.
            for (int ii = 0; ii < elementsList.Count; ii++)
            {
                bool inElement = false;
                if (element.Contains(elementsList.Values[ii]))
                {
                    inElement = true;
                    matchingElements.Add(elementsList.Values[ii]);
                }
                else
                {
                    //Optimization...keep iterating so long as we're finding items that match the
                    //original element.  Otherwise, once we've finished going through all of the
                    //matching elements, we're safe to end the loop.
                    if (inElement)
                        break;
                }
            }
            return matchingElements;
        }

        private SortedList<DateTime, ReportCalendarElement> GetList(CalendarDurationType durationType)
        {
            SortedList<DateTime, ReportCalendarElement> list;
            // TryGetValue leaves the list null when the type isn't in this calendar. Callers treat
            // that as "type absent".
            elementsByDuration.TryGetValue(durationType, out list);
            return list;
        }

        private void CheckDate(DateTime date, string parameterName)
        {
            // Dates outside the calendar throw rather than giving null. Callers use null only for
            // dates inside the range that no element covers.
            if (!Contains(date))
            {
                throw new ArgumentOutOfRangeException(parameterName, "Value is outside of the date range for this calendar.");
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these dictionaries exist when the
        /// constructor fills them.
        /// </summary>
        readonly Dictionary<CalendarDurationType, SortedList<DateTime, ReportCalendarElement>> elementsByDuration = new Dictionary<CalendarDurationType, SortedList<DateTime, ReportCalendarElement>>();
        readonly Dictionary<CalendarElementIdentity, ReportCalendarElement> elementsById = new Dictionary<CalendarElementIdentity, ReportCalendarElement>();
        readonly Dictionary<string, CalendarDurationType> durationTypes = new Dictionary<string, CalendarDurationType>();
    }
}
