using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Contains the result from a report sheet value request.
    /// </summary>
    public class ReportSheetResult
    {
        /// <summary>
        /// Messages are keyed by cell address. Row-level messages use column 0 and column-level
        /// messages use row 0, which is how HasError looks them up.
        /// </summary>
        private Dictionary<CellAddress, List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage>> messages =
            new Dictionary<CellAddress, List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage>>();
        internal ReportSheetResult(Guid resultKey, ReportValueResult valueResult)
        {
            ValueResult = valueResult;
            ResultKey = resultKey;
            // Each incoming message is tagged with this result's key, so messages from different
            // sheet results can be told apart.
            this.AddMessages(valueResult.Messages.Select(m => new ElvaVio.OfficeConnect.Reporting.Common.ReportMessage(m, resultKey)));
        }

        /// <summary>
        /// Get the ValueResult from the report.
        /// </summary>
        public ReportValueResult ValueResult { get; }
        /// <summary>
        /// Get the key that uniquely identifies a sheet value recult.
        /// </summary>
        public Guid ResultKey { get; }

        /// <summary>
        /// Checks if the sheet contains error message for a sheet address. It finds all error corresponding to
        /// Cell, Row and Column and based on the flag the result is output. When cellOnly flag is set, it searches
        /// only in the cell valuerequest cell coordinates. Otherwise, it searches all row, Column and cell level
        /// mesages. If cellOnly flag is not set, even if there are mesages on valuerequest cell, it still checks if
        /// there is error returned in row and column metadata query also if mesages.
        /// </summary>
        /// <param name="address">Value request cell address.</param>
        /// <param name="cellOnly">A value indicating if the whole report sheet needs to be checked.</param>
        /// <returns></returns>
        public bool HasError(CellAddress address, bool cellOnly)
        {
            // The lookup never creates an entry (addIfNeeded is false), so a null list means the
            // address has no messages, not an empty cell.
            List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> cellMessages = GetMessageList(address.Row, address.Column, false);
            bool hasError = cellMessages != null && cellMessages.Any(m => m.MessageType == ResultMessageType.Error);
            if (cellOnly)
            {
                return hasError;
            }

            // Checks short-circuit. The row list (column 0) is only read when the cell has no
            // error, and the column list (row 0) only when neither has one.
            if (!hasError)
            {
                List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> rowMessages = GetMessageList(address.Row, 0, false);
                hasError = rowMessages != null && rowMessages.Any(m => m.MessageType == ResultMessageType.Error);
            }
            if (!hasError)
            {
                List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> columnMessages = GetMessageList(0, address.Column, false);
                if (columnMessages == null)
                {
                    return false;
                }

                return columnMessages.Any(m => m.MessageType == ResultMessageType.Error);
            }
            // Reached only when the cell or row lookup already found an error.
            return true;
        }

        /// <summary>
        /// Checks if the sheet contains error message for a row. It finds all error corresponding to Row 
        /// level messages.
        /// </summary>
        /// <param name="row">Value request row address.</param>
        /// <returns></returns>
        public bool HasError(int row)
        {
            // Row-level messages are stored under column 0, so only those are checked here, not
            // messages on individual cells of the row.
            List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> rowMessages = GetMessageList(row, 0, false);
            if (rowMessages == null)
            {
                return false;
            }

            return rowMessages.Any(m => m.MessageType == ResultMessageType.Error);
        }

        /// <summary>
        /// Get all messages for the sheet.
        /// </summary>
        public IEnumerable<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> GetMessages()
        {
            // Order follows dictionary enumeration, not sheet position.
            return this.messages.Values.SelectMany(m => m);
        }
        /// <summary>
        /// Get all messages for the given address.
        /// </summary>
        /// <param name="row">The row number.</param>
        /// <param name="column">The column number.</param>
        /// <returns>A list of messages associated with the given address.</returns>
        public IEnumerable<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> GetMessages(int row, int column)
        {
            IEnumerable<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> messages = GetMessageList(row, column, false);
            // Returns the stored list itself when present. Callers that cast it back to a list
            // could change the stored messages.
            return messages ?? Enumerable.Empty<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage>();
        }

        /// <summary>
        /// Adds a message to the report sheet result.
        /// </summary>
        /// <param name="message">The ReportMessage to add.</param>
        internal void AddMessage(ElvaVio.OfficeConnect.Reporting.Common.ReportMessage message)
        {
            // Creates the address entry on first use, so the returned list is never null.
            List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> addMessages = GetMessageList(message.Row, message.Column, true);
            addMessages.Add(message);
        }

        /// <summary>
        /// Adds multiple messages to the report sheet result.
        /// </summary>
        /// <param name="messages">An IEnumerables of report messages to be added.</param>
        internal void AddMessages(IEnumerable<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> messages)
        {
            if (messages == null)
            {
                return;
            }

            // (-1, -1) is a sentinel that never equals a real address, so the first message always
            // fetches its list.
            CellAddress lastAddress = new CellAddress(-1, -1);
            List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> cellMessages = null;
            foreach (ElvaVio.OfficeConnect.Reporting.Common.ReportMessage message in messages)
            {
                ElvaVio.OfficeConnect.Reporting.Common.ReportMessage adjustedMessage = message;
                var address = new CellAddress(message.Row, message.Column);
                // A message with no address of its own is moved to the address carried by its
                // LocationTag. It is rebuilt with the tag's sheet key and coordinates, so it is
                // stored and later read under that cell.
                if (address.IsEmpty)
                {
                    if (message.Tag is LocationTag locationTag)
                    {
                        address = locationTag.Address;
                        adjustedMessage = new ElvaVio.OfficeConnect.Reporting.Common.ReportMessage(message.Message, message.MessageType, locationTag.SheetKey, locationTag.Address.Row, locationTag.Address.Column);
                    }
                }

                // Consecutive messages for the same address reuse the list from the previous one.
                // This saves lookups when input is grouped by cell, and still works when it is
                // not, at the cost of one lookup per change.
                if (address != lastAddress)
                {
                    lastAddress = address;
                    // The key comes from adjustedMessage, so a tag-relocated message lands at the
                    // tag's address.
                    cellMessages = GetMessageList(adjustedMessage.Row, adjustedMessage.Column, true);
                }
                cellMessages.Add(adjustedMessage);
            }
        }

        /// <summary>
        /// Gets the collection of messages for a given address.
        /// </summary>
        /// <param name="row">The row number for the address.</param>
        /// <param name="column">The column number for the address.</param>
        /// <param name="addIfNeeded">A value indicating whether to add a new messages collection to messages if the address is not present.</param>
        /// <returns>A list of ReportMessages for the given address.</returns>
        private List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> GetMessageList(int row, int column, bool addIfNeeded)
        {
            List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage> cellMessages;
            CellAddress address = new CellAddress(row, column);
            if (!this.messages.TryGetValue(address, out cellMessages))
            {
                if (addIfNeeded)
                {
                    cellMessages = new List<ElvaVio.OfficeConnect.Reporting.Common.ReportMessage>();
                    this.messages[address] = cellMessages;
                }
            }
            return cellMessages;
        }
    }
}
