/*
 * Collects the messages produced for one sheet cell during an upgrade. Each message is stamped
 * with the sheet key, row and column given at construction, and each one is logged.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    public class UpgradeResult
    {
        readonly List<ReportMessage> messages = new List<ReportMessage>();
        readonly int column;
        readonly int row;
        readonly Guid sheetKey;

        public UpgradeResult (Guid sheetKey, int row, int column)
        {
            this.sheetKey = sheetKey;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// Exposes the list itself, and UpgradeResults copies its current contents when the result
        /// is added.
        /// </summary>
        public IEnumerable<ReportMessage> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Null or empty text throws ArgumentException before anything is stored or logged, and the
        /// message type is kept as given.
        /// </summary>
        public void Add (string message, ResultMessageType messageType)
        {
            if (string.IsNullOrEmpty (message))
            {
                throw new ArgumentException ("Value can't be null or empty.", "message");
            }

            messages.Add (new ReportMessage (message, messageType, sheetKey, row, column));
            Logger.WriteInformation ("Sheet: {0}, Row: {1}, Column: {2}, Message: {3}",
                sheetKey, row, column, message);
        }
    }
}
