namespace CrossfireDesigner
{
    /// <summary>
    /// The Excel events are subscribed while either public event has a handler, and unsubscribed
    /// when the last one is removed.
    /// </summary>
    partial class WorkbookProtectionStateMonitor
    {
        /// <summary>
        /// Only the first handler of either public event subscribes to Excel and the closed
        /// monitor.
        /// </summary>
        private void AddHandlers()
        {
            if (this.eventSubscriptionCount++ == 0)
            {
                this.application.WorkbookOpen += this.Application_WorkbookOpen;
                this.application.NewWorkbook += this.Application_NewWorkbook;
                this.application.WorkbookBeforeSave += this.Application_WorkbookBeforeSave;
                // Subscribing here raises the closed monitor's own count, which keeps its Excel
                // events subscribed while this monitor is active.
                this.workbookClosedMonitor.WorkbookAfterClose += this.WorkbookClosedMonitor_WorkbookAfterClose;
            }
        }

        private void RemoveHandlers()
        {
            if (this.eventSubscriptionCount > 0 && --this.eventSubscriptionCount == 0)
            {
                this.application.WorkbookOpen -= this.Application_WorkbookOpen;
                this.application.NewWorkbook -= this.Application_NewWorkbook;
                this.application.WorkbookBeforeSave -= this.Application_WorkbookBeforeSave;
                this.workbookClosedMonitor.WorkbookAfterClose -= this.WorkbookClosedMonitor_WorkbookAfterClose;
                // States are dropped because nothing would keep them current without the events.
                this.workbookProtectionStates.Clear();
            }
        }
    }
}
