namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// A helper class that makes accessing time data easier
    /// </summary>
    public class TimeHelper
    {
        // Defines the string that comprises part of an encoded time period key.
        private const string EncodedString = "{0}::{1}";

        /// <summary>
        /// Contains the mapping between encoded time periods and the periods themselves
        /// </summary>
        private Dictionary<string, Period> periodByEncodedTimePeriod = new Dictionary<string, Period>();

        /// <summary>
        /// Maps between period code and period itself
        /// </summary>
        private Dictionary<string, Period> periodByCode = new Dictionary<string, Period>();
        /// <summary>
        /// Held only for the life of the constructor; the leaf and root lists are built from it
        /// once and later changes to the sequence are not seen.
        /// </summary>
        private IEnumerable<Period> periods;
        private Stratum stratum;
        private List<Period> rootPeriods;
        /// <summary>
        /// Keyed by start date, so leaves are kept in chronological order and two leaves with the
        /// same start date make the Add throw.
        /// </summary>
        private SortedList<DateTime, Period> leafPeriods;
        /// <summary>
        /// Kept equal to the number of entries added to leafPeriods, and used as the upper bound
        /// for offset lookups.
        /// </summary>
        private int numberOfLeafPeriods;
        private readonly string highestStratumId;

        /// <summary>
        /// Initializes a new instance of the TimeHelper class
        /// </summary>
        /// <param name="stratum">the <see cref="Stratum"/> that this TimeHelper will contain /></param>
        /// <param name="periods">the <see cref="Period"/>s that this TimeHelper manages</param>
        /// <param name="highestStratum"> Some calculation need to get the highest stratum that a client
        /// can see instead of the highest stratum defined in its timeline.
        ///  However, it is fine if the highest stratum in the provided time periods is null.</param>
        public TimeHelper(Stratum stratum, IEnumerable<Period> periods, Stratum highestStratum)
        {
            this.stratum = stratum;
            this.periods = periods;

            // Walks down from the given stratum and stops at the highest stratum passed in, or at
            // the bottom stratum if that one is never reached, for example when highestStratum is
            // null.
            for (Stratum goingStratum = this.stratum; goingStratum != null; goingStratum = goingStratum.ChildStratum)
            {
                // Reference equality: the highest stratum must be the same object found in this
                // stratum's child chain, not merely an equal one.
                if (goingStratum == highestStratum || goingStratum.ChildStratum == null)
                {
                    this.HighestStratumLabel = goingStratum.Name;
                    this.highestStratumId = goingStratum.Id;
                    break;
                }
            }

            // Must run after highestStratumId is set, because AddPeriod compares each period's
            // stratum against it to decide which periods count as leaves.
            this.InitializeLeafAndRootPeriods();
        }

        /// <summary>
        /// Gets the <see cref="Period"/> objects that are at the lowest level of the timeline.
        /// </summary>
        /// <value>
        /// The <see cref="Period"/> objects that are at the lowest level of the timeline.
        /// </value>
        public IEnumerable<Period> LeafPeriods
        {
            // Returns a fresh list on every call, so callers cannot change the internal sorted
            // list.
            get { return this.leafPeriods.Values.ToList(); }
        }

        /// <summary>
        /// Gets the <see cref="Stratum"/> that this <see cref="TimeHelper"/> is representing.
        /// </summary>
        /// <value>
        /// The <see cref="Stratum"/> that this <see cref="TimeHelper"/> is representing.
        /// </value>
        public Stratum Stratum
        {
            get { return this.stratum; }
        }

        /// <summary>
        /// Gets the frankenstratum label that represents all the levels that are encapsulated by this <see cref="TimeHelper"/>.
        /// </summary>
        public string HighestStratumLabel { get; private set; }

        /// <summary>
        /// Gets the <see cref="Period"/> objects that are at the same stratum as this <see cref="TimeHelper"/>.
        /// </summary>
        /// <value>
        /// The <see cref="Period"/> objects that are at the same stratum as this <see cref="TimeHelper"/>.
        /// </value>
        public IEnumerable<Period> RootPeriods
        {
            get { return this.rootPeriods.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the first <see cref="Period"/> that is represented by this <see cref="TimeHelper"/>.
        /// </summary>
        /// <value>
        /// The first <see cref="Period"/> that is represented by this
        /// <see cref="TimeHelper"/>
        /// </value>
        public Period FirstPeriod
        {
            // Throws if there are no leaf periods.
            get { return this.leafPeriods.First().Value; }
        }

        /// <summary>
        /// Gets the last <see cref="Period"/> that is represented by this <see cref="TimeHelper"/>.
        /// </summary>
        /// <value>
        /// The last <see cref="Period"/> that is represented by this
        /// <see cref="TimeHelper"/>
        /// </value>
        public Period LastPeriod
        {
            // Throws if there are no leaf periods.
            get { return this.leafPeriods.Last().Value; }
        }

        /// <summary>
        /// Returns the <see cref="Period"/> that has this encoded key.
        /// </summary>
        /// <param name="encodedKey">The encoded key.</param>
        /// <returns>Returns the <see cref="Period"/> that has this encoded key.</returns>
        public Period GetPeriodByEncodedKey(string encodedKey)
        {
            // Null and empty keys both give null here; a null key passed to TryGetValue would
            // throw instead.
            if (string.IsNullOrEmpty(encodedKey))
            {
                return null;
            }

            Period period;
            this.periodByEncodedTimePeriod.TryGetValue(encodedKey, out period);
            return period;
        }

        /// <summary>
        /// Gets the leaf period with the specified <paramref name="offset"/> and a start date that is within
        /// the period containing <paramref name="startDate"/>.
        ///  e.g. startDate = 2009-06-15, offset = 1 will determine the year 2009 and hence will find the
        /// leaf period containing 2009-06-15 (2009-06-15 to 2009-06-21) and then find the offset 1 period after that so we should get 2009-06-22 to 2009-06-28.
        /// </summary>
        /// <param name="startDate">
        /// The start date which must be contained within a period on this <see cref="TimeHelper"/>.
        /// </param>
        /// <param name="offset">
        /// The amount of <see cref="Period"/>s between the <see cref="Period"/>
        /// containing the <paramref name="startDate"/>
        /// and the <see cref="Period"/> that should be returned.
        /// </param>
        /// <returns>
        /// A <see cref="Period"/> that is a leaf period on this <see cref="TimeHelper"/> and
        /// has a start date in the same period as <paramref name="startDate"/>, or null if there is none.
        /// </returns>
        public Period GetLeafWithOffset(DateTime startDate, int offset)
        {
            // Fast path for an exact start date match; otherwise falls back to a linear scan for
            // the leaf that contains the date.
            int index = this.leafPeriods.IndexOfKey(startDate);

            if (index < 0)
            {
                index = this.GetLeafPeriodContainingStartDate(startDate);
                // The scan returns Int32.MinValue on a miss, so this test catches that case before
                // the offset is added.
                if (index < 0)
                {
                    return null;
                }
            }

            // Example: the date is found at index 3 with offset 1, which gives index 4. Negative
            // offsets move backwards through the leaves.
            int offsetIndex = index + offset;

            // Out of range on either side gives null rather than an exception.
            if (offsetIndex >= this.numberOfLeafPeriods || offsetIndex < 0)
            {
                return null;
            }

            return this.leafPeriods.Values[offsetIndex];
        }

        /// <summary>
        /// Gets the <see cref="Period"/> with the specified <paramref name="periodCode"/> if it exists.
        /// </summary>
        /// <param name="periodCode">
        /// The period code whose <see cref="Period"/> is to be returned.
        /// </param>
        /// <returns>
        /// The <see cref="Period"/> with the specified <paramref name="periodCode"/>.
        /// </returns>
        public Period GetPeriodWithCode(string periodCode)
        {
            Period period;
            // A null periodCode makes TryGetValue throw an ArgumentNullException.
            this.periodByCode.TryGetValue(periodCode, out period);
            return period;
        }

        /// <summary>
        /// Retrieves the appropriate leaf period that will serve to represent the current stratum when converting to the
        /// specified <paramref name="stratumId"/>.
        /// Search the tree of periods associated with this period to find the period in the specified stratum.  If
        /// isStartPeriod is true then the first leaf of that period is returned; otherwise the last leaf of that period.
        /// </summary>
        /// <param name="stratumId">
        /// The stratumId that will be used to find the period representing the current stratum.
        /// </param>
        /// <param name="isStartPeriod">
        /// Whether or not the leaf period being found will be used as the start period or the end period.
        /// This selection determines which direction to take when trying to find the correct period.
        /// </param>
        /// <returns>
        /// Returns the period representing the current stratum at the specified <paramref name="stratumId"/>.
        /// </returns>
        public Period GetLeafPeriodForCurrentStratum(string stratumId, bool isStartPeriod)
        {
            // Uses local time. Only the date part is compared in IsContainedIn, so the result
            // changes at local midnight.
            DateTime currentDate = System.DateTime.Now;
            // Roots are sorted by start date, so the earliest root that holds the current date
            // wins.
            foreach (Period period in this.RootPeriods)
            {
                Period foundPeriod = this.GetLeafPeriodForCurrentStratum(period, stratumId, currentDate, isStartPeriod);
                if (foundPeriod != null)
                {
                    return foundPeriod;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a specified leaf-level period when given a timeslot.
        /// </summary>
        /// <param name="timeslot">The timeslot for the period.</param>
        /// <returns>The period.</returns>
        public Period GetLeafPeriodForTimeslot(int timeslot)
        {
            // Builds a key of the form "<highestStratumId>::<timeslot>", for example "5::12". This
            // only matches if the periods' EncodedTimePeriod values use the same format.
            var key = String.Format(CultureInfo.InvariantCulture, EncodedString, this.highestStratumId, timeslot);
            return this.GetPeriodByEncodedKey(key);
        }

        /// <summary>
        /// This function determines whether or not the <see cref="Period"/> provided falls within the date range specified.
        /// </summary>
        /// <param name="period">The <see cref="Period"/> to test.</param>
        /// <param name="startDate">The start date of the range to check against.</param>
        /// <param name="endDate">The end date of the range to check against.</param>
        /// <returns>True if the period is within the range, false if not.</returns>
        public static bool PeriodIsIn(Period period, DateTime startDate, DateTime endDate)
        {
            if (period == null)
            {
                throw new ArgumentNullException("period");
            }

            // check for overlapped periods
            return !(period.StartDate > endDate || period.EndDate < startDate);
        }

        /// <summary>
        /// Determines whether the specified date is contained in the period or not.
        /// </summary>
        /// <param name="testDate">The date to test.</param>
        /// <param name="period">The period to test against.</param>
        /// <returns>True if the date is contained within the period, false if not.</returns>
        public static bool IsContainedIn(DateTime testDate, Period period)
        {
            if (period == null)
            {
                throw new ArgumentNullException("period");
            }

            // EndDate is treated as exclusive, so one day is taken off. Example: a period from
            // 2009-06-15 with an EndDate of 2009-06-22 contains dates 06-15 through 06-21.
            return IsContainedIn(testDate, period.StartDate, period.EndDate.AddDays(-1));
        }

        /// <summary>
        /// Initializes the leaf and root periods on this <see cref="TimeHelper"/>.
        /// </summary>
        private void InitializeLeafAndRootPeriods()
        {
            Collection<Period> roots = new Collection<Period>();
            this.leafPeriods = new SortedList<DateTime, Period>();
            this.numberOfLeafPeriods = 0;
            // AddPeriod throws on a duplicate encoded key, code or leaf start date, which leaves
            // the helper partly built.
            foreach (var period in this.periods)
            {
                this.AddPeriod(roots, this.leafPeriods, period, false);
            }

            this.rootPeriods = new List<Period>();
            // Roots are ordered by start date whatever order the input periods came in.
            this.rootPeriods.AddRange(roots.OrderBy(p => p.StartDate));
        }

        /// <summary>
        /// Adds the specified period.
        /// </summary>
        /// <param name="roots">The roots.</param>
        /// <param name="leaves">The leaves.</param>
        /// <param name="period">The period.</param>
        /// <param name="addedLeaves">If the child periods are at the leaf level.</param>
        private void AddPeriod(Collection<Period> roots, SortedList<DateTime, Period> leaves, Period period, bool addedLeaves)
        {
            // Every period in the tree is indexed, leaves and non-leaves alike. Dictionary.Add
            // throws on a duplicate key.
            this.periodByEncodedTimePeriod.Add(period.EncodedTimePeriod, period);
            this.periodByCode.Add(period.Code, period);
            if (period.StratumId == this.stratum.Id)
            {
                roots.Add(period);
            }

            // Periods at the highest stratum become the leaves, even when they have children.
            // Their children are still indexed, but with addedLeaves set to true so they are not
            // added as leaves a second time.
            if (period.StratumId == this.highestStratumId)
            {
                leaves.Add(period.StartDate, period);
                ++this.numberOfLeafPeriods;
                foreach (Period child in period.Periods)
                {
                    this.AddPeriod(roots, leaves, child, true);
                }
            }
            else if (period.Periods.IsNullOrEmpty())
            {
                // A childless period below the highest stratum is only a leaf if no ancestor was
                // already added as one.
                if (!addedLeaves)
                {
                    leaves.Add(period.StartDate, period);
                    ++this.numberOfLeafPeriods;
                }
            }
            else
            {
                // Passes addedLeaves on unchanged, so once an ancestor is a leaf, no descendant
                // becomes a leaf.
                foreach (Period child in period.Periods)
                {
                    this.AddPeriod(roots, leaves, child, addedLeaves);
                }
            }
        }

        /// <summary>
        /// Retrieves the appropriate leaf period that will serve to represent the current stratum when converting to the
        /// specified <paramref name="stratumId"/>.
        /// Search the tree of periods associated with this period to find the period in the specified stratum.  If
        /// isStartPeriod is true then the first leaf of that period is returned; otherwise the last leaf of that period.
        /// </summary>
        /// <param name="period">The period that will be checked for the current date range and stratum.</param>
        /// <param name="stratumId">
        /// The stratumId that will be used to find the period representing the current stratum.
        /// </param>
        /// <param name="currentDate">The current date.</param>
        /// <param name="isStartPeriod">
        /// Whether or not the leaf period being found will be used as the start period or the end period.
        /// This selection determines which direction to take when trying to find the correct period.
        /// </param>
        /// <returns>A <see cref="Period"/> that represents the current stratum at the current time within the provided <see cref="Period"/>.</returns>
        private Period GetLeafPeriodForCurrentStratum(Period period, string stratumId, DateTime currentDate, bool isStartPeriod)
        {
            // Only subtrees whose period contains the current date are searched; a branch that
            // fails the test is pruned completely.
            if (IsContainedIn(currentDate, period))
            {
                if (period.StratumId == stratumId)
                {
                    if (isStartPeriod || period.StratumId == this.highestStratumId)
                    {
                        // Assumes some leaf has exactly this period's start date; the indexer
                        // throws KeyNotFoundException if none does.
                        return this.leafPeriods[period.StartDate];
                    }

                    // A period's EndDate equals the next leaf's start date, so the leaf just
                    // before that index is the period's last leaf. If no leaf starts at EndDate
                    // (-1), or it is the first leaf (0), the overall last leaf is used.
                    int index = this.leafPeriods.IndexOfKey(period.EndDate);
                    return index <= 0 ? this.leafPeriods.Last().Value : this.leafPeriods.ElementAt(index - 1).Value;
                }

                foreach (Period child in period.Periods)
                {
                    Period periodFound = this.GetLeafPeriodForCurrentStratum(child, stratumId, currentDate, isStartPeriod);
                    if (periodFound != null)
                    {
                        return periodFound;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the leaf period with the specified date that is within
        /// the period containing <paramref name="date"/>.
        /// </summary>
        /// <param name="date">The date used to look up the leaf period.</param>
        /// <returns>The index of the leaf period containing the date.</returns>
        private int GetLeafPeriodContainingStartDate(DateTime date)
        {
            int index = 0;
            // This is a linear scan, O(n) over the leaves. The index it returns lines up with
            // leafPeriods.Values.
            foreach (var period in this.leafPeriods.Values)
            {
                if (IsContainedIn(date, period))
                {
                    return index;
                }
                ++index;
            }

            // 0 is a valid index for the first element, so use MinValue when nothing is found
            return Int32.MinValue;
        }

        /// <summary>
        /// Determines whether or not the date provided falls within the date range specified.
        /// </summary>
        /// <param name="testDate">The <see cref="DateTime"/> to be tested.</param>
        /// <param name="startDate">The start date of the range.</param>
        /// <param name="endDate">The end date of the range.</param>
        /// <returns>True if the date is within range, false if not.</returns>
        private static bool IsContainedIn(DateTime testDate, DateTime startDate, DateTime endDate)
        {
            // Compares only the date part, so the time of day is ignored on all three values.
            return startDate.Date <= testDate.Date && testDate.Date <= endDate.Date;
        }
    }
}
