/*
 * Splits each ranged calendar selection in a legacy Excel report document into one calendar entry
 * per time period; it is exported as an upgrade task for document version 6. Update checks the
 * document, then walks the nugget folio caches of every design sheet and replaces each cache's
 * CalendarDatas array with the split entries. Entries without a ToDate are kept as they are.
 * Relative ranges are split by fiscal period, and absolute ranges by turning both ends into a
 * fractional year offset and stepping one time bucket at a time. The document is changed in place
 * and no upgrade results are reported.
 */
namespace ElvaVio.OfficeConnect.Reporting.Upgrade {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
    using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

    using AM = Jalvono.MAX.Common.Data;
    using AMC = Jalvono.MAX.Common.Data.Category;
    using AMF = Jalvono.MAX.Common.Data.Folio;
    using AMS = Jalvono.MAX.Crossfire.Data;
    using AMD = Jalvono.MAX.Crossfire.Data.Document;

    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class UpgradeCalendarTask : ILegacyDocumentUpgradeTask, IUpgradeTaskVersion {
        public int AppliesToVersion {
            get { return 6; }
        }


        public int? AppliesToRevision => null;


        /// <summary>
        /// dataSession is not used by this task.
        /// </summary>
        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession) {
            if (document == null) {
                throw new ArgumentNullException("document");
            }
            // Any IReportDocument other than ExcelDocumentData is rejected with ArgumentException
            // rather than skipped.
            AMD.ExcelDocumentData documentData = document as AMD.ExcelDocumentData;
            if (documentData == null) {
                throw new ArgumentException("Invalid document type.", "document");
            }

            Logger.WriteInformation(FormattableString.Invariant($"Updating calendar for {documentData.MyFolioProperties.Name} (version {AppliesToVersion})."));

            UpgradeCalendarData(documentData);

            return Enumerable.Empty<UpgradeResult>();
        }


        private static void UpgradeCalendarData(AMD.ExcelDocumentData documentData) {
            foreach (AMD.WorksheetInfo sheetInfo in documentData.DesignSheets) {
                foreach (AM.NuggetFolioCache cache in sheetInfo.GetAllNfcs()) {
                    UpgradeCalendarData(cache);
                }
            }
        }


        /// <summary>
        /// A cache with no CalendarDatas is left untouched. Otherwise the array is rebuilt in its
        /// original order, with each entry replaced by whatever SplitRange yields for it.
        /// </summary>
        private static void UpgradeCalendarData(AM.NuggetFolioCache nuggetFolioCache) {
            if (nuggetFolioCache.CalendarDatas == null) {
                return;
            }

            var datesCalendar = new List<AM.CalendarData>();
            foreach (AM.CalendarData data in nuggetFolioCache.CalendarDatas) {
                datesCalendar.AddRange(SplitRange(data));
            }

            nuggetFolioCache.CalendarDatas = datesCalendar.ToArray();
        }


        private static IEnumerable<AM.CalendarData> SplitRange(AM.CalendarData data) {
            // A single-date entry has no ToDate and is returned as the same object, not a clone.
            if (data.ToDate == null) {
                return new[] { data };
            }

            return data.IsRelativeDate ? SplitRelativeRange(data) : SplitAbsoluteRange(data);
        }


        /// <summary>
        /// Example: a range from FiscalPeriod 2 to 4 gives three clones with FromDate.FiscalPeriod
        /// 2, 3 and 4 and no ToDate. Only FiscalPeriod varies, so the ToDate's YearOffset plays no
        /// part and FromDate's YearOffset is kept.
        /// </summary>
        private static IEnumerable<AM.CalendarData> SplitRelativeRange(AM.CalendarData data) {
            var result = new List<AM.CalendarData>(data.ToDate.FiscalPeriod - data.FromDate.FiscalPeriod + 1);
            for (short fiscalPeriod = data.FromDate.FiscalPeriod; fiscalPeriod <= data.ToDate.FiscalPeriod; fiscalPeriod++) {
                var calendarData = (AM.CalendarData)data.Clone();
                calendarData.ToDate = null;
                calendarData.FromDate.FiscalPeriod = fiscalPeriod;
                result.Add(calendarData);
            }
            return result;
        }


        /// <summary>
        /// Example with Quarterly (4 buckets), from year 0 period 3 to year 1 period 2: start 0.5,
        /// end 1.25, count (0.75*4+1) = 4, giving year 0 periods 3 and 4, then year 1 periods 1 and
        /// 2.
        /// </summary>
        private static IEnumerable<AM.CalendarData> SplitAbsoluteRange(AM.CalendarData data) {
            int timeBucketsInOneYear = GetTimeBucketsInOneYear(data.TimeBucketCode);
            float startDate = GetCombinedOffset(data.FromDate, timeBucketsInOneYear);
            float endDate = GetCombinedOffset(data.ToDate, timeBucketsInOneYear);
            // Convert.ToInt32 on a float rounds to the nearest integer instead of truncating,
            // which absorbs small float error in the difference.
            int numberOfTimePeriods = Convert.ToInt32((endDate - startDate) * timeBucketsInOneYear + 1);

            AM.CalendarData[] result = new AM.CalendarData[numberOfTimePeriods];
            for (int period = 0; period < numberOfTimePeriods; period++) {
                var item = (AM.CalendarData)data.Clone();
                item.ToDate = null;
                float date = startDate + period * 1.0f / timeBucketsInOneYear;
                // The whole part of the date is the year offset. Convert.ToByte throws
                // OverflowException if it falls outside 0 to 255.
                item.FromDate.YearOffset = Convert.ToByte(Math.Truncate(date));
                // The fractional part times the bucket count gives the zero-based bucket, and
                // adding one makes it a one-based fiscal period. Rounding in Convert.ToInt16 means
                // 0.74999*4+1 still gives 4.
                item.FromDate.FiscalPeriod = Convert.ToInt16((date - item.FromDate.YearOffset) * timeBucketsInOneYear + 1);
                result[period] = item;
            }
            return result;
        }


        /// <summary>
        /// Only bucket codes that split a year evenly are supported. Any other code throws here,
        /// which aborts the whole Update for an absolute range.
        /// </summary>
        private static int GetTimeBucketsInOneYear(AMC.TimeBucketCode timeBucketCode) {
            switch (timeBucketCode) {
                case AMC.TimeBucketCode.Monthly:
                    return 12;
                case AMC.TimeBucketCode.Quarterly:
                    return 4;
                case AMC.TimeBucketCode.Yearly:
                    return 1;
                case AMC.TimeBucketCode.SemiAnnual:
                    return 2;
                default:
                    throw new InvalidOperationException("This time bucket code may not occur fixed number of times every year.");
            }
        }


        /// <summary>
        /// Converts a year offset and a one-based fiscal period into years as a float. Example:
        /// YearOffset 1, FiscalPeriod 3, monthly gives 1 + 2/12, about 1.1667. A null date throws
        /// ArgumentNullException.
        /// </summary>
        private static float GetCombinedOffset(AM.CalendarData.DateDetail date, int timeBucketsInOneYear) {
            if (date == null) {
                throw new ArgumentNullException("date");
            }
            float timePeriodLength = 1.0f / timeBucketsInOneYear;
            return date.YearOffset + (date.FiscalPeriod - 1) * timePeriodLength;
        }
    }
}
