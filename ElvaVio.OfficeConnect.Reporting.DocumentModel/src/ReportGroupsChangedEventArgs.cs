using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
    {
    /// <summary>
    /// An event object that contains information about report group change.
    /// </summary>
    public class ReportGroupsChangedEventArgs : DocumentChangedEventArgs
        {
        /// <summary>
        /// Gets the kind of report group change.
        /// </summary>
        public ReportGroupChangeType ReportGroupChangeType { get; }

        /// <summary>
        /// Creates a new instance of <see cref="ReportGroupsChangedEventArgs"/>.
        /// </summary> 
        /// <param name="document"></param>
        /// <param name="reportGroupChangeType"></param>
        public ReportGroupsChangedEventArgs(Document document, ReportGroupChangeType reportGroupChangeType)
            : base(document, DocumentChangeType.ReportGroupChanged)
            {
            // The change kind is fixed at construction; the base change type is always
            // ReportGroupChanged.
            this.ReportGroupChangeType = reportGroupChangeType;
            }

        /// <summary>
        /// Creates a new instance of <see cref="ReportGroupsChangedEventArgs"/>.
        /// </summary> 
        /// <param name="document"></param>
        /// <param name="sheets"></param>
        /// <param name="reportGroupChangeType"></param>
        public ReportGroupsChangedEventArgs(Document document, IEnumerable<Sheet> sheets, ReportGroupChangeType reportGroupChangeType)
            : base(document, sheets, DocumentChangeType.ReportGroupChanged)
            {
            // This overload also passes the affected sheets to the base arguments.
            this.ReportGroupChangeType = reportGroupChangeType;
            }
        }
    }
