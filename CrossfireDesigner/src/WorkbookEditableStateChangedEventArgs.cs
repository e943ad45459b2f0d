/*
 * Carries the client of the workbook whose editable state changed; a null client is rejected at
 * construction.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace CrossfireDesigner
{
    class WorkbookEditableStateChangedEventArgs
    {
        public WorkbookEditableStateChangedEventArgs(IWorkbookClient WorkbookClient)
        {
            this.WorkbookClient = WorkbookClient ?? throw new ArgumentNullException(nameof(WorkbookClient));
        }

        public IWorkbookClient WorkbookClient { get; }
    }
}
