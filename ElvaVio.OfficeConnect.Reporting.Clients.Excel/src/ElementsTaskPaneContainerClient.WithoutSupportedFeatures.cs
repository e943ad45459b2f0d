/*
 * Builds and manages the per-workbook Excel task pane for element selection. CreateUserControl
 * asks the session for the workbook's data session and builds a TaskPaneViewModel from new
 * per-workbook services plus the shared update-elements service. It then stores the view model in
 * ViewModels under the workbook identity and hosts it in a TaskPaneHostControl. Tree-selection and
 * tab changes in that view model make the ribbon refresh its Apply button. The pane's dock
 * position and size are read from SettingsProxy when it is styled and written back before it
 * closes. View models are cleaned up on removal and dropped when their control is disposed.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Properties;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Manages the lifetime of task panes used to display and/or control element selection and locations.
    /// </summary>
    public class ElementsTaskPaneContainerClient : TaskPaneContainerClient<TaskPaneViewModel, ISpreadsheetApplicationClient>
    {
        /// <summary>
        /// Supplies the data session for each workbook identity and the DocumentManager that is
        /// passed to the child services.
        /// </summary>
        private readonly ApplicationSession applicationSession;

        /// <summary>
        /// Receives Apply-button invalidations whenever the tree selection or the selected tab
        /// changes in any pane built here.
        /// </summary>
        private readonly ISpreadsheetRibbonClient ribbonClient;

        /// <summary>
        /// One instance is handed to every TaskPaneViewModel this container creates, so all
        /// workbooks share it.
        /// </summary>
        private readonly GetElementsService updateElementsServiceManager;

        private readonly IFindReplaceClient findReplaceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsTaskPaneContainerClient"/> class.
        /// </summary>
        /// <param name="customTaskPanes">The collection from which task panes are managed.</param>
        public ElementsTaskPaneContainerClient(
            CustomTaskPaneCollection customTaskPanes,
            ApplicationSession applicationSession,
            ISpreadsheetApplicationClient applicationClient,
            ISpreadsheetRibbonClient ribbonClient,
            GetElementsService updateElementsServiceManager,
            IFindReplaceClient findReplaceClient)
            : base(applicationClient, customTaskPanes)
        {
            // Each of the four dependencies is required; customTaskPanes and applicationClient go
            // straight to the base constructor unchecked here.
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.ribbonClient = ribbonClient ?? throw new ArgumentNullException(nameof(ribbonClient));
            this.updateElementsServiceManager = updateElementsServiceManager ?? throw new ArgumentNullException(nameof(updateElementsServiceManager));
            this.findReplaceClient = findReplaceClient ?? throw new ArgumentNullException(nameof(findReplaceClient));
        }

        /// <inheritdoc /> 
        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            // The container must be non-null and must also be an IWorkbookClient; otherwise an
            // ArgumentNullException or ArgumentException is thrown before anything is built.
            var workbookIdentity = containerClient
                ?? throw new ArgumentNullException(nameof(containerClient));

            var workbookClient = workbookIdentity as IWorkbookClient;
            if (workbookClient == null)
            {
                throw new ArgumentException("Value must be of type " + typeof(IWorkbookClient), nameof(containerClient));
            }

            // The data session is keyed by the workbook identity and is shared by the view model
            // and by the services built from it.
            var dataSession = applicationSession.GetDataSession(workbookIdentity.Identity);

            var reportContextHelper = new ReportContentHelper(applicationSession, ApplicationClient);

            var taskPaneViewModel = GetTaskPaneViewmodel(workbookClient, dataSession, reportContextHelper);
            // Any tree selection change invalidates the ribbon Apply button so the ribbon asks for
            // its state again.
            taskPaneViewModel.ReportElementsViewModel.TreeSelectionChangedEvent += (s, e) => this.ribbonClient.InvalidateApplyButton();
            taskPaneViewModel.PropertyChanged += TaskPaneViewModel_PropertyChanged;

            // The view model is stored in ViewModels under the workbook identity inside the
            // configure step, once its host control has been created by the factory.
            return GeneralUtility.SafeDisposableExecute(
                taskPaneControl =>
                {
                    taskPaneControl.Dock = DockStyle.Fill;
                    this.ViewModels[containerClient.Identity] = taskPaneViewModel;
                },
                () => new TaskPaneHostControl(taskPaneViewModel));
        }

        /// <summary>
        /// Every call creates fresh action, tree, criteria, location and selection objects bound to
        /// this workbook and data session; only updateElementsServiceManager is reused across
        /// calls.
        /// </summary>
        private TaskPaneViewModel GetTaskPaneViewmodel(
            IWorkbookClient workbookClient,
            DataSession dataSession,
            ReportContentHelper reportContentHelper)
        {
            return new TaskPaneViewModel(
                dataSession,
                workbookClient.Identity,
                new ElementTreeActionsManager(
                    this.applicationSession,
                    this.ApplicationClient,
                    this.applicationSession.DocumentManager,
                    this.ApplicationClient.LocationProvider,
                    this.findReplaceClient),
                new ElementsTreeManager(),
                new SheetCriteriaService(
                    dataSession,
                    applicationSession.DocumentManager,
                    workbookClient),
                new LocationDefinitionFacade(
                    this.ApplicationClient,
                    workbookClient,
                    dataSession,
                    this.applicationSession.DocumentManager,
                    this.ApplicationClient.LocationProvider,
                    this.findReplaceClient,
                    reportContentHelper),
                this.updateElementsServiceManager,
                new ElementSelectionClient(
                    dataSession,
                    Strings.WorksheetFilters,
                    new WorkbookClientWindowInfoProvider(workbookClient)));
        }

        /// <summary>
        /// Only SelectedTab and SelectedTabIndex changes, matched ordinally against their nameof
        /// strings, reach the ribbon; all other property names are ignored.
        /// </summary>
        private void TaskPaneViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            const StringComparison comparisonType =
                StringComparison.Ordinal;

            if (string.Equals(e.PropertyName, nameof(TaskPaneViewModel.SelectedTab), comparisonType)
                || string.Equals(e.PropertyName, nameof(TaskPaneViewModel.SelectedTabIndex), comparisonType))
            {
                this.ribbonClient.InvalidateApplyButton();
            }
        }

        /// <inheritdoc/>
        public override string Title => Resources.ExcelTaskPaneTitle;

        /// <summary>
        /// Style the custom task pane.
        /// </summary>
        /// <param name="customTaskPane">The custom task pane to style.</param>
        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Uses the saved width when one exists. A saved 0 falls back to 320 scaled by the
            // display factor: a factor of 1.5 gives 480.
            void SetWidth()
            {
                var taskPaneWidth = SettingsProxy.TaskPaneWidth;
                if (taskPaneWidth == 0)
                {
                    using (Graphics graphics = customTaskPane.Control.CreateGraphics())
                    {
                        taskPaneWidth = (int)(320 * GraphicsUtility.GetScaleFactor(graphics));
                    }
                }

                customTaskPane.Width = taskPaneWidth;
            }

            // Screen readers get the same name that the pane shows as its title.
            customTaskPane.Control.AccessibleName = customTaskPane.Title;
            // The dock position is persisted as an int, so it is cast back to the Office enum
            // here.
            customTaskPane.DockPosition = (MsoCTPDockPosition)SettingsProxy.TaskPaneDockPosition;
            // Side docking sets only the width, top or bottom docking sets only the height, and
            // floating sets both. Any other value leaves the size unchanged.
            switch (customTaskPane.DockPosition)
            {
                default:
                    return;
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    SetWidth();
                    return;
                case MsoCTPDockPosition.msoCTPDockPositionTop:
                case MsoCTPDockPosition.msoCTPDockPositionBottom:
                    customTaskPane.Height = SettingsProxy.TaskPaneHeight;
                    return;
                case MsoCTPDockPosition.msoCTPDockPositionFloating:
                    SetWidth();
                    customTaskPane.Height = SettingsProxy.TaskPaneHeight;
                    return;
            }
        }

        /// <inheritdoc/>
        protected override void OnBeforeTaskPaneClose(CustomTaskPane customTaskPane
        )
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // The current dock position and size are saved before the base close runs, so the next
            // StyleCustomTaskPane call restores them.
            SettingsProxy.TaskPaneDockPosition = (int)customTaskPane.DockPosition;
            SettingsProxy.TaskPaneHeight = customTaskPane.Height;
            SettingsProxy.TaskPaneWidth = customTaskPane.Width;
            SettingsProxy.Save();

            base.OnBeforeTaskPaneClose(customTaskPane);
        }

        /// <inheritdoc/>
        protected override void RemoveViewModel(Identity workbookIdentity)
        {
            // CleanUp runs before the base removal. A workbook with no registered view model skips
            // it and goes straight to the base.
            if (this.ViewModels.TryGetValue(workbookIdentity, out TaskPaneViewModel viewModel))
            {
                viewModel.CleanUp();
            }

            base.RemoveViewModel(workbookIdentity);
        }

        /// <inheritdoc/>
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

            // Visibility changes invalidate the update-elements, show-task-pane and Apply buttons
            // through the application's ribbon client.
            this.ApplicationClient.RibbonClient.InvalidateUpdateElementsButton();
            this.ApplicationClient.RibbonClient.InvalidateShowTaskPaneButton();
            this.ApplicationClient.RibbonClient.InvalidateApplyButton();
            TaskPaneViewModel viewModel = this.GetViewModel(workbookIdentity);
            // GetViewModel can return null when no view model is registered for this workbook, and
            // then there is nothing to sync.
            if (viewModel != null)
            {
                viewModel.IsVisible = customTaskPane.Visible;
            }
        }

        protected override void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            // The entry is removed without calling CleanUp, unlike RemoveViewModel.
            this.ViewModels.Remove(workbookIdentity);
            base.OnTaskPaneControlDisposed(workbookIdentity);
        }

    }
}
