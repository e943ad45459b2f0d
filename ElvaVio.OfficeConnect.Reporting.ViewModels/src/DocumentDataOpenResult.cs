using System;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The outcome of opening the document data stored in a workbook: whether it succeeded, the
    /// messages collected on the way, and the opened document.
    /// </summary>
    public class DocumentDataOpenResult
    {
        public DocumentDataOpenResult(bool isSuccessful, IEnumerable<ReportMessage> messages)
        {
            this.IsSuccessful = isSuccessful;
            this.Messages = messages ?? throw new ArgumentNullException(nameof(messages));
        }

        public bool IsSuccessful { get; }

        public IEnumerable<ReportMessage> Messages { get; }

        public Document Document { get; set; }
    }
}
