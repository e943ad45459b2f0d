/*
 * Builds and manages the Excel Manage Groups task pane for each workbook. CreateUserControl
 * validates the workbook container, builds one set of services per pane, and feeds them into an
 * EditGroupCommand and a ManageGroupsViewModel. The WPF ManageGroupsControl sits in an ElementHost
 * inside a WinForms UserControl, and the view model is stored in ViewModels under the container
 * identity. When the pane becomes visible, CenterTaskPane is called and focus moves into the
 * control. When the pane's control is disposed, the stored view model is closed and removed before
 * the base cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Properties;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Supports container clients for the <see cref="ManageGroups"/> task pane.
    /// </summary>
#pragma warning disable CA1001
    public partial class ManageGroupsTaskPaneContainerClient : TaskPaneContainerClient<IManageGroupsViewModel, ISpreadsheetApplicationClient>
#pragma warning restore CA1001
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageGroupsTaskPaneContainerClient"/> class.
        /// </summary>
        /// <param name="applicationClient">An <see cref="ISpreadsheetApplicationClient"/>.
        /// Must not be <code>null</code>.</param>
        /// <param name="customTaskPanes">The custom task pane collection.</param>
        /// <param name="applicationSession">The application session.</param>
        /// <param name="reportHighlightViewModel">The view model to manage report elements' highlighting.</param>
        /// <exception cref="ArgumentNullException"><paramref name="applicationClient"/> is null.
        /// <paramref name="applicationSession"/> is null.
        /// <paramref name="reportHighlightViewModel"/> is null.</exception>
        public ManageGroupsTaskPaneContainerClient(
            ISpreadsheetApplicationClient applicationClient,
            CustomTaskPaneCollection customTaskPanes,
            ApplicationSession applicationSession,
            IReportHighlightViewModel reportHighlightViewModel)
            : base(
                applicationClient: applicationClient,
                customTaskPanes: customTaskPanes)
        {
            // The session supplies the document manager and the per-workbook data session used by
            // CreateUserControl. The highlight view model is passed to the EditGroupCommand of
            // every pane this instance builds.
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.reportHighlightViewModel = reportHighlightViewModel ?? throw new ArgumentNullException(nameof(reportHighlightViewModel));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the title of the task pane.
        /// </summary>
        public override String Title => Properties.Resources.ManageGroupsTaskPaneName;

        #endregion

        #region Methods

        /// <summary>
        /// Removes the task pane.
        /// </summary>
        /// <param name="containerIdentity">The identity of the container client to remove.</param>
        public override void RemoveTaskPane(Identity containerIdentity)
        {
            // Drops the stored view model for this container first, so ViewModels no longer refers
            // to it when the base removes the pane.
            ViewModels.Remove(containerIdentity);
            base.RemoveTaskPane(containerIdentity);
        }

#pragma warning disable CA1502

        /// <summary>
        /// Creates the user control for the task pane.
        /// </summary>
        /// <param name="containerClient">An <see cref="IDocumentContainerClient"/> to use for the task pane.</param>
        /// <returns>The user control.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="containerClient"/> is <code>null</code>.</exception>
        /// <exception cref="ArgumentException"> <paramref name="containerClient"/> is not of the expected type.</exception>
        /// <exception cref="InvalidOperationException">When a required session is not found.
        /// When the identity of<paramref name="containerClient"/> is null.</exception>
        protected override System.Windows.Forms.UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            // Validation runs before anything is constructed, so an invalid container throws
            // without building any services.
            var (workbookClient, dataSession, document) = ValidateContainerClient(containerClient);
            var identity = containerClient.Identity;
            var reportGroupElementSelectionClient = new ReportGroupElementSelectionClient(
                viewTitle: Strings.EditGroup,
                parentWindowInfoProvider: new WorkbookClientWindowInfoProvider(workbookClient),
                dialogClient: ApplicationClient.DialogClient);

            // A single UpdateLocationsService instance is shared by updateReportGroupsService and
            // reportElementInput. Both therefore update locations for the same workbook and
            // document.
            var updateLocationsService = new UpdateLocationsService(
                    locationManager: workbookClient.LocationManager,
                    documentManager: applicationSession.DocumentManager,
                    document: document);
            // The same ManageReportGroupsService instance goes to both the edit command and the
            // view model.
            var manageReportGroupService = new ManageReportGroupsService(
                documentManager: applicationSession.DocumentManager);

            var updateReportGroupsService = new UpdateReportGroupsService(
                documentManager: applicationSession.DocumentManager,
                dataSession: dataSession,
                applicationClient: ApplicationClient,
                updateLocationsService: updateLocationsService);

            // The result provider is bound to this workbook's data session and is shared by the
            // edit command and the item creator.
            var reportElementResultProvider = new ReportElementResultProvider(session: dataSession);

            var reportElementInput = new EnableDisableGroupElementsInput(
                applicationClient: ApplicationClient,
                document: document,
                workbookClient: workbookClient,
                dataSession: dataSession,
                updateLocationsService: updateLocationsService);

            var editGroupCommand = new EditGroupCommand(
                enableDisableGroupElementsInput: reportElementInput,
                reportGroupElementSelectionClient: reportGroupElementSelectionClient,
                manageReportGroupService: manageReportGroupService,
                updateReportGroupsService: updateReportGroupsService,
                reportElementResultProvider: reportElementResultProvider,
                dialogClient: ApplicationClient.DialogClient,
                reportHighlightViewModel: this.reportHighlightViewModel);

            var manageGroupsViewModelItemCreator = new ManageGroupsViewModelItemCreator(
                reportElementResultProvider: reportElementResultProvider,
                workbookName: workbookClient.FullName,
                locationManager: workbookClient.LocationManager);

            var viewModel = new ManageGroupsViewModel(
                documentManager: applicationSession.DocumentManager,
                workbookClient: workbookClient,
                editCommand: editGroupCommand,
                manageReportGroupService: manageReportGroupService,
                itemCreator: manageGroupsViewModelItemCreator,
                dialogClient: ApplicationClient.DialogClient);

            // The ElementHost bridges WPF into WinForms: its Child is the WPF control bound to
            // viewModel, and docking with Fill makes it fill the outer control.
            var elementHost = GeneralUtility.SafeDisposableExecute(
                execute: host =>
                {
                    host.Child = new ManageGroupsControl(viewModel);
                    host.Dock = System.Windows.Forms.DockStyle.Fill;
                },
                createObject: () => new ElementHost());

            // The view model is stored only after the host is built. The indexer replaces any
            // earlier entry for the same identity. OnTaskPaneControlDisposed later looks it up by
            // this key to close it.
            ViewModels[identity] = viewModel;

            // The outer UserControl has the ElementHost as its only child. SetInitialFocus depends
            // on this nesting to find the WPF control through GetNextControl.
            return GeneralUtility.SafeDisposableExecute(
                execute: userControl =>
                {
                    userControl.Dock = System.Windows.Forms.DockStyle.Fill;
                    userControl.Controls.Add(value: elementHost);
                },
                createObject: () => new System.Windows.Forms.UserControl());
        }
#pragma warning restore CA1502

        /// <summary>
        /// Style the CustomTaskPane with pane specific functionality.
        /// </summary>
        /// <param name="customTaskPane">The pane that needs styling</param>
        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }
            // Gives accessibility tools the pane's title as the control name.
            customTaskPane.Control.AccessibleName = customTaskPane.Title;
            // The pane floats instead of docking to an edge of the Excel window.
            customTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionFloating;

            // The Graphics object is only needed to read the display scaling and is disposed right
            // after.
            using (var graphics = customTaskPane.Control.CreateGraphics())
            {
                var scaleFactor = GraphicsUtility.GetScaleFactor(graphics);
                // The base size of 800 by 310 is multiplied by the scale factor and cast to int,
                // which drops any fraction. At 1.5 the pane is 1200 by 465; at 1.25 the height is
                // 387.5, which becomes 387.
                customTaskPane.Width = (int)(800f * scaleFactor);
                customTaskPane.Height = (int)(310f * scaleFactor);
            }
        }

        /// <summary>
        /// Callback when <see cref="CustomTaskPane.Visible"/> changes.
        /// </summary>
        /// <param name="workbookIdentity">The <see cref="Identity"/> of the workbook that owns the task pane.</param>
        /// <param name="customTaskPane">The associated custom task pane.</param>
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

            // Only becoming visible triggers work; hiding the pane does nothing here.
            if (customTaskPane.Visible)
            {
                CenterTaskPane(customTaskPane);
                // Centering comes before focusing, so focus is set on the pane in its final
                // position.
                SetInitialFocus(workbookIdentity, customTaskPane);
            }
        }

        /// <summary>
        /// Callback when the task pane's control is disposed.
        /// </summary>
        /// <param name="workbookIdentity">The identity of the containing workbook.</param>
#pragma warning disable CA1506
        protected override void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            // Each workbook's pane closes the view model stored for workbookIdentity.
            if (ViewModels.TryGetValue(workbookIdentity, out var workbookViewModel) && workbookViewModel is ManageGroupsViewModel manageGroupsViewModelToClose)
            {
                // Close is called only when an entry exists for this workbook and it is a
                // ManageGroupsViewModel; other view model types are just removed.
                manageGroupsViewModelToClose.Close();
            }
            // Remove runs in every case and does nothing when there is no entry. The base cleanup
            // runs only after the view model has been handled.
            ViewModels.Remove(key: workbookIdentity);
            base.OnTaskPaneControlDisposed(workbookIdentity);
        }
#pragma warning restore CA1506

        private (IWorkbookClient, DataSession, OfficeConnect.DocumentModel.Document) ValidateContainerClient(IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }
            // The pattern match both checks the type and gives the IWorkbookClient needed for the
            // window provider, location manager and workbook name.
            if (!(containerClient is IWorkbookClient workbookClient))
            {
                throw new ArgumentException(FormattableString.Invariant($"Value must be of type {typeof(IWorkbookClient)}"), nameof(containerClient));
            }
            // The data session is looked up by the container identity. A missing session throws,
            // because the result provider, update service and element input all require one.
            var dataSession = applicationSession.GetDataSession(containerClient.Identity);
            if (dataSession == null)
            {
                throw new InvalidOperationException("Manage Groups dialog expects a data session.");
            }
            if (containerClient.Identity == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Identity of the {nameof(containerClient)} must not be null"));
            }
            // The document is resolved through the container's document ID rather than its
            // identity.
            var document = applicationSession.DocumentManager.GetDocument(documentId: containerClient.GetDocumentId());
            if (document == null)
            {
                throw new InvalidOperationException("Manage Groups dialog expects a document.");
            }
            // CreateUserControl deconstructs this tuple in the same order: workbook client, data
            // session, document.
            return (workbookClient, dataSession, document);
        }
        private void SetInitialFocus(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            // Focuses the workbook's pane through the base Focus call before moving focus into the
            // hosted WPF control.
            Focus(workbookIdentity);
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }
            //if manage groups control exists, set focus to it.
            if (customTaskPane.Control != null && customTaskPane.Control.GetNextControl(customTaskPane.Control, true) is ElementHost elementHost && elementHost.Child is ManageGroupsControl manageGroupsControl)
            {
                // GetNextControl with forward set to true returns the first child of the pane's
                // control in tab order. Given the nesting built in CreateUserControl, that child
                // is the ElementHost. Its Child receives the initial focus. If the chain does not
                // match, nothing inside the pane is focused.
                manageGroupsControl.SetInitialFocus();
            }
        }
        #endregion
    }
}
