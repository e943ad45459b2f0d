/*
 * Carries a report scope together with a set of report messages. The internal constructor limits
 * creation to the same assembly and rejects null for either value.
 */
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    public class UpdateHierarchiesResult {
        public ReportScope ReportScope { get; }
        public IEnumerable<ReportMessage> ReportMessages { get; }
        
        internal UpdateHierarchiesResult(ReportScope reportScope, IEnumerable<ReportMessage> reportMessages) {
            ReportScope = reportScope ?? throw new System.ArgumentNullException(nameof(reportScope));
            ReportMessages = reportMessages ?? throw new System.ArgumentNullException(nameof(reportMessages));
        }
    }
}
