/*
 * Builds the tree of calendar and context elements that reports pick time from, using one cached
 * time request to the planning service. A standard calendar gets a fixed year, quarter and month
 * hierarchy and five fixed context elements. A custom calendar instead walks its chain of strata
 * and turns each stratum into a ranked duration type. From that chain it derives period-to-date
 * and beginning-balance contexts, then appends the periods recursively, inferring a year type from
 * period length when no stratum is coded as year.
 */
#region using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

using ElvaVio.Common;

using Version = ElvaVio.Planning.Client.Version;

#endregion

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Provides an element provider for planning calendars.
    /// </summary>
    public class CalendarProvider : PlanningElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the Calendar Provider class.
        /// </summary>
        /// <param name="provider">The Planning Data Provider to use to when retrieving time periods and stratums from the planning service.</param>
        public CalendarProvider(PlanningDataProvider provider) : this(provider, Int32.MaxValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the element provider class.
        /// </summary>
        /// <param name="provider">The Planning Data Provider to use to when retrieving time periods and stratums from the planning service.</param>
        /// <param name="sortOrder">The sort order of this provider among all the providers.</param>
        public CalendarProvider(PlanningDataProvider provider, int sortOrder) : base(provider, sortOrder)
        {
        }

        /// <inheritdoc />
        public override Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            return CreateTree(cancellationToken);
        }

        private async Task<ReportElementNode> CreateTree(CancellationToken cancellationToken)
        {
            // Calendars are requested for the integration version only.
            var timeRequest = new TimeRequest(new Version { Option = VersionOption.Integration });
            // Cached like the dimensions, so that elements shown from the cache hold the calendars they need.
            TimeResponse output = (await PlanningDataProvider.SubmitAsync(timeRequest, cancellationToken, true).ConfigureAwait(false));

            // A missing response or Output makes the expression null, which ?? turns into true. In
            // that case callers get null instead of a root node.
            if (output?.Output?.Periods.IsNullOrEmpty() ?? true)
            {
                return null;
            }

            var calendarGroup = new ReportElementCalendarGroup(PlanningElementType.TimeElementType.Id, PlanningCalendarElementIdentity.DefaultCalendarIdentity, Strings.TimeEntityTypeName);
            var contextGroup = new ReportElementTypeGroup(PlanningElementType.ContextElementType.Id, Strings.ContextEntityTypeName);

            ReportElementNode root = new ReportElementNode(calendarGroup);

            if (!output.Output.IsCustomCalendar)
            {
                // Context elements are appended under the root ahead of the calendar years.
                CreateStandardContextElements(AppendChild(root, contextGroup));

                // Standard periods are read exactly three levels deep, as years, quarters and
                // months, and no deeper levels are added.
                foreach (var year in output.Output.Periods)
                {
                    ReportElementNode yearNode = AppendChild(root, CreateCalendarElement(year, PlanningCalendarDurationType.PlanningYear));
                    foreach (var quarter in year.Periods)
                    {
                        ReportElementNode quarterNode = AppendChild(yearNode, CreateCalendarElement(quarter, PlanningCalendarDurationType.PlanningQuarter));
                        foreach (var month in quarter.Periods)
                        {
                            AppendChild(quarterNode, CreateCalendarElement(month, PlanningCalendarDurationType.PlanningMonth));
                        }
                    }
                }
            }
            else
            {
                // Pushing the ChildStratum chain onto a stack reverses it, so the foreach below
                // visits the last child first and the top Stratum last.
                var stack = new Stack<Stratum>();
                for (Stratum loopStratum = output.Output.Stratum; loopStratum != null; loopStratum = loopStratum.ChildStratum)
                {
                    stack.Push(loopStratum);
                }

                ReportElementNode context = AppendChild(root, contextGroup);
                var stratumDurationTypes = new Dictionary<int, PlanningCalendarDurationType>(stack.Count);
                // Ranks therefore grow from 1 at the last child stratum to the highest value at
                // the top Stratum.
                int stratumDurationTypeRank = 1;
                bool yearAppended = false, beginningBalanceAppended = false;
                Stratum yearStratum = null;

                foreach (Stratum stratum in stack)
                {
                    // The duration type id is FirstCustomDurationTypeId plus the stratum id, so
                    // stratum id 3 gives FirstCustomDurationTypeId + 3.
                    var stratumDurationType = new PlanningCalendarDurationType(
                        CalendarDurationType.FirstCustomDurationTypeId + stratum.Id.ParseAsInt(),
                        stratum.Id.ParseAsInt(),
                        stratum.Name,
                        stratum.Name,
                        String.Format(CultureInfo.CurrentCulture, Strings.DurationTypeNameFormat, stratum.Name),
                        String.Format(CultureInfo.CurrentCulture, Strings.DurationTypeNameFormat, stratum.Name),
                        string.Format(CultureInfo.CurrentCulture, Strings.DurationTypeCurrentFormat, stratum.Name),
                        string.Format(CultureInfo.CurrentCulture, Strings.DurationTypeNamePositionFormat, stratum.Name),
                        stratumDurationTypeRank++)
                    {
                        IsDefault = stratum.IsDefault
                    };
                    // Only the first stratum coded "year" is marked as year, and finding one
                    // switches off the length-based year search in AppendElements. Every stratum
                    // coded "month" is marked as month.
                    if (yearStratum == null && stratum.Code == "year")
                    {
                        yearStratum = stratum;
                        stratumDurationType.SetIsYear();
                    }
                    if (stratum.Code == "month")
                    {
                        stratumDurationType.SetIsMonth();
                    }
                    stratumDurationTypes.Add(stratum.Id.ParseAsInt(), stratumDurationType);
                    // yearAppended starts false, so the first stratum visited gets no
                    // period-to-date context and every later one does. With month, quarter and
                    // year strata and month as default, the contexts are month beginning balance,
                    // quarter-to-date, quarter beginning balance, year-to-date and year beginning
                    // balance.
                    if (yearAppended)
                    {
                        string name = string.Format(CultureInfo.CurrentCulture, Strings.PeriodToDateContextNameFormat, stratum.Name);
                        AppendChild(context, new PlanningElement(new PlanningContextElementIdentity(stratumDurationType.Id.ParseAsInt(), stratumDurationType.Id.ParseAsInt(), false), name, name));
                    }
                    else
                    {
                        yearAppended = true;
                    }
                    // Once the default stratum is reached, it and every stratum visited after it
                    // get a beginning-balance context.
                    if (stratum.IsDefault)
                    {
                        beginningBalanceAppended = true;
                    }
                    if (beginningBalanceAppended)
                    {
                        string name = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, stratum.Name);
                        AppendChild(context, new PlanningElement(new PlanningContextElementIdentity(stratumDurationType.Id.ParseAsInt(), stratumDurationType.Id.ParseAsInt(), true), name, name));
                    }
                }
                // The year search runs only when no stratum was coded "year".
                AppendElements(root, output.Output.Periods, stratumDurationTypes, yearStratum == null);
            }

            return root;
        }


        /// <summary>
        /// Appends nodes for each <see cref="Period"/>, including each descendant period as a child node.
        /// </summary>
        /// <param name="node">The node that the elements are appended to.</param>
        /// <param name="periods">The collection of elements to use.</param>
        /// <param name="durationLookup">A collection of duration objects and their Id.</param>
        /// <param name="searchForYear">If known calendar elements might represent year durations, a flag to indicate this should be checked.</param>
        private void AppendElements(ReportElementNode node, Collection<Period> periods, Dictionary<int, PlanningCalendarDurationType> durationLookup, bool searchForYear)
        {
            // These track year detection for this level only, and each recursive call starts with
            // its own.
            PlanningCalendarDurationType yearDuration = null;
            PlanningCalendarDurationType candidateYearDuration = null;
            int candidateYearDurationCount = 0;

            foreach (var element in periods)
            {
                if (searchForYear && yearDuration == null)
                {
                    // The day count includes EndDate, so 1 January to 31 December of a common year
                    // gives 365.
                    int calendarElementDays = (int)(element.EndDate.AddDays(1) - element.StartDate).TotalDays;
                    if (calendarElementDays < 365) // The pattern cannot exist if the time segment isn't a year
                    {
                        // This also stops the search for later siblings and, through the recursive
                        // argument, for all their descendants.
                        searchForYear = false;
                    }
                    else if (calendarElementDays == 365 || calendarElementDays == 366)
                    {
                        // The first 365- or 366-day period only nominates its duration type. A
                        // second one with the same type confirms it and marks it as year, while a
                        // second one with a different type changes nothing. Periods longer than
                        // 366 days leave the search running.
                        if (candidateYearDuration == null)
                        {
                            candidateYearDuration = durationLookup[element.StratumId.ParseAsInt()];
                            candidateYearDurationCount++;
                        }
                        else if (candidateYearDuration == durationLookup[element.StratumId.ParseAsInt()])
                        {
                            yearDuration = candidateYearDuration;
                            yearDuration.SetIsYear();
                        }
                    }
                }
                // Every period's StratumId must be a key of durationLookup, or the dictionary
                // indexer throws KeyNotFoundException.
                var periodNode = AppendChild(node, CreateCalendarElement(element, durationLookup[element.StratumId.ParseAsInt()]));
                // Children are searched only while the search is still on and no year-length
                // period has been seen at this level.
                AppendElements(periodNode, element.Periods, durationLookup, searchForYear && candidateYearDuration == null);
            }
        }

        private static ReportCalendarElement CreateCalendarElement(Period element, CalendarDurationType type)
        {
            // The inclusive EndDate is moved to the last millisecond of its day, so the end falls
            // just before the next period's start. An EndDate at midnight therefore displays as
            // that same day in the description.
            var endDate = element.EndDate.AddDays(1).AddMilliseconds(-1);
            var description = string.Format(CultureInfo.CurrentCulture, Strings.CalendarElementDescriptionFormat, element.StartDate.ToShortDateString(), endDate.ToShortDateString());
            // The identity pairs the period id with its LegacyTimeId, each parsed to int, and the
            // element keeps the adjusted end date.
            return new PlanningCalendarElement(new PlanningCalendarElementIdentity(element.Id.ParseAsInt(), element.LegacyTimeId.ParseAsInt()), element.Name, description, element.StartDate, endDate, type);
        }

        /// <summary>
        /// Adds the same five contexts, in the same order, that the custom path derives for month,
        /// quarter and year strata with month as default, but using fixed standard identities.
        /// </summary>
        private void CreateStandardContextElements(ReportElementNode contextNode)
        {
            string name = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, CalendarDurationType.Month.Name);
            AppendChild(contextNode, new PlanningElement(PlanningContextElementIdentity.StandardBeginningBalance, name, name));
            name = string.Format(CultureInfo.CurrentCulture, Strings.PeriodToDateContextNameFormat, CalendarDurationType.Quarter.Name);
            AppendChild(contextNode, new PlanningElement(PlanningContextElementIdentity.StandardQtd, name, name));
            name = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, CalendarDurationType.Quarter.Name);
            AppendChild(contextNode, new PlanningElement(PlanningContextElementIdentity.StandardQtdBeginningBalance, name, name));
            name = string.Format(CultureInfo.CurrentCulture, Strings.PeriodToDateContextNameFormat, CalendarDurationType.Year.Name);
            AppendChild(contextNode, new PlanningElement(PlanningContextElementIdentity.StandardYtd, name, name));
            name = string.Format(CultureInfo.CurrentCulture, Strings.BeginningBalanceContextNameFormat, CalendarDurationType.Year.Name);
            AppendChild(contextNode, new PlanningElement(PlanningContextElementIdentity.StandardYtdBeginningBalance, name, name));
        }
    }
}
