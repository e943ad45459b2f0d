/*
 * Detects completed workbook closes in Excel by correlating three application events. BeforeClose
 * records a pending request holding the workbook's identity, document id and the open workbook
 * count. A later Deactivate may refresh that request or, if only one workbook is open, report it
 * as the last workbook. A later Activate reports the close only if the count has dropped, then
 * always discards the request, so a close cancelled after BeforeClose leaves the count unchanged
 * and is dropped without an event.
 */
using System;
using System.Runtime.InteropServices;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    partial class WorkbookClosedMonitor
    {
        private readonly object objectLock = new object(); // object instance for use in synchronization
        private readonly Excel.Application application;
        /// <summary>
        /// Null means no close is in progress; it is set in BeforeClose, refreshed on Deactivate,
        /// and cleared by Activate or by the last-workbook report.
        /// </summary>
        private CloseRequest pendingCloseRequest;
        private int eventSubscriptionCount;

        private event EventHandler<WorkbookAfterCloseEventArgs> WorkbookAfterCloseInternal;

        public WorkbookClosedMonitor(Excel.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }

        private void Application_WorkbookActivate(Excel.Workbook Wb)
        {
            int workbooksCount = this.application.Workbooks.Count;
            // A lifted comparison against a null request is false. Example: with three workbooks
            // open, closing one records 3; the next Activate sees 2 and raises the event, while a
            // cancelled close still sees 3 and raises nothing.
            if (workbooksCount < this.pendingCloseRequest?.WorkbooksCount)
            {
                this.OnWorkbookClosed(this.pendingCloseRequest.WorkbookAfterCloseEventArgs);
            }

            this.pendingCloseRequest = null;
        }

        private void Application_WorkbookDeactivate(Excel.Workbook Wb)
        {
            if (this.pendingCloseRequest != null)
            {
                int workbooksCount = this.application.Workbooks.Count;
                this.UpdatePendingCloseRequest(Wb, workbooksCount);
                // A count of one means the closing workbook is the only one, so no other workbook
                // can be activated afterwards and the report is made here.
                if (workbooksCount == 1)
                {
                    this.pendingCloseRequest.WorkbookAfterCloseEventArgs.IsLastWorkbook = true;
                    this.OnWorkbookClosed(this.pendingCloseRequest.WorkbookAfterCloseEventArgs);
                    this.pendingCloseRequest = null;
                }
            }
        }

        private void Application_WorkbookBeforeClose(Excel.Workbook Wb, ref bool Cancel)
        {
            // Closes already cancelled by an earlier handler are not recorded.
            if (!Cancel)
            {
                var workbookClient = new WorkbookClient(Wb);
                this.pendingCloseRequest = new CloseRequest(new WorkbookAfterCloseEventArgs(workbookClient.Identity, workbookClient.GetDocumentId()), this.application.Workbooks.Count);
            }
        }

        private void OnWorkbookClosed(WorkbookAfterCloseEventArgs e)
        {
            this.WorkbookAfterCloseInternal?.Invoke(this, e);
        }

        private void UpdatePendingCloseRequest(Excel.Workbook workbook, int workbooksCount)
        {
            if (this.pendingCloseRequest != null)
            {
                var workbookClient = new WorkbookClient(workbook);
                Guid documentId = workbookClient.GetDocumentId();
                // NOTE: The document id is more reliable than the workbook identity in this context,
                //       because we can easily get the full name (from the window title), but not the
                //       path or sheet name of the workbook early during closing.
                if (this.pendingCloseRequest.WorkbookAfterCloseEventArgs?.DocumentId != documentId
                    || this.pendingCloseRequest.WorkbooksCount < workbooksCount)
                {
                    // The request is replaced when the deactivated workbook is not the recorded
                    // one or more workbooks are open than recorded, so the count Activate compares
                    // against belongs to this workbook.
                    this.pendingCloseRequest = new CloseRequest(new WorkbookAfterCloseEventArgs(workbookClient.Identity, documentId), workbooksCount);
                }
            }
        }

        private class CloseRequest
        {
            public CloseRequest(WorkbookAfterCloseEventArgs workbookAfterCloseEventArgs, int workbooksCount)
            {
                this.WorkbookAfterCloseEventArgs = workbookAfterCloseEventArgs;
                this.WorkbooksCount = workbooksCount;
            }

            public WorkbookAfterCloseEventArgs WorkbookAfterCloseEventArgs { get; }
            public int WorkbooksCount { get; }
        }
    }
}
