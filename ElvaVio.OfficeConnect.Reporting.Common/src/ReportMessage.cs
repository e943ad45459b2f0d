using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// A ResultMessage that contains specific information about Retrieve, Save and Layout operations.
    /// </summary>
    public class ReportMessage : DocumentMessage<Guid>
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the ReportMessage class
        /// without a valid SheetKey.
        /// </summary>
        /// <param name="message">The underlying result message.</param>
        public ReportMessage(ResultMessage message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ReportMessage class
        /// with a given SheetKey.
        /// </summary>
        /// <param name="message">The underlying result message.</param>
        /// <param name="sheetKey">The sheet associated with the result message.</param>
        public ReportMessage(ResultMessage message, Guid sheetKey) : base(message, sheetKey)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ReportMessage class
        /// without a sheet name specified.
        /// </summary>
        /// <param name="message">The message as it would appear in the messages pane.</param>
        /// <param name="type">The type of message.</param>
        /// <param name="sheetKey">The sheet associated with the result message.</param>
        /// <param name="row">The row corresponding with the result message.</param>
        /// <param name="column">The column corresponding with the result message.</param>
        public ReportMessage(string message, ResultMessageType type, Guid sheetKey, int row, int column) :
            base(message, type, sheetKey, row, column)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ReportMessage class
        /// specifying the sheet name.
        /// </summary>
        /// <param name="message">The message as it would appear in the messages pane.</param>
        /// <param name="type">The type of message.</param>
        /// <param name="sheetKey">The sheet associated with the result message.</param>
        /// <param name="sheetName">The name of the sheet associated with the result message.</param>
        /// <param name="row">The row corresponding with the result message.</param>
        /// <param name="column">The column corresponding with the result message.</param>
        public ReportMessage(string message, ResultMessageType type, Guid sheetKey, string sheetName, int row, int column) :
            base(message, type, sheetKey, sheetName, row, column)
        {
        }
        #endregion Public Constructors
    }
}
