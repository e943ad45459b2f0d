using System;

namespace CrossfireDesigner
{
    /// <summary>
    /// The public after-close event; the Excel events it is worked out from are subscribed while it
    /// has at least one handler.
    /// </summary>
    partial class WorkbookClosedMonitor
    {
        /// <summary>
        /// Adding or removing a handler and counting subscriptions happen together under the lock.
        /// </summary>
        internal event EventHandler<WorkbookAfterCloseEventArgs> WorkbookAfterClose
        {
            add
            {
                lock (this.objectLock)
                {
                    this.WorkbookAfterCloseInternal += value;
                    this.AddHandlers();
                }
            }

            remove
            {
                lock (this.objectLock)
                {
                    this.WorkbookAfterCloseInternal -= value;
                    this.RemoveHandlers();
                }
            }
        }

        private void AddHandlers()
        {
            // Only the first handler subscribes the Excel events.
            if (this.eventSubscriptionCount++ == 0)
            {
                this.application.WorkbookBeforeClose += this.Application_WorkbookBeforeClose;
                this.application.WorkbookDeactivate += this.Application_WorkbookDeactivate;
                this.application.WorkbookActivate += this.Application_WorkbookActivate;
            }
        }

        private void RemoveHandlers()
        {
            // The guard keeps the count from going below zero when removals outnumber additions.
            if (this.eventSubscriptionCount > 0 && --this.eventSubscriptionCount == 0)
            {
                this.application.WorkbookBeforeClose -= this.Application_WorkbookBeforeClose;
                this.application.WorkbookDeactivate -= this.Application_WorkbookDeactivate;
                this.application.WorkbookActivate -= this.Application_WorkbookActivate;
                // Cleared here so a close request from before unsubscribing is not reported after
                // a later subscribe.
                this.pendingCloseRequest = null;
            }
        }
    }
}
