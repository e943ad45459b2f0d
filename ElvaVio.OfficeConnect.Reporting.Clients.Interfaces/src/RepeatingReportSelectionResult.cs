/*
 * Outcome of a repeating report selection. It is either the shared Failed instance, or a
 * successful result that carries a required name format and identity list plus a refresh flag.
 */
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class RepeatingReportSelectionResult
    {
        public bool IsSuccessful { get; }

        public RepeatingReportNameFormat RepeatingReportNameFormat { get; }
        public IEnumerable<ReportElementIdentity> SelectedIdentities { get; }
        public bool ShouldRefreshReports { get; }
        /// <summary>
        /// Created once and shared; its name format and identities are null, so read them only when
        /// IsSuccessful is true.
        /// </summary>
        public static RepeatingReportSelectionResult Failed { get; } = new RepeatingReportSelectionResult(false);

        /// <summary>
        /// Private, so the only way to get a failed result is through Failed.
        /// </summary>
        private RepeatingReportSelectionResult(bool isSuccessful)
        {
            IsSuccessful = isSuccessful;
        }

        /// <summary>
        /// Always successful; chains to the private constructor with true and then rejects null
        /// arguments.
        /// </summary>
        public RepeatingReportSelectionResult(RepeatingReportNameFormat repeatingReportNameFormat, IEnumerable<ReportElementIdentity> selectedIdentities, bool shouldRefreshReports) 
            : this(true)
        {
            RepeatingReportNameFormat = repeatingReportNameFormat ?? throw new ArgumentNullException(nameof(repeatingReportNameFormat));
            SelectedIdentities = selectedIdentities ?? throw new ArgumentNullException(nameof(selectedIdentities));
            ShouldRefreshReports = shouldRefreshReports;
        }
    }
}
