/*
 * Stores one sheet result per key, each built from a value result plus extra messages, and counts
 * the failed ones so success can be judged over all keys.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class ReportResult
    {
        private readonly Dictionary<Guid, ReportSheetResult> results = new Dictionary<Guid, ReportSheetResult>();

        private int failedCount;

        /// <summary>
        /// True when at least one stored result succeeded: with three results and three failures
        /// this is false, with two failures true; with no results 0 equals 0, so it is false.
        /// </summary>
        public bool Succeeded => failedCount != results.Count;

        public IEnumerable<ReportMessage> Messages => results.SelectMany((r) => r.Value.GetMessages());

        public bool IsEmpty => this.results.Count == 0;

        public IEnumerable<Guid> ResultKeys => this.results.Keys;

        public ReportSheetResult GetResult(Guid resultKey)
        {
            this.results.TryGetValue(resultKey, out ReportSheetResult result);
            return result;
        }

        public void AddResult(Guid resultKey, ReportValueResult result, IEnumerable<ReportMessage> additionalMessages)
        {
            if (result is null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            // Duplicate keys throw before anything changes, so failedCount and results stay in
            // step.
            if (this.results.ContainsKey(resultKey))
            {
                throw new ArgumentException("A result already exists for the specified key.", nameof(resultKey));
            }

            var sheetResult = new ReportSheetResult(resultKey, result);
            sheetResult.AddMessages(additionalMessages);

            this.results.Add(resultKey, sheetResult);

            // Counted only after the add, so every counted failure has a stored entry.
            if (!result.Success)
            {
                this.failedCount++;
            }
        }
    }
}
