/*
 * Collects the per-sheet results of a report refresh in a concurrent dictionary keyed by sheet id.
 * Code in the same assembly fetches or creates each sheet's result through GetOrAddSheetResult.
 * The public properties expose the stored sheets and all their messages as one flattened sequence.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.OfficeConnect.Reporting.Common;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public class ReportRefreshResult
    {
        /// <summary>
        /// The concurrent dictionary keeps lookups and additions from several threads consistent.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, SheetResult> sheetResults = new ConcurrentDictionary<Guid, SheetResult>();

        public bool Succeeded
        {
            get;
            set;
        }

        public IEnumerable<SheetResult> SheetResults
        {
            get
            {
                return this.sheetResults.Values;
            }
        }

        public IEnumerable<ReportMessage> Messages
        {
            get
            {
                // Messages are gathered from the current sheets each time the sequence is
                // enumerated, not when the property is read.
                return this.sheetResults.Values.SelectMany(s => s.Messages);
            }
        }

        internal SheetResult GetOrAddSheetResult(Guid sheetId)
        {
            // An empty Guid is rejected, so no sheet result is ever stored under the default key.
            if (sheetId == Guid.Empty)
            {
                throw new ArgumentException("Invalid sheet Id");
            }

            SheetResult sheetResult;

            if (!this.sheetResults.TryGetValue(sheetId, out sheetResult))
            {
                sheetResult = new SheetResult(sheetId);
                // Two threads can both miss and each build a SheetResult; GetOrAdd keeps the one
                // stored first and returns it to every caller.
                sheetResult = this.sheetResults.GetOrAdd(sheetId, sheetResult);
            }

            return sheetResult;
        }
    }
}
