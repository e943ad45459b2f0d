namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The refresh result of one sheet: the cell values to write and the messages of the sheet.
    /// Cell results and messages are added from parallel mapping, so both stores are concurrent.
    /// </summary>
    public class SheetResult
    {
        private readonly ConcurrentDictionary<CellAddress, CellResult> cellResults = new ConcurrentDictionary<CellAddress, CellResult>();
        private readonly ConcurrentQueue<ReportMessage> messages = new ConcurrentQueue<ReportMessage>();

        public SheetResult(Guid sheetId)
        {
            SheetId = sheetId;
        }

        public Guid SheetId { get; }

        public IEnumerable<CellResult> CellResults => this.cellResults.Values;

        public IEnumerable<ReportMessage> Messages => this.messages;

        /// <summary>
        /// False when the sheet has an error that is not tied to a single cell.
        /// </summary>
        public bool Success => !this.messages.Any(m => m.MessageType == ResultMessageType.Error && !m.IsCellMessage);

        public int MinRow => this.cellResults.Keys.Select(a => a.Row).DefaultIfEmpty().Min();

        public int MinColumn => this.cellResults.Keys.Select(a => a.Column).DefaultIfEmpty().Min();

        public int MaxRow => this.cellResults.Keys.Select(a => a.Row).DefaultIfEmpty().Max();

        public int MaxColumn => this.cellResults.Keys.Select(a => a.Column).DefaultIfEmpty().Max();

        /// <summary>
        /// Adds the value of a cell; a later result for the same address replaces the earlier one.
        /// </summary>
        public void AddCellResult(CellResult cellResult)
        {
            if (cellResult == null)
            {
                throw new ArgumentNullException(nameof(cellResult));
            }

            this.cellResults[cellResult.CellAddress] = cellResult;
        }

        public bool ContainsCellResultAtCellAddress(CellAddress cellAddress)
        {
            return this.cellResults.ContainsKey(cellAddress);
        }

        public void AddMessage(ReportMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            this.messages.Enqueue(message);
        }
    }
}
