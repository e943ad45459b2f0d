namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Crossfire.Data;
    using Jalvono.MAX.Crossfire.Data.Document;
    using ElvaVio;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Reporting.DataAdapter.AP;

    /// <summary>
    /// Upgrades a document so that calendar data is stored as element sets.
    /// </summary>
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeCalendarToElementsTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion
    {
        /// <summary>
        /// The calendar looked up here must hold PlanningYear and PlanningMonth elements, since
        /// GetCalendarDateTime takes the first of each.
        /// </summary>
        private SimpleCalendarIdentity calendarId = PlanningCalendarElementIdentity.DefaultCalendarIdentity;
        private ReportElementType timeElementType = PlanningElementType.TimeElementType;
        private SourceCalendar planningCalendar;
        private CalendarManager calendarManager;
        /// <summary>
        /// Month number of the calendar's first month minus one, computed once per task instance on
        /// first use; 0 means the calendar starts in January.
        /// </summary>
        private int? firstMonth;

        /// <summary>
        /// Gets the version of the document model this task upgrades.
        /// </summary>
        public int AppliesToVersion
        {
            get { return 9; }
        }

        /// <summary>
        /// Gets the revision of the document model this task upgrades.
        /// </summary>
        public int? AppliesToRevision
        {
            get { return null; }
        }

        /// <summary>
        /// Processes an Excel document.
        /// </summary>
        /// <param name="document">The document to upgrade.</param>
        /// <param name="dataSession">The current data session.</param>
        /// <returns>A collection of objects representing conditions which can't be fixed.</returns>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            // Only sessions of the AdaptivePlanning adapter are upgraded; any other adapter gets an
            // empty result and the document is left unchanged.
            if (dataSession.DataInstance.DataAdapterId != (int)DataAdapterType.AdaptivePlanning)
            {
                return Enumerable.Empty<UpgradeResult>();
            }

            var documentData = document as ExcelDocumentData;
            if (documentData == null)
            {
                throw new ArgumentException("Invalid document type.", nameof(document));
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating calendar for {documentData.MyFolioProperties.Name} (version {this.AppliesToVersion})."));

            // Update the calendar to use elements
            dataSession.GetElements(GetElementsOption.LastRetrieved);
            // The calendar manager is held in a field because every helper below reads it; Update
            // must run before them.
            this.calendarManager = dataSession.CalendarManager;
            return this.UpgradeCalendarData(documentData, dataSession);
        }

        private IEnumerable<UpgradeResult> UpgradeCalendarData(ExcelDocumentData documentData, DataSession dataSession)
        {
            List<UpgradeResult> results = new List<UpgradeResult>();

            // Get the report date.
            DateTime reportDate = documentData.MyFolioProperties.FolioDate;

            // Check that report date is within the PP&E calendar's range.  (For example,
            // the calendar might've been shortened, leaving the report date outside its range.)
            this.planningCalendar = this.calendarManager.Calendars.First(c => c.Id == this.calendarId);
            if (!this.planningCalendar.Contains(reportDate))
            {
                DateTime oldReportDate = reportDate;
                // A date before the start moves to StartDate, any other date outside the range
                // moves to EndDate, so the new date is always inside the calendar.
                reportDate = this.planningCalendar.StartDate > reportDate ? this.planningCalendar.StartDate : this.planningCalendar.EndDate;

                // An empty sheet key and row and column 0 mark this as a document-wide message,
                // not tied to a cell.
                var result = new UpgradeResult(Guid.Empty, 0, 0);
                result.Add(string.Format(CultureInfo.CurrentCulture, Strings.InvalidReportDateReplaced, oldReportDate.ToShortDateString(), reportDate.ToShortDateString()), ResultMessageType.Warning);
                results.Add(result);
                // The corrected date is written back so that later relative lookups and the saved
                // document agree.
                documentData.MyFolioProperties.FolioDate = reportDate;
            }

            foreach (WorksheetInfo worksheetInfo in documentData.DesignSheets)
            {
                Guid key = worksheetInfo.SheetKey;

                IEnumerable<NuggetFolioCache> folioCaches = worksheetInfo.GetAllNfcs();
                foreach (var folioCache in folioCaches)
                {
                    // Every relative element below is resolved against the corrected report date,
                    // not the stored one.
                    UpgradeResult result = this.UpgradeCalendarData(folioCache, dataSession, key, reportDate);
                    if (result != null)
                    {
                        results.Add(result);
                    }
                }
            }

            // Delete the obsolete date property.
            documentData.CalendarKeyInfos = null;
            documentData.MyDocumentDataHeader.DependentObjectInfos = null;

            return results;
        }

        /// <summary>
        /// Converts every calendar entry of one cache into an element identity; returns null when
        /// nothing was stored or no message was raised.
        /// </summary>
        private UpgradeResult UpgradeCalendarData(NuggetFolioCache nuggetFolioCache, DataSession session, Guid sheetKey, DateTime reportDate)
        {
            if (nuggetFolioCache.CalendarDatas == null)
            {
                return null;
            }

            var result = new UpgradeResult(sheetKey, nuggetFolioCache.Row, nuggetFolioCache.Column);
            foreach (CalendarData calendarData in nuggetFolioCache.CalendarDatas)
            {
                ReportElementIdentity elementIdentity;

                // The calendar data can represent different types of dates and segments.
                // For all of these values create the proper element identity.
                if (calendarData.IsSegmentDate && calendarData.IsRelativeDate)
                {
                    elementIdentity = this.GetRelativeCalendarSegmentIdentity(calendarData, result, reportDate);
                }
                else if (calendarData.IsSegmentDate && !calendarData.IsRelativeDate)
                {
                    elementIdentity = this.GetAbsoluteCalendarSegmentIdentity(calendarData, result);
                }
                else if (calendarData.IsRelativeDate)
                {
                    elementIdentity = this.GetRelativeCalendarElement(calendarData, result, reportDate);
                }
                else
                {
                    elementIdentity = this.GetAbsoluteCalendarElement(calendarData, result);
                }

                // An entry that fails to convert adds nothing to the set and leaves only its
                // message in the result.
                if (elementIdentity != null)
                {
                    // Add the element as part of a new element set.  Note that the previous version
                    // of AP&E (8.2) did not store the element set in linked elements, so we have
                    // no choice but to create a new element set.
                    ReportElementSet elementSet = UpgradeUtility.GetElementSet(nuggetFolioCache, session);
                    elementSet.AddElementIdentity(elementIdentity);
                }
            }

            // Eliminate the stored values now that they are converted to element identities
            nuggetFolioCache.CalendarDatas = null;
            nuggetFolioCache.BalanceTypeEnums = null;

            // Only results that carry a warning or error are handed back.
            return result.Messages.Any() ? result : null;
        }

        private CalendarElementIdentity GetRelativeCalendarSegmentIdentity(CalendarData calendarData, UpgradeResult result, DateTime reportDate)
        {
            // The duration is Year only once because only one such element can exist.
            var relativeElementIdentity = this.GetRelativeCalendarElement(calendarData, result, reportDate) as RelativeCalendarElementIdentity;
            if (relativeElementIdentity == null)
            {
                return null;
            }

            // A year segment is referenced to "0"; any other segment is referenced to the planning
            // year.
            string referenceDurationTypeId = relativeElementIdentity.DurationTypeId.EqualsInvariant(PlanningCalendarDurationType.PlanningYear.Id)
                ? "0"
                : PlanningCalendarDurationType.PlanningYear.Id;
            return new DatePartCalendarElementIdentity(
                relativeElementIdentity.Offset,
                true,
                relativeElementIdentity.ElementType,
                this.calendarId,
                relativeElementIdentity.DurationTypeId,
                referenceDurationTypeId);
        }

        private DatePartCalendarElementIdentity GetAbsoluteCalendarSegmentIdentity(CalendarData calendarData, UpgradeResult result)
        {
            PlanningCalendarDurationType durationType = GetDurationType(calendarData.TimeBucketCode);
            if (durationType == null)
            {
                result.Add(Strings.CalendarElementBadData, ResultMessageType.Error);
                return null;
            }

            DateTime date = this.GetCalendarDateTime(calendarData);
            int ordinal;
            try
            {
                // Year segments look the ordinal up in the calendar; quarter and month segments
                // use the stored fiscal period directly.
                ordinal = durationType == PlanningCalendarDurationType.PlanningYear
                    ? this.planningCalendar.GetElementOrdinal(durationType, date)
                    : calendarData.FromDate.FiscalPeriod;
            }
            catch (ArgumentOutOfRangeException)
            {
                result.Add(string.Format(CultureInfo.CurrentCulture, Strings.AbsoluteDateNotFound, GetAbsoluteDateDescription(durationType, date, calendarData)), ResultMessageType.Error);
                return null;
            }

            string referenceDurationTypeId = durationType == PlanningCalendarDurationType.PlanningYear
                ? "0"
                : PlanningCalendarDurationType.PlanningYear.Id;
            return new DatePartCalendarElementIdentity(ordinal, false, this.timeElementType, this.calendarId, durationType.Id, referenceDurationTypeId);
        }

        private CalendarElementIdentity GetRelativeCalendarElement(CalendarData calendarData, UpgradeResult result, DateTime reportDate)
        {
            PlanningCalendarDurationType durationType = GetDurationType(calendarData.TimeBucketCode);
            if (durationType == null)
            {
                result.Add(Strings.CalendarElementBadData, ResultMessageType.Error);
                return null;
            }

            // Example: a month entry with fiscal period -2 and report date 15 March gives 15
            // January.
            DateTime date = GetRelativeCalendarDate(calendarData, reportDate);
            try
            {
                ReportCalendarElement element = this.planningCalendar.GetElement(durationType, date);

                // The calendar manager is used because it already has the proper relative element identity creation logic.
                return this.calendarManager.GetRelativeElementIdentity(element, reportDate);
            }
            catch (ArgumentOutOfRangeException)
            {
                // If the shifted date falls outside the calendar, a relative identity is still
                // built from the raw period and duration, so the reference is kept and only a
                // warning is raised.
                var elementIdentity = new RelativeCalendarElementIdentity(this.timeElementType, this.calendarId, durationType.Id, (int)calendarData.FromDate.FiscalPeriod);
                result.Add(string.Format(CultureInfo.CurrentCulture, Strings.RelativeDateNotFound, this.calendarManager.GetDisplayText(elementIdentity)), ResultMessageType.Warning);
                return elementIdentity;
            }
        }

        private CalendarElementIdentity GetAbsoluteCalendarElement(CalendarData calendarData, UpgradeResult result)
        {
            DateTime date = this.GetCalendarDateTime(calendarData);
            PlanningCalendarDurationType durationType = GetDurationType(calendarData.TimeBucketCode);

            // If the date is outside the calendar, then we can't look it up.  At one point
            // this would cause an exception.  Now the element in the calendar with the closest
            // date will be used for the upgrade.  I'm preserving the error message even though it
            // shouldn't happen anymore.
            if (!this.planningCalendar.Contains(date))
            {
                result.Add(string.Format(CultureInfo.CurrentCulture, Strings.AbsoluteDateNotFound, GetAbsoluteDateDescription(durationType, date, calendarData)), ResultMessageType.Error);
                return null;
            }

            if (durationType == null)
            {
                result.Add(Strings.CalendarElementBadData, ResultMessageType.Error);
                return null;
            }

            // The calendar manager is used because it already has the proper element identity creation logic.
            ReportCalendarElement element = this.calendarManager.GetElement(this.calendarId, durationType, date);
            // Null when the manager finds no element; the caller then adds nothing.
            return element?.CalendarElementId;
        }

        private static string GetAbsoluteDateDescription(PlanningCalendarDurationType durationType, DateTime date, CalendarData calendarData)
        {
            // An unknown duration type is described as a year.
            if (durationType == null || durationType == PlanningCalendarDurationType.PlanningYear)
            {
                return string.Format(CultureInfo.CurrentCulture, Strings.YearTemplate, date.Year);
            }

            if (durationType == PlanningCalendarDurationType.PlanningQuarter)
            {
                return string.Format(CultureInfo.CurrentCulture, Strings.QuarterTemplate, calendarData.FromDate.FiscalPeriod, date.Year);
            }

            return string.Format(CultureInfo.CurrentCulture, Strings.MonthTemplate, CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[date.Month - 1], date.Year);
        }

        /// <summary>
        /// Any bucket other than Month, Quarter or Year maps to null, which callers report as bad
        /// data.
        /// </summary>
        private static PlanningCalendarDurationType GetDurationType(Jalvono.MAX.Common.Data.Category.TimeBucketCode timeBucketCode)
        {
            switch (timeBucketCode)
            {
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Monthly:
                    return PlanningCalendarDurationType.PlanningMonth;
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Quarterly:
                    return PlanningCalendarDurationType.PlanningQuarter;
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Yearly:
                    return PlanningCalendarDurationType.PlanningYear;
                default:
                    return null;
            }
        }

        private DateTime GetCalendarDateTime(CalendarData calendarData)
        {
            // In Planning, the year offset is relative to the start of the calendar.
            // Example:
            // 1) If the first year in the PP&E calendar is 2015 then the year offset is (0 + 1900).
            // 2) If the first month in the PP&E calendar is September 2015 then the year offset is (1 + 1900).
            if (!this.firstMonth.HasValue)
            {
                ReportCalendarElement year = this.planningCalendar.Elements(PlanningCalendarDurationType.PlanningYear).First();
                ReportCalendarElement month = this.planningCalendar.GetElements(year, PlanningCalendarDurationType.PlanningMonth).First();
                // Example: a first month ending in September gives 8; a first month ending in
                // January gives 0.
                this.firstMonth = month.EndDate.Month - 1;
            }

            // Year entries keep month 1; month and quarter entries are shifted by the first month
            // of the calendar.
            int calendarMonth = 1;
            switch (calendarData.TimeBucketCode)
            {
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Monthly:
                    // Example: first month 8 and fiscal period 3 give calendar month 11, which is
                    // November.
                    calendarMonth = this.firstMonth.Value + calendarData.FromDate.FiscalPeriod;
                    break;
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Quarterly:
                    // Example: first month 8 and fiscal quarter 2 give month 14, which the wrap
                    // below turns into 2.
                    calendarMonth = this.firstMonth.Value + (calendarData.FromDate.FiscalPeriod * 3);
                    break;
            }

            // One wrap is enough only while the sum stays at or below 24.
            if (calendarMonth > 12)
            {
                calendarMonth -= 12;
            }

            // For calendars not starting in January, months after the start month belong to the
            // earlier calendar year, so the offset drops by one. Example: first month 8, offset
            // 116, month 11 gives 1915.
            int yearOffset = this.firstMonth.Value > 0 && calendarMonth > this.firstMonth.Value
                ? calendarData.FromDate.YearOffset - 1
                : calendarData.FromDate.YearOffset;
            // The cast to byte wraps an offset of -1 to 255.
            return new DateTime(GetYearFromOffset((byte)yearOffset), calendarMonth, 1);
        }

        private static ushort GetYearFromOffset(byte offset)
        {
            return (ushort)(offset + 1900);
        }

        private static DateTime GetRelativeCalendarDate(CalendarData calendarData, DateTime reportDate)
        {
            DateTime date;
            switch (calendarData.TimeBucketCode)
            {
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Monthly:
                    date = reportDate.AddMonths((int)calendarData.FromDate.FiscalPeriod);
                    break;
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Quarterly:
                    date = reportDate.AddMonths((int)calendarData.FromDate.FiscalPeriod * 3);
                    break;
                case Jalvono.MAX.Common.Data.Category.TimeBucketCode.Yearly:
                    date = reportDate.AddYears((int)calendarData.FromDate.FiscalPeriod);
                    break;
                default:
                    // Callers have already rejected unknown buckets through GetDurationType, so
                    // this is only reached by a direct call.
                    throw new InvalidOperationException("Unexpected calendar type given.");
            }

            return date;
        }
    }
}
