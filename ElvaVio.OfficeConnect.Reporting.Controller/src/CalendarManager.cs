namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Manages calendar related supporting logic for a view.
    /// </summary>
    public class CalendarManager : ICalendarProvider
    {
        /// <summary>
        /// Lookup of calendars by ID.
        /// </summary>
        private Dictionary<CalendarIdentity, SourceCalendar> calendars = new Dictionary<CalendarIdentity, SourceCalendar>();

        /// <summary>
        /// Lookup of duration types.
        /// </summary>
        private Dictionary<string, CalendarDurationType> durationTypes = new Dictionary<string, CalendarDurationType>();

        /// <summary>
        /// Lookup of date part element nodes by CalendarIdentity.
        /// </summary>
        private SimpleLookup<CalendarIdentity, ReportElementNode> datePartElementNodeLookup = new SimpleLookup<CalendarIdentity, ReportElementNode>();

        /// <summary>
        /// Date part object lookup cache.
        /// </summary>
        private Dictionary<DatePartCalendarElementIdentity, DatePartCalendarElement> datePartElements;

        /// <summary>
        /// Gets a readonly-collection of calendars.
        /// </summary>
        public IEnumerable<SourceCalendar> Calendars => this.calendars.Values;

        /// <summary>
        /// Gets the earliest date found across all calendars.
        /// </summary>
        public DateTime EarliestCalendarDate { get; private set; } = DateTime.MaxValue;

        /// <summary>
        /// Gets the latest date found across all calendars.
        /// </summary>
        public DateTime LatestCalendarDate { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Determines if the specified date lies within the data range 
        /// spanned by all the previously loaded calendars.
        /// </summary>
        /// <param name="date">The specified date.</param>
        /// <returns>A bool that specifies whether the date is valid.</returns>
        public bool IsValidDate(DateTime date)
        {
            return date >= this.EarliestCalendarDate && date <= this.LatestCalendarDate;
        }

        /// <summary>
        /// Returns a valid, in range date if possible.
        /// </summary>
        /// <param name="dateToValidate">The date passed in.</param>
        /// <returns>If the validate date is between the available calculation ranges, then that value
        /// is returned.  Otherwise, the closest in range date.</returns> 
        public DateTime GetValidReportDate(DateTime dateToValidate)
        {
            // The time of day is dropped before the range check, so a late time on the last day
            // still counts as valid.
            DateTime time = dateToValidate.Date;
            if (this.IsValidDate(time))
            {
                return time;
            }

            // Use the closest in range date.
            return this.EarliestCalendarDate > time ? this.EarliestCalendarDate : this.LatestCalendarDate;
        }

        /// <summary>
        /// Gets the duration type for a specified ID.
        /// </summary>
        /// <param name="id">The calendar ID.</param>
        /// <returns>The duration type that matches the specified ID, or null if a matching duration type isn't found.</returns>
        public CalendarDurationType GetDurationType(string id)
        {
            // If the id is not found, the out value stays at its default, which is null.
            this.durationTypes.TryGetValue(id, out CalendarDurationType durationType);
            return durationType;
        }

        /// <summary>
        /// Registers a calendar result, including its data ranges and lookups.
        /// </summary>
        /// <param name="result">The specified result.</param>
        /// <param name="updateExisting">If true, existing calendars will be overwritten, otherwise existing calendars are ignored.</param>
        public void RegisterCalendars(CalendarResult result, bool updateExisting)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            foreach (var calendar in result.Calendars)
            {
                // When updateExisting is false, a calendar already registered is left alone,
                // including its dates and duration types.
                if (updateExisting || !this.calendars.ContainsKey(calendar.Id))
                {
                    this.calendars[calendar.Id] = calendar;

                    // Update the min and max date
                    if (calendar.StartDate < this.EarliestCalendarDate)
                    {
                        this.EarliestCalendarDate = calendar.StartDate;
                    }

                    if (calendar.EndDate > this.LatestCalendarDate)
                    {
                        this.LatestCalendarDate = calendar.EndDate;
                    }

                    foreach (CalendarDurationType type in calendar.DurationTypes)
                    {
                        // Duration types are keyed by Id across all calendars, and the first one
                        // registered wins, even when updateExisting is true.
                        if (!this.durationTypes.ContainsKey(type.Id))
                        {
                            this.durationTypes.Add(type.Id, type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers a calendar result.
        /// </summary>
        /// <param name="result">The specified result.</param>
        public void RegisterCalendars(CalendarResult result)
        {
            this.RegisterCalendars(result, false);
        }

        /// <summary>
        /// Creates a relative identity for a report element.
        /// </summary>
        /// <param name="element">The source element.</param>
        /// <param name="relativeDate">A reference date that is used to compute the offset from the source element.</param>
        /// <returns>A calendar element identity.</returns>
        public CalendarElementIdentity GetRelativeElementIdentity(ReportCalendarElement element, DateTime relativeDate)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            SourceCalendar calendar = this.GetCalendar(element.CalendarId);
            if (calendar == null)
            {
                throw new ArgumentException("Value refers to an unknown calendar.", "element");
            }

            DatePartCalendarElement datePartEl = element as DatePartCalendarElement;

            if (datePartEl != null)
            {
                return this.GetRelativeElementIdentity(datePartEl, relativeDate);
            }

            int offset = calendar.GetOffset(element, relativeDate);
            return new RelativeCalendarElementIdentity(element, offset);
        }

        /// <summary>
        /// Creates a relative identity for a date part element.
        /// </summary>
        /// <param name="element">The source element.</param>
        /// <param name="date">A reference date.</param>
        /// <returns>A calendar element identity.</returns>
        public DatePartCalendarElementIdentity GetRelativeElementIdentity(DatePartCalendarElement element, DateTime date)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            DatePartCalendarElementIdentity srcIdentity = element.Id as DatePartCalendarElementIdentity;

            // An identity that is already relative is returned unchanged, even when the date lies
            // outside the calendar.
            if (element.IsRelative)
            {
                return srcIdentity;
            }

            SourceCalendar calendar = this.GetCalendar(element.CalendarId);
            if (calendar == null)
            {
                throw new ArgumentException("Value refers to an unknown calendar.", "element");
            }

            // Dates outside this calendar have no ordinal, so no identity is returned.
            if (!calendar.Contains(date))
            {
                return null;
            }

            CalendarDurationType parentDurationType = this.GetDurationType(srcIdentity.ParentDurationTypeId);

            int ordinal = 0;
            ReportCalendarElement targetElement = null;

            if (parentDurationType != null)
            {
                // This parent ordinal is taken at the date, so resolving the identity later
                // against another date moves the target with it.
                int parentOrdinal = calendar.GetElementOrdinal(element.DurationType, parentDurationType, date);

                targetElement = calendar.GetElementByOrdinal(element.DurationType, parentDurationType, element.Ordinal, date);

                if (targetElement == null)
                {
                    return null;
                }

                // The stored offset is relative to the parent ordinal. Example: a request for
                // quarter 3 of a year whose current quarter is 1 gives offset 2.
                ordinal = element.Ordinal - parentOrdinal;
            }
            else
            {
                int currentOrdinal = calendar.GetElementOrdinal(element.DurationType, date);
                // Without a parent type the offset comes from the element ordinal containing the
                // date. The target must still exist at that offset, otherwise null is returned.
                ordinal = element.Ordinal - currentOrdinal;
                targetElement = calendar.GetElement(element.DurationType, date, ordinal);

                if (targetElement == null)
                {
                    return null;
                }
            }

            return new DatePartCalendarElementIdentity(
                            ordinal,
                            true,
                            targetElement.Id.ElementType,
                            calendar.Id,
                            element.DurationType.Id,
                            srcIdentity.ParentDurationTypeId);
        }

        /// <summary>
        /// Gets the display text for an identity.
        /// </summary>
        /// <param name="identity">The specified identity.</param>
        /// <returns>A string containing the display text.</returns>
        public string GetDisplayText(ReportingCalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            RelativeCalendarElementIdentity relativeId = identity as RelativeCalendarElementIdentity;

            if (relativeId != null)
            {
                return this.GetDisplayText(relativeId);
            }

            DatePartCalendarElementIdentity datePartId = identity as DatePartCalendarElementIdentity;

            if (datePartId != null)
            {
                return this.GetDisplayText(datePartId);
            }

            return CommonStrings.UnknownElementName;
        }

        /// <summary>
        /// Gets an element for a calendar identity that is neither relative nor date part.
        /// </summary>
        /// <param name="identity">The specified identity.</param>
        /// <returns>A calendar element.</returns>
        public ReportCalendarElement GetElement(CalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // Relative and date-part identities need a reference date to resolve, so they must go
            // through the overload that takes a date.
            if (identity is RelativeCalendarElementIdentity || identity is DatePartCalendarElementIdentity)
            {
                throw new ArgumentException("This overload can't be used with relative and date part identities.", "identity");
            }

            return this.GetCalendar(identity.CalendarId).GetElement(identity);
        }

        /// <summary>
        /// Gets an element for a calendar identity.
        /// </summary>
        /// <param name="identity">The specified identity.</param>
        /// <param name="referenceDate">A reference date that is used to enumerate the element from the identity.</param>
        /// <returns>A calendar element.</returns>
        public ReportCalendarElement GetElement(CalendarElementIdentity identity, DateTime referenceDate)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            RelativeCalendarElementIdentity relId = identity as RelativeCalendarElementIdentity;

            if (relId != null)
            {
                return this.GetElement(relId, referenceDate);
            }

            DatePartCalendarElementIdentity datePartId = identity as DatePartCalendarElementIdentity;

            if (datePartId != null)
            {
                return this.GetElement(datePartId, referenceDate);
            }

            return this.GetElement(identity);
        }

        /// <summary>
        /// Gets an element for a relative calendar identity.
        /// </summary>
        /// <param name="relativeIdentity">The specified identity.</param>
        /// <param name="date">A reference date that is used to enumerate the element from the identity.</param>
        /// <returns>A calendar element.</returns>
        public ReportCalendarElement GetElement(RelativeCalendarElementIdentity relativeIdentity, DateTime date)
        {
            if (relativeIdentity == null)
            {
                throw new ArgumentNullException("relativeIdentity");
            }

            CalendarDurationType durationType = this.GetDurationType(relativeIdentity.DurationTypeId);

            if (durationType == null)
            {
                return null;
            }

            return this.GetCalendar(relativeIdentity.CalendarId)
                .GetElement(durationType, date, relativeIdentity.Offset);
        }

        /// <summary>
        /// Gets an element for a date part identity.
        /// </summary>
        /// <param name="identity">The specified identity.</param>
        /// <param name="date">The date.</param>
        /// <returns>A calendar element.</returns>
        public ReportCalendarElement GetElement(DatePartCalendarElementIdentity identity, DateTime date)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            this.EnsureDatePartLookupIsCreated(identity.CalendarId);

            var existingIdentity = identity;

            if (identity.IsRelative)
            {
                CalendarDurationType durationType = this.GetDurationType(identity.DurationTypeId);
                CalendarDurationType parentDurationType = this.GetDurationType(identity.ParentDurationTypeId);
                SourceCalendar calendar = this.GetCalendar(identity.CalendarId);

                if (durationType == null)
                {
                    return null;
                }

                // A relative date-part identity is turned back into an absolute one. The base
                // ordinal is the position of the element containing the date, within its parent
                // type if one is set. Example: base 4 with offset -2 gives ordinal 2.
                int baseOrdinal = parentDurationType != null ? calendar.GetElementOrdinal(durationType, parentDurationType, date) :
                                                               calendar.GetElementOrdinal(durationType, date);

                int ordinal = baseOrdinal + identity.Offset;

                // Out of range dates don't have an ordinal equivalent, so they will
                // always compute to 0 or less
                if (ordinal <= 0)
                {
                    return null;
                }

                existingIdentity = new DatePartCalendarElementIdentity(
                    ordinal,
                    false,
                    identity.ElementType,
                    identity.CalendarId,
                    identity.DurationTypeId,
                    identity.ParentDurationTypeId);
            }

            DatePartCalendarElement element;
            // The cache is keyed by absolute identities only, since AddNode always stores
            // IsRelative false. A relative identity that is not converted above would never match.
            lock (this.datePartElementNodeLookup)
            {
                this.datePartElements.TryGetValue(existingIdentity, out element);
            }

            return element;
        }

        /// <summary>
        /// Gets the element matching the specified duration type and reference date.
        /// </summary>
        /// <param name="calendarId">Identifies the calendar to consider.</param>
        /// <param name="durationType">Identifies the duration type of the desired element.</param>
        /// <param name="referenceDate">Specifies the date the element must contain.</param>
        /// <returns>Returns the matching element, or null if an element can't be found.</returns>
        public ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException("calendarId");
            }

            if (durationType == null)
            {
                throw new ArgumentNullException("durationType");
            }

            return this.GetCalendar(calendarId)?.GetElement(durationType, referenceDate);
        }

        /// <summary>
        /// Gets an element from the specified calendar matching the specified parameters.
        /// </summary>
        /// <param name="calendarId">Identifies the calendar to consult.</param>
        /// <param name="durationType">Specifies the duration type of the desired element.</param>
        /// <param name="referenceDate">Specifies the date the elements must contain.</param>
        /// <param name="offset">Specifies the offset from an element containing referenceDate.</param>
        /// <returns>An element, or null if such an element cannot be found.</returns>
        public ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate, int offset)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException("calendarId");
            }

            if (durationType == null)
            {
                throw new ArgumentNullException("durationType");
            }

            return this.GetCalendar(calendarId)?.GetElement(durationType, referenceDate, offset);
        }

        /// <summary>
        /// Gets an element by its end date for a given calendar.
        /// </summary>
        /// <param name="calendarId">Identifies the calendar to consult.</param>
        /// <param name="durationType">Specifies the duration type of the desired element.</param>
        /// <param name="endDate">The end date of the timeperiod represented by the desired element.</param>
        /// <returns>An element, or null if such an element cannot be found.</returns>
        public ReportCalendarElement GetElementByEndDate(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime endDate)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException("calendarId");
            }

            if (durationType == null)
            {
                throw new ArgumentNullException("durationType");
            }

            return this.GetCalendar(calendarId)?.GetElementByEndDate(durationType, endDate);
        }

        /// <summary>
        /// Attempts to resolve up identities into ones including a calendar id.
        /// </summary>
        /// <param name="identities">The specified identities.</param>
        /// <param name="date">The currently set date for the view.</param>
        /// <returns>A collection of resolved identities.</returns>
        public IEnumerable<CalendarElementIdentity> ResolveCalendarIdentities(IEnumerable<CalendarElementIdentity> identities, DateTime date)
        {
            return CalendarElementResolver.ResolveCalendarIdentities(this, identities, date);
        }

        /// <summary>
        /// Creates a report element node - based on the given nodeName - that contains all date part element nodes for the specified calendar.
        /// </summary>
        /// <param name="calendarId">The specified calendar id.</param>
        /// <param name="nodeName">The text of the node name.</param>
        /// <returns>The report element node.</returns>
        public ReportElementNode CreateDatePartElementNode(CalendarIdentity calendarId, string nodeName)
        {
            // Each workbook's pane builds its tree on a background thread, and they share this
            // manager: the cache is built under the lock that EnsureDatePartLookupIsCreated takes.
            lock (this.datePartElementNodeLookup)
            {
                return this.BuildDatePartElementNode(calendarId, nodeName);
            }
        }

        private ReportElementNode BuildDatePartElementNode(CalendarIdentity calendarId, string nodeName)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException("calendarId");
            }

            if (string.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentException("Value can't be null or empty.", "nodeName");
            }

            // The cached tree is reused only when the name matches exactly, using an ordinal
            // comparison. Any other name rebuilds the tree and replaces the cache entry.
            ReportElementNode cachedNode = this.datePartElementNodeLookup[calendarId];
            if (cachedNode != null&& String.Equals(nodeName , cachedNode.Value.Name,StringComparison.Ordinal))
            {
                return cachedNode;
            }

            SourceCalendar calendar = this.GetCalendar(calendarId);
            ReportElementNode root = new ReportElementNode(new ReportElementGroup(new DatePartGroupIdentity(), nodeName));

            // Create lookup if needed
            if (this.datePartElements == null)
            {
                this.datePartElements = new Dictionary<DatePartCalendarElementIdentity, DatePartCalendarElement>();
            }

            // The year duration type anchors the tree: date-part ordinals for shorter types are
            // counted within the year containing today, or within the last year when today lies
            // outside the calendar. Without a year type the method returns null and the lookup
            // stays empty.
            CalendarDurationType dayDurationType = calendar.DurationTypes.FirstOrDefault(d => d.IsYear);
            ReportCalendarElement baseElement = null;
            if (dayDurationType != null)
            {
                baseElement = calendar.Contains(DateTime.Today) ? calendar.GetElement(dayDurationType, DateTime.Today) :
                                                                  calendar.Elements(dayDurationType)?.LastOrDefault();
            }

            if (baseElement == null)
            {
                return null;
            }

            foreach (CalendarDurationType durationType in calendar.DurationTypes.OrderByDescending(d => d.Rank))
            {
                CultureInfo ci = CultureInfo.CurrentCulture;
                ReportElementNode node = root.AppendChild(new ReportElementTypeGroup(ReportingCalendarElementTypeIdentity.CreateDatePartTypeIdentity(durationType), durationType.NamePlural));

                // Types ranked at or above the year are listed across the whole calendar with
                // absolute ordinals and no parent type. Shorter types are limited to the base year
                // and numbered within it.
                if (durationType.Rank >= dayDurationType.Rank)
                {
                    foreach (ReportCalendarElement element in calendar.Elements(durationType))
                    {
                        int ordinal = calendar.GetElementOrdinal(durationType, element.EndDate);
                        this.AddNode(node, ordinal, element, null, element.Name);
                    }

                    continue;
                }

                if (durationType.IsMonth)
                {
                    foreach (ReportCalendarElement monthElement in calendar.GetElements(baseElement, durationType))
                    {
                        int ordinal = calendar.GetElementOrdinal(durationType, dayDurationType, monthElement.EndDate);
                        // Month names come from the current culture's month of the end date, not
                        // from the element name. MonthNames is zero-based, so 1 is subtracted from
                        // GetMonth.
                        string name = ci.DateTimeFormat.MonthNames[ci.Calendar.GetMonth(monthElement.EndDate) - 1];
                        this.AddNode(node, ordinal, monthElement, baseElement.DurationType, name);
                    }

                    continue;
                }

                // The display position restarts at 1 for each type in the base year, independent
                // of the ordinal used for the identity.
                int count = 1;
                foreach (ReportCalendarElement element in calendar.GetElements(baseElement, durationType))
                {
                    int ordinal = calendar.GetElementOrdinal(durationType, dayDurationType, element.EndDate);
                    this.AddNode(node, ordinal, element, baseElement.DurationType, string.Format(ci, durationType.NamePositionFormat, count++, baseElement.DurationType.Name));
                }
            }

            this.datePartElementNodeLookup[calendarId] = root;

            return root;
        }

        /// <summary>
        /// Creates a <see cref="ReportElementNode"/> that contains all the nodes referencing the current calendar element.
        /// </summary>
        /// <param name="calendarNode">The specified calendar node that contains the report element nodes.</param>
        /// <param name="calendarId">The specified calendar id.</param>
        /// <param name="nodeName">The text of the node name.</param>
        /// <param name="date">Date in terms of which the result node (i.e.new node) should be computed.</param>
        /// <returns>The report element node.</returns>
        public ReportElementNode CreateRelativeTimeElementNode(ReportElementNode calendarNode, CalendarIdentity calendarId, string nodeName, DateTime date)
        {
            if (calendarNode == null)
            {
                throw new ArgumentNullException("calendarNode");
            }
            if (calendarId == null)
            {
                throw new ArgumentNullException("calendarId");
            }

            if (string.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentException("Value can't be null or empty.", "nodeName");
            }

            SourceCalendar calendar = this.GetCalendar(calendarId);
            ReportElementNode root = new ReportElementNode(new ReportElementGroup(new DatePartGroupIdentity(), nodeName));

            // Holds the next relative offset for each duration type
            Dictionary<string, int> durationOffsets = new Dictionary<string, int>(this.durationTypes.Count);
            Dictionary<ReportElementNode, ReportElementNode> toCopyNodes = new Dictionary<ReportElementNode, ReportElementNode>();

            //If the given date is not in calendar range -take calendar's EndDate instead
            if (!calendar.Contains(date))
            {
                date = calendar.EndDate;
            }

            foreach (ReportElementNode node in calendarNode)
            {
                ReportCalendarElement element = node.Value as ReportCalendarElement;
                if (element == null)
                {
                    continue;
                }

                CalendarDurationType durationType = element.DurationType;

                if (!durationOffsets.ContainsKey(durationType.Id))
                {
                    // The first element seen for each duration type fixes the starting offset as
                    // its distance from the reference date. Every later element of that type gets
                    // the next offset, so the nodes must come in date order within each type.
                    // Example: reference ordinal 5 and first node ordinal 3 give offsets -2, -1, 0
                    // and so on.
                    int refOrdinal = calendar.GetElementOrdinal(durationType, date);
                    int nodeOrdinal = calendar.GetElementOrdinal(durationType, element.EndDate);
                    durationOffsets.Add(durationType.Id, nodeOrdinal - refOrdinal);
                }

                // The post-increment hands out the current offset and advances it for the next
                // element of the same type.
                int offset = durationOffsets[durationType.Id]++;
                var relativeId = new RelativeCalendarElementIdentity(element, offset);
                var relativeEl = new RelativeCalendarElement(relativeId, element.Name, element);

                var newNode = new ReportElementNode(relativeEl);
                // A node with children is registered so that its copies can be appended under it.
                // A parent must therefore be enumerated before its children.
                if (node.HasChildren)
                {
                    toCopyNodes.Add(node, newNode);
                }

                // Top-level nodes whose Parent is null are skipped. Children of a parent that was
                // not copied are attached to the root instead.
                if (node.Parent != null)
                {
                    ReportElementNode parentNode;
                    if (toCopyNodes.TryGetValue(node.Parent, out parentNode))
                    {
                        parentNode.AppendChild(newNode);
                    }
                    else
                    {
                        root.AppendChild(newNode);
                    }
                }
            }

            return root;
        }

        /// <summary>
        /// Gets an existing calendar.
        /// </summary>
        /// <param name="calendarId">A calendar id.</param>
        /// <returns>The source calendar; an ArgumentException is thrown if no calendar exists for the id.</returns>
        public SourceCalendar GetCalendar(CalendarIdentity calendarId)
        {
            if (calendarId == null)
            {
                throw new ArgumentNullException("calendarId");
            }

            SourceCalendar result;

            if (!this.calendars.TryGetValue(calendarId, out result))
            {
                throw new ArgumentException("Value refers to an unknown calendar.", "calendarId");
            }

            return result;
        }

        /// <summary>
        /// Gets the display text for a relative identity.
        /// </summary>
        /// <param name="identity">The specified identity.</param>
        /// <returns>A string containing the display text.</returns>
        private string GetDisplayText(RelativeCalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // GetCalendar throws for an unknown id, so this check surfaces the unknown calendar as
            // an exception rather than a null result.
            if (this.GetCalendar(identity.CalendarId) == null)
            {
                throw new ArgumentException("Value refers to an unknown calendar.", "identity");
            }

            CalendarDurationType durationType = this.GetDurationType(identity.DurationTypeId);

            if (durationType == null)
            {
                return CommonStrings.UnknownElementName;
            }

            if (identity.Offset == 0)
            {
                return durationType.CurrentDescription;
            }

            // Offset 1 and -1 use the singular format, and any other non-zero offset uses the
            // plural format. The offset text has an explicit plus sign when positive, for example
            // "+2" or "-3".
            string format = (identity.Offset == 1 || identity.Offset == -1) ?
                            durationType.NameFormat :
                            durationType.NameFormatPlural;

            return string.Format(
                CultureInfo.CurrentCulture,
                format,
                identity.Offset > 0 ? "+" + identity.Offset.ToString(CultureInfo.CurrentCulture) : identity.Offset.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Gets the display text for a date-part identity.
        /// </summary>
        /// <param name="identity">The specified identity.</param>
        /// <returns>A string containing the display text.</returns>
        private string GetDisplayText(DatePartCalendarElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            CalendarDurationType durationType = this.GetDurationType(identity.DurationTypeId);

            if (durationType == null)
            {
                return CommonStrings.UnknownElementName;
            }

            if (identity.IsRelative)
            {
                if (identity.Offset == 0)
                {
                    return durationType.CurrentDescription;
                }

                string format = Math.Abs(identity.Offset) == 1 ? durationType.NameFormat :
                                                                 durationType.NameFormatPlural;

                return string.Format(CultureInfo.CurrentCulture, format, identity.Offset > 0 ? "+" + identity.Offset.ToString(CultureInfo.CurrentCulture) :
                                                                                               identity.Offset.ToString(CultureInfo.CurrentCulture));
            }
            else
            {
                // A parent id that is empty or "0" means an absolute position in the whole
                // calendar, so the element's own name is shown. Otherwise only the position within
                // the parent is formatted.
                if (identity.ParentDurationTypeId.IsNullOrEmpty() || identity.ParentDurationTypeId.EqualsInvariant("0"))
                {
                    var calendar = this.GetCalendar(identity.CalendarId);
                    var el = calendar.GetElementByOrdinal(durationType, identity.Ordinal);
                    return el?.Name ?? CommonStrings.UnknownElementName;
                }
                else
                {
                    return string.Format(CultureInfo.CurrentCulture, durationType.NamePositionFormat, identity.Ordinal, this.GetDurationType(identity.ParentDurationTypeId)?.Name);
                }
            }
        }

        /// <summary>
        /// If the data lookup has yet to be created, create it.
        /// </summary>
        private void EnsureDatePartLookupIsCreated(CalendarIdentity calendarId)
        {
            // Creation is checked per calendar under the lock so that concurrent first lookups
            // build each calendar's date part entries once. Locking on the node lookup object
            // serialises this against other callers that take the same lock.
            lock (this.datePartElementNodeLookup)
            {
                if (this.datePartElementNodeLookup[calendarId] == null)
                {
                    // Note: Creates the lookup list.
                    this.CreateDatePartElementNode(calendarId, Guid.Empty.ToString());
                }
            }
        }

        /// <summary>
        /// Creates a report element node using the passed parameters and appends it to the given parent node.
        /// </summary>
        /// <param name="parentNode">The specified parent node.</param>
        /// <param name="ordinal">The specified ordinal.</param>
        /// <param name="element">The specified element.</param>
        /// <param name="relativeDurationType">The duration type of the calendar currently set in the spreadsheet.</param>
        /// <param name="name">The specified name.</param>
        private void AddNode(ReportElementNode parentNode, int ordinal, ReportCalendarElement element, CalendarDurationType relativeDurationType, string name)
        {
            var identity = new DatePartCalendarElementIdentity(
                    ordinal,
                    false,
                    element,
                    relativeDurationType);
            var el = new DatePartCalendarElement(identity, name, element);

            parentNode.AppendChild(new ReportElementNode(el));

            // The first element stored for an identity wins. The same identity may be appended as
            // a node again on a rebuild without duplicating the cache entry.
            if (!this.datePartElements.ContainsKey(identity))
            {
                this.datePartElements.Add(identity, el);
            }
        }

        /// <summary>
        /// The CalendarDate Part GroupIdentity class.
        /// </summary>
        private class DatePartGroupIdentity : EntityIdentity
        {
            /// <summary>
            /// The id.
            /// </summary>
            private const string id = "DatePartGroup";

            /// <summary>
            /// Determines whether this object equals the passed in object.
            /// </summary>
            /// <param name="other">The object to compare.</param>
            /// <returns>Returns true if other is a DatePartGroupIdentity, or false otherwise.</returns>
            public override bool Equals(Identity other)
            {
                return other is DatePartGroupIdentity;
            }

            /// <summary>
            /// Gets the hash code internally.
            /// </summary>
            /// <returns>An integer value containing the hash code.</returns>
            protected override int GetHashCodeInternal()
            {
                // All instances are equal, so they share one constant hash code, which keeps
                // Equals and the hash consistent.
                return id.GetHashCode();
            }

            /// <summary>
            /// Serializes the identity to xml.
            /// </summary>
            /// <returns>Serializes the identity to xml.</returns>
            public override System.Xml.Linq.XElement ToXml()
            {
                throw new NotImplementedException();
            }
        }
    }
}
