/*
 * Builds and manages one elements task pane per Excel workbook. For each workbook container it
 * creates a TaskPaneViewModel over that workbook's data session, hosts it in a
 * TaskPaneHostControl, and stores it in ViewModels under the workbook identity. Tree selection
 * changes, tab changes and pane visibility changes all make the ribbon re-evaluate its buttons.
 * Dock position and size are read from SettingsProxy when a pane is styled and written back just
 * before it closes. When a pane's control is disposed, its handlers are detached and its view
 * model is cleaned up before the base class removes it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Properties;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ElementsTaskPaneContainerClient :
        TaskPaneContainerClient<TaskPaneViewModel, ISpreadsheetApplicationClient>
    {
        /// <summary>
        /// A stored width equal to this value means no width has been saved yet, so SetWidth
        /// computes a DPI-scaled default instead.
        /// </summary>
        private const int UninitializedSettingValue = 0;
        /// <summary>
        /// This width is unscaled; at a scale factor of 1.5, SetWidth sets (int)(320 * 1.5) = 480.
        /// </summary>
        private const float TaskPaneDefaultWidth = 320f;

        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetRibbonClient ribbonClient;
        private readonly GetElementsService updateElementsServiceManager;
        private readonly IFindReplaceClient findReplaceClient;
        /// <summary>
        /// This is null until SetApplicationViewModel is called. While it is null, new view models
        /// are given ProductFeatures.All.
        /// </summary>
        private IApplicationViewModel applicationViewModel;

        public override string Title
        {
            get { return Resources.ExcelTaskPaneTitle; }
        }

        public ElementsTaskPaneContainerClient(CustomTaskPaneCollection customTaskPanes,
            ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient,
            ISpreadsheetRibbonClient ribbonClient, GetElementsService updateElementsServiceManager,
            IFindReplaceClient findReplaceClient)
            : base(applicationClient, customTaskPanes)
        {
            this.applicationSession = applicationSession ??
                                      throw new ArgumentNullException(nameof(applicationSession));
            this.ribbonClient = ribbonClient ?? throw new ArgumentNullException(nameof(ribbonClient));
            this.updateElementsServiceManager = updateElementsServiceManager ??
                                                throw new ArgumentNullException(nameof(updateElementsServiceManager));
            this.findReplaceClient = findReplaceClient ??
                                     throw new ArgumentNullException(nameof(findReplaceClient));
        }

        public void SetApplicationViewModel(IApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException("applicationViewModel");
        }

        /// <summary>
        /// Only IWorkbookClient containers are accepted. Both handlers are attached before the host
        /// control is built. The view model is recorded in ViewModels inside the setup callback,
        /// after the TaskPaneHostControl exists.
        /// </summary>
        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            var workbookClient = containerClient as IWorkbookClient;
            if (workbookClient == null)
            {
                throw new ArgumentException(FormattableString.Invariant($"Value must be of type {typeof (IWorkbookClient)}"),
                    nameof(containerClient));
            }

            DataSession containerDataSession = applicationSession.GetDataSession(containerClient.Identity);
            // A new helper is created for each pane and passed to the location facade built in
            // GetTaskPaneViewmodel.
            var containerReportContentHelper = new ReportContentHelper(applicationSession, ApplicationClient);
            TaskPaneViewModel taskPaneViewModel = GetTaskPaneViewmodel(workbookClient, containerDataSession, containerReportContentHelper);
            // These subscriptions are undone in RemoveViewModel. Without that, the container would
            // keep receiving events from discarded view models.
            taskPaneViewModel.ReportElementsViewModel.TreeSelectionChangedEvent +=
                ReportElementsViewModel_TreeSelectionChangedEvent;
            taskPaneViewModel.PropertyChanged += TaskPaneViewModel_PropertyChanged;

            return GeneralUtility.SafeDisposableExecute(taskPaneControl =>
            {
                taskPaneControl.Dock = DockStyle.Fill;
                ViewModels[containerClient.Identity] = taskPaneViewModel;
            }, () => new TaskPaneHostControl(taskPaneViewModel));
        }

        /// <summary>
        /// The apply button's state depends on the current tree selection, so the ribbon is told to
        /// re-query it.
        /// </summary>
        private void ReportElementsViewModel_TreeSelectionChangedEvent(object sender, EventArgs e)
        {
            ribbonClient.InvalidateApplyButton();
        }

        /// <summary>
        /// Each call creates new per-workbook managers, services and facades over the given data
        /// session. Only updateElementsServiceManager and findReplaceClient are shared across all
        /// workbooks' panes.
        /// </summary>
        private TaskPaneViewModel GetTaskPaneViewmodel(IWorkbookClient workbookClient, DataSession dataSession,
            ReportContentHelper reportContentHelper)
        {
            Identity workbookIdentity = workbookClient.Identity;
            var actionsManager = new ElementTreeActionsManager(applicationSession, ApplicationClient, applicationSession.DocumentManager,
                ApplicationClient.LocationProvider, findReplaceClient);
            var elementsTreeManager = new ElementsTreeManager();

            var sheetCriteriaService = new SheetCriteriaService(dataSession, applicationSession.DocumentManager, workbookClient);
            var locationDefinitionFacade = new LocationDefinitionFacade(ApplicationClient, workbookClient, dataSession, applicationSession.DocumentManager,
                ApplicationClient.LocationProvider, findReplaceClient, reportContentHelper);

            // Feature support comes from the application view model when one has been set;
            // otherwise every feature is enabled.
            return new TaskPaneViewModel(dataSession, workbookIdentity, actionsManager, elementsTreeManager,
                sheetCriteriaService, locationDefinitionFacade,
                updateElementsServiceManager, new ElementSelectionClient(dataSession, Strings.WorksheetFilters, new WorkbookClientWindowInfoProvider(workbookClient)),
                applicationViewModel?.SupportedFeatures ?? ProductFeatures.All);
        }

        private void TaskPaneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the selected tab, by object or by index, affect the apply button.
            // All other property changes are ignored.
            if (string.Equals(e.PropertyName, nameof(TaskPaneViewModel.SelectedTab), StringComparison.Ordinal)
                || string.Equals(e.PropertyName, nameof(TaskPaneViewModel.SelectedTabIndex), StringComparison.Ordinal))
            {
                ribbonClient.InvalidateApplyButton();
            }
        }

        /// <summary>
        /// The pane is docked where it was last closed. It is then sized according to that dock
        /// position.
        /// </summary>
        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            customTaskPane.Control.AccessibleName = customTaskPane.Title;

            // The setting holds the int written by OnBeforeTaskPaneClose, so casting it back
            // restores the same dock position.
            customTaskPane.DockPosition = (MsoCTPDockPosition)SettingsProxy.TaskPaneDockPosition;

            // Left and right docking set only the width, and top and bottom docking only the
            // height. Floating sets both. Any other value leaves the size untouched.
            switch (customTaskPane.DockPosition)
            {
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    SetWidth();
                    break;

                case MsoCTPDockPosition.msoCTPDockPositionBottom:
                case MsoCTPDockPosition.msoCTPDockPositionTop:
                    customTaskPane.Height = SettingsProxy.TaskPaneHeight;
                    break;

                case MsoCTPDockPosition.msoCTPDockPositionFloating:
                    SetWidth();
                    customTaskPane.Height = SettingsProxy.TaskPaneHeight;
                    break;
            }

            // If a width was saved earlier, it is used as is. Otherwise the default width is
            // scaled by the control's DPI factor.
            void SetWidth()
            {
                int width = SettingsProxy.TaskPaneWidth;
                if (width == UninitializedSettingValue)
                {
                    // A Graphics object is taken from the pane's own control so the scale factor
                    // matches its display. The using block disposes it immediately.
                    using (System.Drawing.Graphics c = customTaskPane.Control.CreateGraphics())
                    {
                        float scaleFactor = GraphicsUtility.GetScaleFactor(c);

                        width = (int)(TaskPaneDefaultWidth * scaleFactor);
                    }
                }

                customTaskPane.Width = width;
            }
        }

        protected override void OnBeforeTaskPaneClose(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // The final dock position and size are stored and saved before the base close
            // handling. The next StyleCustomTaskPane call then reopens the pane the same way.
            SettingsProxy.TaskPaneDockPosition = (int)customTaskPane.DockPosition;
            SettingsProxy.TaskPaneHeight = customTaskPane.Height;
            SettingsProxy.TaskPaneWidth = customTaskPane.Width;
            SettingsProxy.Save();

            base.OnBeforeTaskPaneClose(customTaskPane);
        }

        /// <summary>
        /// If a view model exists for the identity, it is detached from both handlers and CleanUp
        /// is called on it. The base removal runs in either case.
        /// </summary>
        protected override void RemoveViewModel(Identity workbookIdentity)
        {
            if (ViewModels.TryGetValue(workbookIdentity, out TaskPaneViewModel viewModel))
            {
                viewModel.ReportElementsViewModel.TreeSelectionChangedEvent -=
                    ReportElementsViewModel_TreeSelectionChangedEvent;
                viewModel.PropertyChanged -= TaskPaneViewModel_PropertyChanged;
                viewModel.CleanUp();
            }

            base.RemoveViewModel(workbookIdentity);
        }

        /// <summary>
        /// The three ribbon buttons are invalidated even when no view model is registered. The view
        /// model's IsVisible then mirrors the pane's visibility when a view model exists.
        /// </summary>
        protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            ApplicationClient.RibbonClient.InvalidateUpdateElementsButton();
            ApplicationClient.RibbonClient.InvalidateShowTaskPaneButton();
            ApplicationClient.RibbonClient.InvalidateApplyButton();

            TaskPaneViewModel viewModel = GetViewModel(workbookIdentity);
            if (viewModel != null)
            {
                viewModel.IsVisible = customTaskPane.Visible;
            }
        }

        /// <summary>
        /// Routing through RemoveViewModel detaches handlers and calls CleanUp before the base
        /// disposal handling runs.
        /// </summary>
        protected override void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            RemoveViewModel(workbookIdentity);
            base.OnTaskPaneControlDisposed(workbookIdentity);
        }
    }
}
