using System;
using System.Collections.Generic;

namespace CrossfireDesigner
{
    /// <summary>
    /// Subscribes the router's handlers to the Excel and monitor events and installs the report
    /// shortcuts (Ctrl+Shift+C, Ctrl+Shift+X, Ctrl+Shift+V) on the keyboard hook; RemoveHandlers
    /// undoes both.
    /// </summary>
    public sealed partial class ApplicationEventRouter : IDisposable
    {
        /// <summary>
        /// Pairs with RemoveHandlers. Calling it a second time without RemoveHandlers in between
        /// subscribes every handler twice and installs a second hook.
        /// </summary>
        public void AddHandlers()
        {
            this.application.NewWorkbook += this.OnNewWorkbook;
            this.application.WorkbookOpen += this.OnWorkbookOpen;
            this.application.WorkbookActivate += this.OnWorkbookActivate;
            this.application.WorkbookBeforeClose += this.OnWorkbookBeforeClose;
            this.application.WorkbookBeforeSave += this.OnWorkbookBeforeSave;
            this.application.WorkbookAfterSave += this.OnWorkbookAfterSave;
            this.application.SheetActivate += this.OnSheetActivate;
            this.application.SheetSelectionChange += this.OnSheetSelectionChange;
            this.application.WindowActivate += this.OnWindowActivate;
            // The monitors subscribe their own Excel events only while they have a handler, so
            // these subscriptions are what start them.
            this.workbookClosedMonitor.WorkbookAfterClose += this.WorkbookAfterClose;
            this.workbookProtectionStateMonitor.WorkbookEditableStateChanged += this.WorkbookEditableStateChanged;
            this.workbookProtectionStateMonitor.WorkbookProtectStructureChanged += this.WorkbookProtectStructureChanged;

            // The hook is one more step of the start: where it can't be installed, the error is
            // logged and Excel runs without the shortcuts.
            HandleException(delegate
            {
                // HandleException keeps a failed hook install from stopping AddHandlers. The Excel
                // events above are already subscribed by then.
                this.keyboardEvents = KeyboardHook.KeyboardEvents();
                this.keyboardEvents.OnCombination(new Dictionary<Combination, Func<bool>>
                {
                    { Combination.FromString("Control+Shift+C"), this.CopySelectedReport },
                    { Combination.FromString("Control+Shift+X"), this.CutSelectedReport },
                    { Combination.FromString("Control+Shift+V"), this.PasteSelectedReport },
                });
            });
        }

        /// <summary>
        /// The hook is disposed first, so no shortcut reaches the router while its events are being
        /// taken down.
        /// </summary>
        public void RemoveHandlers()
        {
            (this.keyboardEvents as IDisposable)?.Dispose();
            // The reference is cleared so that a second call does not dispose the same hook again.
            this.keyboardEvents = null;

            this.application.NewWorkbook -= this.OnNewWorkbook;
            this.application.WorkbookOpen -= this.OnWorkbookOpen;
            this.application.WorkbookActivate -= this.OnWorkbookActivate;
            this.application.WorkbookBeforeClose -= this.OnWorkbookBeforeClose;
            this.application.WorkbookBeforeSave -= this.OnWorkbookBeforeSave;
            this.application.WorkbookAfterSave -= this.OnWorkbookAfterSave;
            this.application.SheetActivate -= this.OnSheetActivate;
            this.application.SheetSelectionChange -= this.OnSheetSelectionChange;
            this.application.WindowActivate -= this.OnWindowActivate;
            // Removing the router's handler from a monitor can be its last one, and then the
            // monitor drops its own Excel subscriptions.
            this.workbookClosedMonitor.WorkbookAfterClose -= this.WorkbookAfterClose;
            this.workbookProtectionStateMonitor.WorkbookEditableStateChanged -= this.WorkbookEditableStateChanged;
            this.workbookProtectionStateMonitor.WorkbookProtectStructureChanged -= this.WorkbookProtectStructureChanged;
        }

        /// <summary>
        /// Dispose only unsubscribes; the application and the monitors stay owned by whoever passed
        /// them in.
        /// </summary>
        public void Dispose()
        {
            this.RemoveHandlers();
        }
    }
}
