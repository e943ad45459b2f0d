/*
 * Merges the messages of many UpgradeResult objects and reports whether any is an error, alongside
 * a flag DocumentUpgrader sets when a task ran.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    public class UpgradeResults
    {
        readonly List<ReportMessage> messages = new List<ReportMessage>();

        /// <summary>
        /// True when no message is an Error, so an empty result counts as successful.
        /// </summary>
        public bool Success
        {
            get
            {
                return
                    messages.All (
                        m => m.MessageType != ResultMessageType.Error);
            }
        }

        public bool WasUpgraded { get; set; }

        public IEnumerable<ReportMessage> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Copies the messages present at call time, so messages added to that result later are not
        /// seen here.
        /// </summary>
        internal void Add (UpgradeResult result)
        {
            messages.AddRange (result.Messages);
        }
    }
}
