using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides the base class for element identifiers related to calendar tables.
    /// </summary>
    public abstract class CalendarElementIdentity : ReportElementIdentity
    {
        /// <summary>
        /// Gets the calendar ID of the calendar to which the element with this ID is related.
        /// </summary>
        public CalendarIdentity CalendarId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarElementIdentity"/> class.
        /// </summary>
        /// <param name="elementType">The set of properties of the element with this ID.</param>
        /// <param name="calendarId">The calendar ID of the calendar to which the element with this ID is related.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="elementType"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="calendarId"/> is <see langword="null"/>.</exception>
        protected CalendarElementIdentity(ReportElementType elementType, CalendarIdentity calendarId) : base(elementType)
        {
            // The base constructor runs before this check, so a null element type may already fail
            // inside the base before this line is reached.
            if (elementType == null)
                throw new ArgumentNullException(nameof(elementType));
            // Rejecting a null calendar ID here lets CalendarId be treated as non-null everywhere
            // else, including EqualsInternal and the ReportCalendarElement.CalendarId cast.
            if (calendarId == null)
                throw new ArgumentNullException(nameof(calendarId));

            // The calendar ID is fixed at construction and never changes, so it can take part in
            // equality for the lifetime of the identity.
            this.CalendarId = calendarId;
        }

        // See base.
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            // Same reference is equal and a null identity is unequal, before any member of the
            // argument is read.
            if (ReferenceEquals(this, identity))
                return true;
            else if (ReferenceEquals(null, identity))
                return false;

            // Check if element IDs are the same (i.e., both refer to a calendar node).
            if (!this.ElementType.Id.Equals(identity.ElementType.Id))
                return false;

            // Check if calendar IDs are the same.
            return identity is CalendarElementIdentity calendarIdentity && this.CalendarId.Equals(calendarIdentity.CalendarId);
        }
    }

    /// <summary>
    /// Provides the base class for identifiers for calendar dimension elements.
    /// </summary>
    public abstract class CalendarIdentity : EntityIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarIdentity"/> class.
        /// </summary>
        protected CalendarIdentity()
        {
        }
    }

    /// <summary>
    /// Holds a collection of <see cref="SourceCalendar"/> elements corresponding to the consolidated retrieve result.
    /// </summary>
    /// <remarks>
    /// Use this class to hold a collection of <see cref="SourceCalendar"/> objects returned as part of a consolidated
    /// retrieve result from a Hub.
    /// </remarks>
    public sealed class CalendarResult
    {
        #region Fields

        // Holds the calendars by their calendar Id.
        private Dictionary<CalendarIdentity, SourceCalendar> calendars;

        #endregion Fields

        /// <summary>
        /// Gets all <see cref="SourceCalendar"/> in the result.
        /// </summary>
        public IEnumerable<SourceCalendar> Calendars { get { return this.calendars.Values; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarResult"/> class with the specified calendars.
        /// </summary>
        /// <param name="calendars">The <see cref="SourceCalendar"/> that make up the calendar structure.</param>
        /// <exception cref="ArgumentException">The input is null or empty.</exception>
        public CalendarResult(IEnumerable<SourceCalendar> calendars)
        {
            // An empty calendar set is refused, so every CalendarResult holds at least one
            // calendar and lookups always run against a non-empty dictionary.
            if (calendars.IsNullOrEmpty())
                throw new ArgumentException("Value can't be null or empty.", nameof(calendars));

            // ToDictionary throws ArgumentException when two calendars share an ID, so duplicate
            // calendar IDs fail construction instead of one silently replacing the other.
            this.calendars = calendars.ToDictionary(c => c.Id);
        }

        /// <summary>
        /// Gets the calendar element associated with the specified inputs.
        /// </summary>
        /// <param name="calendarId">The calendar ID of the calendar from which to retrieve the element.</param>
        /// <param name="durationType">The duration type of the element being retrieved.</param>
        /// <param name="date">The starting date for the calendar instance being retrieved.</param>
        /// <returns>The calendar element containing the specified date.</returns>
        /// <exception cref="ArgumentNullException">One or more of the input parameters are null.</exception>
        /// <exception cref="DataAdapterException">The calendar specified by <paramref name="calendarId"/> could not be found.</exception>
        /// <exception cref="DataAdapterException">A calendar instance of the specified duration type containing the date could not be found.</exception>
        public ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime date)
        {
            // Both checks run before the calendar lookup, so a null argument gives
            // ArgumentNullException instead of a dictionary error or a DataAdapterException.
            if (calendarId == null)
                throw new ArgumentNullException(nameof(calendarId));
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));

            // An unknown calendar ID fails in GetCalendar with DataAdapterException; period lookup
            // for the date is left to the SourceCalendar.
            return GetCalendar(calendarId).GetElement(durationType, date);
        }

        /// <summary>
        /// Gets the calendar element of the specified duration type that is positioned relative to the specified
        /// date by the specified offset.
        /// </summary>
        /// <param name="calendarId">The calendar ID of the calendar from which to retrieve the element.</param>
        /// <param name="durationType">The duration type of the element being retrieved.</param>
        /// <param name="date">The starting date that determines the reference point for updating the time period.</param>
        /// <param name="offset">An integer that specifies the number instances to increment or decrement the time period by,
        /// relative to the time period of specified by <paramref name="date"/>.</param>
        /// <returns>The calendar element that is being offset relative to the specified date.</returns>
        /// <exception cref="ArgumentNullException">One or more of the input parameters are null.</exception>
        /// <exception cref="DataAdapterException">The calendar specified by <paramref name="calendarId"/> could not be found.</exception>
        /// <exception cref="DataAdapterException">A calendar instance of the specified duration type containing the date could not be found.</exception>
        /// <remarks>
        /// For example, suppose a fiscal year duration type includes instances FY2015, FY2016, FY2017, and FY2018.
        /// Calling the <c>CalendarResult.GetElement</c> method to return the fiscal year element corresponding to
        /// the date 2016-04-07 would return FY2016.
        /// Suppose you pass a value of -1 to this method's <paramref name="offset"/> parameter. The method would apply 
        /// the offset relative to the FY2016, which would then return a calendar element instance corresponding to 
        /// FY2015.
        /// </remarks>
        public ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime date, int offset)
        {
            // Same argument checks as the overload without an offset; the offset itself is not
            // range-checked here.
            if (calendarId == null)
                throw new ArgumentNullException(nameof(calendarId));
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));

            // A negative offset steps back and a positive one steps forward from the period that
            // holds the date, as in the FY2016 minus one giving FY2015 example.
            return GetCalendar(calendarId).GetElement(durationType, date, offset);
        }

        /// <summary>
        /// Gets the calendar element of the specified duration type where the end date matches the specified
        /// calendar date.
        /// </summary>
        /// <param name="calendarId">The calendar ID of the calendar from which to retrieve the element.</param>
        /// <param name="durationType">The duration type of the element being retrieved.</param>
        /// <param name="endDate">The end date for which you want to retrieve a calendar element.</param>
        /// <returns>The calendar element that matches the specified end date.</returns>
        /// <exception cref="ArgumentNullException">One or more of the input parameters are null.</exception>
        /// <exception cref="DataAdapterException">The calendar specified by <paramref name="calendarId"/> could not be found.</exception>
        /// <exception cref="DataAdapterException">A calendar instance of the specified duration type corresponding to the
        /// specified end date could not be found.</exception>
        public ReportCalendarElement GetElementByEndDate(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime endDate)
        {
            // Null checks come first so they are reported ahead of an unknown-calendar error.
            if (calendarId == null)
                throw new ArgumentNullException(nameof(calendarId));
            if (durationType == null)
                throw new ArgumentNullException(nameof(durationType));

            // The match is on the period's end date, not containment, so a date inside a period
            // but not on its last day is not treated as a match here.
            return GetCalendar(calendarId).GetElementByEndDate(durationType, endDate);
        }

        /// <summary>
        /// Creates a <see cref="CalendarResult"/> object from a specified <see cref="ReportElementResult"/>.
        /// </summary>
        /// <param name="elementResult">The retrieve result containing the calendar nodes.</param>
        /// <returns>A wrapped calendar representation.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="elementResult"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">If <paramref name="elementResult"/> doesn't have any calendars.</exception>
        public static CalendarResult FromElementResult(ReportElementResult elementResult)
        {
            // A null result and a result with no calendar group nodes are both refused before any
            // grouping work starts.
            if (elementResult == null)
                throw new ArgumentNullException(nameof(elementResult));
            if (!elementResult.CalendarGroupNodes.Any())
                throw new ArgumentException("Value doesn't have any calendars.", nameof(elementResult));

            // Only descendant nodes whose value is a ReportCalendarElement are kept; other node
            // values are dropped, and the survivors are grouped by calendar so each group becomes
            // one calendar.
            var calendarElementGroups = elementResult.CalendarGroupNodes
                    .SelectMany(n => n.Descendants)
                    .Select(n => n.Value)
                    .OfType<ReportCalendarElement>()
                    .GroupBy(e => e.CalendarId);

            // If group nodes exist but none hold calendar elements, this list stays empty and the
            // CalendarResult constructor then throws ArgumentException.
            List<SourceCalendar> lorCalendars = new List<SourceCalendar>();
            foreach (var calGrp in calendarElementGroups)
            {
                // Each calendar is built from its ID and its elements only; the two null arguments
                // are passed as they stand.
                lorCalendars.Add(new SourceCalendar(calGrp.Key, null, null, calGrp));
            }

            return new CalendarResult(lorCalendars);
        }

        // Finds a calendar with the specified ID.
        private SourceCalendar GetCalendar(CalendarIdentity id)
        {
            // Lookup uses the identity's own equality, so two distinct identity objects for the
            // same calendar must compare equal for the calendar to be found.
            if (!this.calendars.TryGetValue(id, out var calendar))
                throw new DataAdapterException("Unknown calendar.");

            return calendar;
        }
    }

    /// <summary>
    /// Represents a calendar element, which is a contiguous period of time that is part of a larger calendar structure.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ReportCalendarElement : ReportElement
    {
        #region Properties

        /// <summary>
        /// Gets the identity of the calendar to which this calendar element belongs.
        /// </summary>
        /// <seealso cref="ReportElement.Id"/>
        public CalendarIdentity CalendarId { get { return ((CalendarElementIdentity)Id).CalendarId; } }

        /// <summary>
        /// Gets the calendar element identity of this calendar element.
        /// </summary>
        /// <seealso cref="ReportElement.Id"/>
        public CalendarElementIdentity CalendarElementId { get { return Id as CalendarElementIdentity; } }

        /// <summary>
        /// Gets the duration type of the calendar in which the element is contained.
        /// </summary>
        public CalendarDurationType DurationType { get; }

        /// <summary>
        /// Gets the start date for this calendar element.
        /// </summary>
        public DateTime StartDate { get; }

        /// <summary>
        /// Gets the end date for this calendar element.
        /// </summary>
        public DateTime EndDate { get; }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCalendarElement"/> class.
        /// </summary>
        /// <param name="id">The identifier for a dimension element.</param>
        /// <param name="name">The name of the element.</param>
        /// <param name="description">The description for this element.</param>
        /// <param name="startDate">The start date for this calendar element.</param>
        /// <param name="endDate">The end date for this calendar element.</param>
        /// <param name="durationType">Specifies the duration type of the calendar in which the element is contained.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is <see langword="null"/>.</exception>
        public ReportCalendarElement(CalendarElementIdentity id, string name, string description, DateTime startDate, DateTime endDate, CalendarDurationType durationType) : base(id, name, description)
        {
            // The base constructor has already run with this id; the check still guarantees Id is
            // a non-null CalendarElementIdentity, which the CalendarId cast depends on.
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            // Time of day is dropped from both bounds, so a period given as 2016-01-01 08:00 to
            // 2016-03-31 17:00 is stored as 2016-01-01 to 2016-03-31.
            this.StartDate = startDate.Date;
            this.EndDate = endDate.Date;
            this.DurationType = durationType;
        }

        /// <summary>
        /// Returns a value indicating whether the calendar element represented by this instance contains the dates of 
        /// the element represented by the specified calendar element.
        /// </summary>
        /// <param name="element">The calendar elements to evaluate.</param>
        /// <returns><see langword="true"/>If the calendar element represented by this instance contains the dates of 
        /// the element represented by the specified calendar element; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is <see langword="null"/>.</exception>
        public bool Contains(ReportCalendarElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            // Both ends are inclusive, so a period contains itself and any period sharing its
            // start or end date.
            return this.StartDate <= element.StartDate && this.EndDate >= element.EndDate;
        }

        /// <summary>
        /// Returns a value indicating whether the calendar element represented by this instance contains the specified
        /// date.
        /// </summary>
        /// <param name="date">The date to evaluate.</param>
        /// <returns><see langword="true"/>If the calendar element represented by this instance contains the dates of 
        /// the element represented by the specified date; otherwise, <see langword="false"/>.</returns>
        public bool Contains(DateTime date)
        {
            // The passed date's time of day is dropped to match the midnight bounds, so 2016-03-31
            // 10:00 is inside a period ending on 2016-03-31.
            return this.StartDate <= date.Date && this.EndDate >= date.Date;
        }

        // Used by the debugger.
        private string DebuggerDisplay { get { return FormattableString.Invariant($"Name: {this.Name} ({this.StartDate.ToShortDateString()}-{this.EndDate.ToShortDateString()}); Duration type: {this.DurationType.Name}"); } }
    }
}
