/*
 * Tracks, for each workbook identity, whether the workbook was editable and structure-protected
 * when opened or created, and on every save compares that snapshot with the workbook's current
 * state to raise change events. Entries are added on open and new-workbook events and removed when
 * the owned close monitor reports a completed close. Both events use custom accessors that change
 * the backing delegate and then call AddHandlers or RemoveHandlers under one lock.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    partial class WorkbookProtectionStateMonitor
    {
        private readonly object objectLock = new object(); // object instance for use in synchronization
        private readonly Excel.Application application;
        /// <summary>
        /// Adding a workbook whose identity is already present replaces its snapshot; workbooks
        /// with no entry are ignored on save.
        /// </summary>
        private readonly Dictionary<Identity, WorkbookProtectionState> workbookProtectionStates = new Dictionary<Identity, WorkbookProtectionState>();
        private readonly WorkbookClosedMonitor workbookClosedMonitor;
        private int eventSubscriptionCount;

        private event EventHandler<WorkbookEditableStateChangedEventArgs> WorkbookEditableStateChangedInternal;
        internal event EventHandler<WorkbookEditableStateChangedEventArgs> WorkbookEditableStateChanged
        {
            add
            {
                // Holding the lock keeps the delegate change and the following AddHandlers call
                // together when subscribers come and go on different threads.
                lock (this.objectLock)
                {
                    this.WorkbookEditableStateChangedInternal += value;
                    this.AddHandlers();
                }
            }

            remove
            {
                lock (this.objectLock)
                {
                    this.WorkbookEditableStateChangedInternal -= value;
                    this.RemoveHandlers();
                }
            }
        }

        private event EventHandler WorkbookProtectStructureChangedInternal;
        internal event EventHandler WorkbookProtectStructureChanged
        {
            add
            {
                lock (this.objectLock)
                {
                    this.WorkbookProtectStructureChangedInternal += value;
                    this.AddHandlers();
                }
            }

            remove
            {
                lock (this.objectLock)
                {
                    this.WorkbookProtectStructureChangedInternal -= value;
                    this.RemoveHandlers();
                }
            }
        }

        public WorkbookProtectionStateMonitor(Excel.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            // The close monitor watches the same application; its after-close reports drive
            // removal of entries from the dictionary.
            this.workbookClosedMonitor = new WorkbookClosedMonitor(this.application);
        }

        private void OnWorkbookEditableStateChanged(WorkbookEditableStateChangedEventArgs e)
        {
            this.WorkbookEditableStateChangedInternal?.Invoke(this, e);
        }

        private void OnWorkbookProtectStructureChanged()
        {
            // Subscribers receive null event arguments.
            this.WorkbookProtectStructureChangedInternal?.Invoke(this, null);
        }

        private void Application_WorkbookBeforeSave(Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            var workbookClient = new WorkbookClient(Wb);
            if (this.workbookProtectionStates.TryGetValue(workbookClient.Identity, out WorkbookProtectionState workbookProtectionState))
            {
                // The event is raised before the snapshot is updated, so if a handler throws, the
                // old value stays and the change is reported again on the next save.
                if (workbookProtectionState.IsEditable != workbookClient.IsEditable)
                {
                    this.OnWorkbookEditableStateChanged(new WorkbookEditableStateChangedEventArgs(workbookClient));
                    workbookProtectionState.IsEditable = workbookClient.IsEditable;
                }

                // Checked independently of the editable state, so one save can raise both events,
                // the editable one first.
                if (workbookProtectionState.IsStructureProtected != workbookClient.IsStructureProtected)
                {
                    this.OnWorkbookProtectStructureChanged();
                    workbookProtectionState.IsStructureProtected = workbookClient.IsStructureProtected;
                }
            }
        }

        private void WorkbookClosedMonitor_WorkbookAfterClose(object sender, WorkbookAfterCloseEventArgs e)
        {
            // Removing an identity that is not tracked does nothing.
            this.workbookProtectionStates.Remove(e.WorkbookIdentity);
        }

        private void Application_WorkbookOpen(Excel.Workbook Wb)
        {
            this.AddWorkbookState(Wb);
        }

        private void Application_NewWorkbook(Excel.Workbook Wb)
        {
            this.AddWorkbookState(Wb);
        }

        private void AddWorkbookState(Excel.Workbook Wb)
        {
            var workbookClient = new WorkbookClient(Wb);
            this.workbookProtectionStates[workbookClient.Identity] = new WorkbookProtectionState(
                isEditable: workbookClient.IsEditable,
                isStructureProtected: workbookClient.IsStructureProtected);
        }

        /// <summary>
        /// Mutable, so a save updates the snapshot in place without replacing the dictionary entry.
        /// </summary>
        private class WorkbookProtectionState
        {
            public WorkbookProtectionState(bool isEditable, bool isStructureProtected)
            {
                this.IsEditable = isEditable;
                this.IsStructureProtected = isStructureProtected;
            }

            public bool IsEditable { get; set; }
            public bool IsStructureProtected { get; set; }
        }
    }
}
