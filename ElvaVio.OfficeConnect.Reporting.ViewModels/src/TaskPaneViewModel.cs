/*
 * Coordinates the reporting task pane. It builds four child view models, subscribes to
 * data-session and element-service events, and starts loading elements in the background as soon
 * as it is constructed. Elements come either from the session's last retrieved result, applied
 * directly, or from the element service, whose results arrive through
 * Session_ElementResultCompleted. Switching the data instance from the drop-down goes through
 * SetDataInstance, which reverts the session when access fails. HasInitialLoadCompleted, guarded
 * by syncLock, makes the first finished load raise InitialLoadCompleted and reload the selection
 * definition and filters. CleanUp must be called to detach the event handlers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;
using ElementResultCompletedEventArgs = ElvaVio.OfficeConnect.Reporting.Controller.ElementResultCompletedEventArgs;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class TaskPaneViewModel : INotifyPropertyChanged
    {
        private int selectedTabIndex;
        /// <summary>
        /// Backing field for TabsEnabled. Instance switching sets it to false, and it is set back
        /// to true when elements finish loading or a switch is reverted.
        /// </summary>
        private bool tabsEnalbed;
        /// <summary>
        /// False until the first result arrives through Session_ElementResultCompleted, and set
        /// back to false before each instance switch. This makes the first tree built for a new
        /// instance start fresh, while later rebuilds for the same instance restore the tree state.
        /// </summary>
        private bool restoreTreeState;
        private string statusText;
        private string documentLastUpdatedMessage;
        private bool filtersVisible = true;
        private bool selectionDefinitionVisible = true;
        private bool isInstanceSwitchingEnabled = true;
        private Sheet activeSheet;
        /// <summary>
        /// True only while a cached result is being applied on the background task. A fetch through
        /// the service is tracked by the service itself instead.
        /// </summary>
        private bool isUpdatingElements;
        private readonly IGetElementsService updateElementsService;
        private readonly Identity workbookIdentity;
        private readonly TaskPaneVisibilityHelper taskPaneVisibilityHelper;
        private readonly DataSession dataSession;
        /// <summary>
        /// Makes the check and set of HasInitialLoadCompleted in OnElementsLoaded atomic. That
        /// method is reached both from the background task and from session events, which may run
        /// on different threads.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Every event starts with an empty handler, so each one can be raised without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event EventHandler<DataInstanceEventArgs> DataInstanceChanged = delegate { };
        public event EventHandler InitialLoadCompleted = delegate { };
        public event EventHandler<GetElementsErrorEventArgs> Error = delegate { };
        public event EventHandler UpdatingElementsChanged = delegate { };
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public virtual ReportElementsViewModel ReportElementsViewModel { get; }
        public ReportFiltersViewModel ReportFiltersViewModel { get; }
        public SelectionDefinitionViewModel SelectionDefinitionViewModel { get; }
        public InstanceTreeViewModel<DataInstance> InstanceDropDownViewModel { get; }

        public bool IsVisible { get; set; } = true;

        public bool TabsEnabled
        {
            get { return this.tabsEnalbed; }
            set
            {
                this.tabsEnalbed = value;
                OnPropertyChanged(nameof(this.TabsEnabled));
            }
        }

        /// <summary>
        /// Computed rather than stored, so no setter raises a change for it.
        /// OnUpdatingElementsChanged must be called whenever either source may have changed.
        /// </summary>
        public bool IsUpdatingElements => isUpdatingElements || updateElementsService.IsGettingElements(workbookIdentity);

        public bool FiltersVisible
        {
            get { return filtersVisible; }
            // Always notifies, even when the value is unchanged. Showing the filters also selects
            // their tab, and hiding them moves to the Elements tab only if the Filters tab was the
            // one selected.
            set
            {
                this.filtersVisible = value;

                if (filtersVisible)
                {
                    this.SelectedTab = TaskPaneTab.Filters;
                }
                else if (this.SelectedTab == TaskPaneTab.Filters)
                {
                    this.SelectedTab = TaskPaneTab.Elements;
                }

                OnPropertyChanged(nameof(FiltersVisible));
            }
        }

        public bool SelectionDefinitionVisible
        {
            get { return selectionDefinitionVisible; }
            // Same tab rule as FiltersVisible, applied to the selection-definition tab.
            set
            {
                this.selectionDefinitionVisible = value;

                if (selectionDefinitionVisible)
                {
                    this.SelectedTab = TaskPaneTab.SelectionDefinition;
                }
                else if (this.SelectedTab == TaskPaneTab.SelectionDefinition)
                {
                    this.SelectedTab = TaskPaneTab.Elements;
                }

                OnPropertyChanged(nameof(SelectionDefinitionVisible));
            }
        }

        public bool IsInstanceSwitchingEnabled
        {
            get
            {
                return isInstanceSwitchingEnabled;
            }
            // Private, and only LockDataInstance sets it (to false), so once locked the instance
            // cannot be switched again. The drop-down's IsEnabled is kept in step so the user
            // cannot pick an instance that SetDataInstance would reject.
            private set
            {
                if (isInstanceSwitchingEnabled != value)
                {
                    isInstanceSwitchingEnabled = value;
                    this.InstanceDropDownViewModel.IsEnabled = value;
                    OnPropertyChanged(nameof(IsInstanceSwitchingEnabled));
                }
            }
        }

        public string StatusText
        {
            get
            {
                return statusText;
            }
            private set
            {
                // True when the current text is null or differs ordinally. For example, the first
                // ClearStatus changes null to an empty string and notifies, while a second
                // ClearStatus finds both empty and does nothing.
                if (statusText?.Equals(value, StringComparison.Ordinal) != true)
                {
                    statusText = value;
                    OnPropertyChanged(nameof(StatusText));
                }
            }
        }

        public string DocumentLastUpdatedMessage
        {
            get
            {
                return documentLastUpdatedMessage;
            }
            private set
            {
                if (documentLastUpdatedMessage?.Equals(value, StringComparison.Ordinal) != true)
                {
                    documentLastUpdatedMessage = value;
                    OnPropertyChanged(nameof(DocumentLastUpdatedMessage));
                }
            }
        }

        public TaskPaneTab SelectedTab
        {
            get
            {
                // A plain cast with no range check, so an index with no matching enum member
                // yields an unnamed TaskPaneTab value.
                return (TaskPaneTab)this.SelectedTabIndex;
            }
            set
            {
                this.SelectedTabIndex = (int)value;
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }
            set
            {
                // Both names are raised because SelectedTab is derived from the index and has no
                // backing field of its own.
                this.selectedTabIndex = value;
                OnPropertyChanged(nameof(this.SelectedTabIndex));
                OnPropertyChanged(nameof(this.SelectedTab));
            }
        }

        /// <summary>
        /// False when no instance is selected in the drop-down.
        /// </summary>
        public bool AreElementsSecured => this.InstanceDropDownViewModel.SelectedInstance?.AreElementsSecured ?? false;

        public Sheet ActiveSheet
        {
            get => this.activeSheet;
            private set
            {
                this.activeSheet = value;
                OnPropertyChanged(nameof(this.ActiveSheet));
            }
        }

        public ICommand SwitchToPlanningCommand { get; } = new SwitchToPlanningCommand();

        /// <summary>
        /// Reset to false whenever the drop-down selection changes, so the next completed load
        /// counts as an initial load again.
        /// </summary>
        public bool HasInitialLoadCompleted { get; private set; }

        public TaskPaneViewModel(
            DataSession dataSession,
            Identity workbookIdentity,
            ITreeActionsManager treeActionsManager,
            ITreeManager<ITreeItem> treeProvider,
            IReportCriteriaService sheetCriteriaService,
            ILocationDefinitionFacade locationDefinitionFacade,
            IGetElementsService updateElementsService,
            IElementSelectionClient elementSelectionClient,
            ProductFeatures supportedFeatures)
        {
            // Validates every dependency before anything is built, so a failing constructor never
            // leaves event handlers attached. supportedFeatures is the only argument that is not
            // checked.
            if (treeActionsManager == null)
            {
                throw new ArgumentNullException(nameof(treeActionsManager));
            }
            if (treeProvider == null)
            {
                throw new ArgumentNullException(nameof(treeProvider));
            }
            if (sheetCriteriaService == null)
            {
                throw new ArgumentNullException(nameof(sheetCriteriaService));
            }
            if (locationDefinitionFacade == null)
            {
                throw new ArgumentNullException(nameof(locationDefinitionFacade));
            }
            if (elementSelectionClient == null)
            {
                throw new ArgumentNullException(nameof(elementSelectionClient));
            }

            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.workbookIdentity = workbookIdentity ?? throw new ArgumentNullException(nameof(workbookIdentity));
            this.updateElementsService = updateElementsService ?? throw new ArgumentNullException(nameof(updateElementsService));

            // The child view models must exist before AddEventHandlers, because that method
            // subscribes to the drop-down's selection event.
            this.InstanceDropDownViewModel = new InstanceTreeViewModel<DataInstance>(this.dataSession.GetInstances(), this.dataSession.DataInstance);
            this.ReportElementsViewModel = new ReportElementsViewModel(treeActionsManager, treeProvider, supportedFeatures);
            this.ReportFiltersViewModel = new ReportFiltersViewModel(sheetCriteriaService, elementSelectionClient);
            this.SelectionDefinitionViewModel = new SelectionDefinitionViewModel(locationDefinitionFacade);
            this.taskPaneVisibilityHelper = new TaskPaneVisibilityHelper(SheetType.Reporting, TaskPaneType.Reporting, SheetType.Planning);

            AddEventHandlers();
            ClearStatus();

            // Started last, after the handlers are attached and the status is cleared, so events
            // raised during the load are received and the status text starts out empty rather than
            // null.
            GetElementsInBackground();
        }

        private void GetElementsInBackground(Action<Task> callBack = null)
        {
            // Runs on a thread-pool thread, so the property-change and event raises inside it
            // happen off the UI thread.
            var getTask = Task.Run(async () =>
            {
                // A non-null last-retrieved result is applied straight to the element tree.
                // Otherwise the service is asked to fetch elements, and its results are handled by
                // the session event handlers.
                var reportElementsResult = this.dataSession.GetElements(GetElementsOption.LastRetrieved);
                if (reportElementsResult != null)
                {
                    this.isUpdatingElements = true;
                    this.OnUpdatingElementsChanged();

                    try
                    {
                        // Passes the current restoreTreeState. This is false both on first
                        // construction and right after an instance switch.
                        this.ReportElementsViewModel.UpdateElements(restoreTreeState, new ElementTreeBuildInfo(reportElementsResult, this.dataSession.CalendarManager));
                        this.OnElementsLoaded();
                    }
                    finally
                    {
                        // In the finally block so the tabs are re-enabled and the flag is cleared
                        // even if building the tree throws. The exception still faults the task
                        // and is logged by the continuation below.
                        TabsEnabled = true;
                        this.isUpdatingElements = false;
                        this.OnUpdatingElementsChanged();
                    }
                }
                else
                {
                    // A fresh key pairs the start and completion timing events of this fetch. No
                    // isUpdatingElements flag is set here because IsUpdatingElements also asks the
                    // service.
                    var operationKey = Guid.NewGuid().ToString();
                    this.OnUpdatingElementsChanged();
                    TimingEventSource.Log.EventStarted(EventType.GetElementsFromDb, operationKey);
                    await this.updateElementsService.GetElements(workbookIdentity, this.dataSession).ConfigureAwait(false);
                    TimingEventSource.Log.EventCompleted(EventType.GetElementsFromDb, operationKey);
                }
            });

            // Both continuations run whatever the outcome of the task. The optional callback
            // inspects the fault itself, and the second continuation logs any AggregateException.
            if (callBack != null)
            {
                getTask.ContinueWith(callBack);
            }
            getTask.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Logger.LogException(t.Exception, "Exception getting elements in the background.");
                }
            });
        }

        private void SetDataInstance(InstanceChangedEventArgs<DataInstance> instanceChangedEventArgs)
        {
            if (instanceChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(instanceChangedEventArgs));
            }
            // SelectedInstanceChanged checks the lock before calling, so this throw only guards
            // against other callers.
            if (!this.IsInstanceSwitchingEnabled)
            {
                throw new InvalidOperationException("The data instance should not be changed on the instance is locked.");
            }

            var previousInstance = this.dataSession.DataInstance;
            TabsEnabled = false;
            // The new instance is set on the session first, so the cache lookup and CheckSession
            // below apply to it. Every failure path restores previousInstance.
            this.dataSession.DataInstance = instanceChangedEventArgs.NewInstance;
            // The session is only checked when nothing is cached for the new instance. A failed
            // check cancels the switch at once, reverts the instance and re-enables the tabs.
            if (this.dataSession.GetElements(GetElementsOption.LastRetrieved) == null)
            {
                if (!this.dataSession.CheckSession())
                {
                    instanceChangedEventArgs.IsCanceled = true;
                    this.dataSession.DataInstance = previousInstance;
                    TabsEnabled = true;
                    return;
                }
            }

            this.restoreTreeState = false;
            this.GetElementsInBackground(t =>
            {
                // Runs after the background load finishes. Success announces the new instance; a
                // fault whose first flattened inner exception is an ElementAccessException cancels
                // and reverts the switch. Any other fault leaves the new instance selected and is
                // only logged.
                if (t.Exception == null)
                {
                    this.DataInstanceChanged(this, new DataInstanceEventArgs(instanceChangedEventArgs.NewInstance));
                }
                else
                {
                    if (t.Exception.Flatten().InnerException is ElementAccessException)
                    {
                        instanceChangedEventArgs.IsCanceled = true;
                        this.dataSession.DataInstance = previousInstance;
                        TabsEnabled = true;
                    }
                }
            });
        }

        public void LockDataInstance()
        {
            this.IsInstanceSwitchingEnabled = false;
        }

        public void SetActiveSheet(Sheet sheet)
        {
            // Gives the timing events a label when there is no sheet, so the start and completion
            // calls still share a key.
            var sheetName = sheet != null ? sheet.Id.ToString() : "non reporting sheet";
            TimingEventSource.Log.EventStarted(EventType.SetActiveSheet, sheetName);

            // The sheet is stored before the reloads, because ReloadStatus reads the active sheet.
            this.ActiveSheet = sheet;
            this.ReloadStatus();

            TimingEventSource.Log.SubEventStarted(EventType.SetActiveSheet, EventType.ReloadSelectionDefinition, sheetName);
            this.ReloadSelectionDefinition();
            TimingEventSource.Log.SubEventCompleted(EventType.SetActiveSheet, EventType.ReloadSelectionDefinition, sheetName);

            TimingEventSource.Log.SubEventStarted(EventType.SetActiveSheet, EventType.ReloadFilters, sheetName);
            this.ReloadFilters();
            TimingEventSource.Log.SubEventCompleted(EventType.SetActiveSheet, EventType.ReloadFilters, sheetName);

            // Need to invalidate the commands since setting the active sheet doesn't raise the active sheet changed event
            CommandManager.InvalidateRequerySuggested();

            TimingEventSource.Log.EventCompleted(EventType.SetActiveSheet, sheetName);
        }

        public void ReloadStatus()
        {
            // A null sheet, or a sheet without a ReportSheetDefinition, clears both status texts.
            var reportSheetDefinition = this.activeSheet?.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDefinition != null)
            {
                SetStatus(reportSheetDefinition.HasChanges, reportSheetDefinition.LastRefreshTime);
            }
            else
            {
                ClearStatus();
            }
        }

        public void ReloadSelectionDefinition()
        {
            TimingEventSource.Log.SubEventStarted(EventType.ReloadSelectionDefinition, EventType.GetReportDefinitionTree, string.Empty);
            this.SelectionDefinitionViewModel.Reload();
            TimingEventSource.Log.SubEventCompleted(EventType.ReloadSelectionDefinition, EventType.GetReportDefinitionTree, string.Empty);
        }

        public void ReloadFilters()
        {
            this.ReportFiltersViewModel.Reload();
        }

        public void CleanUp()
        {
            // The handlers are detached before the element view model is cleaned up, so no session
            // event can rebuild a tree that is being torn down.
            DisconnectEventHandlers();
            this.ReportElementsViewModel.CleanUp();
        }

        public VisibilityAction GetVisibilityAction(SheetType sheetType, TaskPaneType taskPaneType, bool currentTaskPaneVisible)
        {
            return taskPaneVisibilityHelper.GetVisibilityAction(sheetType, taskPaneType, currentTaskPaneVisible);
        }

        public bool CanChangeVisibility(SheetType sheetType, TaskPaneType taskPaneType)
        {
            return taskPaneVisibilityHelper.CanChangeVisibility(sheetType, taskPaneType);
        }

        private void ClearStatus()
        {
            this.StatusText = string.Empty;
            this.DocumentLastUpdatedMessage = string.Empty;
        }

        /// <summary>
        /// The empty default handler means PropertyChanged is never null here, so in practice only
        /// an empty name is skipped.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void InstanceDropDownViewModel_SelectedInstanceChanged(object sender, InstanceChangedEventArgs<DataInstance> e)
        {
            // Resets the initial-load flag so the load for the newly selected instance raises
            // InitialLoadCompleted and reloads the selection definition and filters again.
            // AreElementsSecured is raised because it depends on the selected instance.
            this.HasInitialLoadCompleted = false;
            OnPropertyChanged(nameof(this.AreElementsSecured));
            if (this.IsInstanceSwitchingEnabled)
            {
                this.SetDataInstance(e);
            }
        }

        private void SetStatus(bool hasChanges, DateTime refreshTime)
        {
            // For example, hasChanges set to true gives the not-current label. ToLocalTime leaves
            // a Local-kind value as it is and treats any other value as UTC before converting it.
            // The zone shown is always the local standard-time name.
            this.StatusText = hasChanges ? Resources.LabelTextNotCurrent : Resources.LabelTextCurrent;

            // MinValue means never refreshed; otherwise the local date and time are shown in the
            // current culture, with the local time zone.
            this.DocumentLastUpdatedMessage = (refreshTime == DateTime.MinValue) ? Resources.LabelTextBookNotRefreshed :
            string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.LabelTextSheetRefreshTime, refreshTime.ToLocalTime().ToShortDateString(), refreshTime.ToLocalTime().ToShortTimeString(), TimeZoneInfo.Local.StandardName);
        }

        /// <summary>
        /// Must remove exactly the handlers that AddEventHandlers adds, or the session and service
        /// keep this view model alive and keep calling it.
        /// </summary>
        private void DisconnectEventHandlers()
        {
            this.InstanceDropDownViewModel.SelectedInstanceChanged -= this.InstanceDropDownViewModel_SelectedInstanceChanged;
            this.dataSession.DataInstanceChanging -= this.SessionDataInstanceChanged;
            this.dataSession.GetElementsStarted -= this.Session_GetElementsStarted;
            this.dataSession.ElementResultCompleted -= this.Session_ElementResultCompleted;
            this.updateElementsService.Canceled -= this.UpdateElementsCanceled;
            this.updateElementsService.OnError -= this.UpdateElementsError;
        }

        private void AddEventHandlers()
        {
            this.InstanceDropDownViewModel.SelectedInstanceChanged += this.InstanceDropDownViewModel_SelectedInstanceChanged;
            this.dataSession.DataInstanceChanging += this.SessionDataInstanceChanged;
            this.dataSession.GetElementsStarted += this.Session_GetElementsStarted;
            this.dataSession.ElementResultCompleted += this.Session_ElementResultCompleted;
            this.updateElementsService.Canceled += this.UpdateElementsCanceled;
            this.updateElementsService.OnError += this.UpdateElementsError;
        }

        private void SessionDataInstanceChanged(object sender, InstanceChangedEventArgs<DataInstance> e)
        {
            // Keeps the drop-down in step when the session's instance is changed from elsewhere,
            // matching by Id and assuming NewInstance is not null.
            this.InstanceDropDownViewModel.SetSelectedItem(e.NewInstance.Id);
        }

        private void UpdateElementsError(object sender, GetElementsErrorEventArgs e)
        {
            // Errors for an instance that is no longer current are ignored, so a stale failure
            // after a switch does not reach Error subscribers.
            if (e.DataInstance.Equals(this.dataSession.DataInstance))
            {
                OnUpdatingElementsChanged();
                Error(this, e);
            }
        }

        private void UpdateElementsCanceled(object sender, GetElementsCanceledEventArgs e)
        {
            if (e.DataInstance.Equals(this.dataSession.DataInstance))
            {
                OnUpdatingElementsChanged();
            }
        }

        private void Session_ElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            if (e.Instance.Equals(this.dataSession.DataInstance))
            {
                // The tree is rebuilt unless the result is definitive with no changes and a tree
                // is already present. For example, a definitive unchanged result with a populated
                // tree skips the rebuild, while any non-definitive result rebuilds. A null result
                // clears the element view model instead.
                if ((e.IsDefinitiveResult && !e.HasChanges) == false ||
                    this.ReportElementsViewModel.ElementTree.IsNullOrEmpty())
                {
                    if (e.Result != null)
                    {
                        this.ReportElementsViewModel.UpdateElements(this.restoreTreeState, new ElementTreeBuildInfo(e.Result, this.dataSession.CalendarManager));
                    }
                    else
                    {
                        this.ReportElementsViewModel.CleanUp();
                    }
                    // Later results for the same instance restore the tree state, until the next
                    // switch resets this flag.
                    this.restoreTreeState = true;
                }

                // These run even when the rebuild is skipped, so the tabs re-open and listeners
                // re-read IsUpdatingElements after every result for the current instance.
                TabsEnabled = true;
                OnUpdatingElementsChanged();
                OnElementsLoaded();
            }
        }
        private void OnElementsLoaded()
        {
            lock (this.syncLock)
            {
                try
                {
                    // The flag is set before the event is raised and the views are reloaded, so a
                    // second completion, whether from another thread or re-entrant, does nothing
                    // until the flag is reset. Exceptions are logged and rethrown to the caller.
                    if (this.HasInitialLoadCompleted == false)
                    {
                        this.HasInitialLoadCompleted = true;
                        this.InitialLoadCompleted(this, EventArgs.Empty);
                        this.ReloadSelectionDefinition();
                        this.ReloadFilters();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    throw;
                }
            }
        }

        private void Session_GetElementsStarted(object sender, EventArgs e)
        {
            OnUpdatingElementsChanged();
        }

        /// <summary>
        /// IsUpdatingElements has no setter to raise its own change, so both the property
        /// notification and the dedicated event are raised here.
        /// </summary>
        private void OnUpdatingElementsChanged()
        {
            OnPropertyChanged(nameof(IsUpdatingElements));
            UpdatingElementsChanged(this, EventArgs.Empty);
        }
    }
}
