using System;
using System.Windows.Threading;
using CrossfireDesigner.Ribbon;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using Jalvono.MAX.Crossfire.Data;
using Office = Microsoft.Office.Core;

namespace CrossfireDesigner
{
    /// <summary>
    /// The add-in's start. Office asks for the ribbon first (CreateRibbonExtensibilityObject): the
    /// session over the configured data adapter and the ribbon's view models are made there. At
    /// Startup the Excel client, the task pane clients and the application view model are made and
    /// the Excel events routed to it; at Shutdown all of it is taken down again.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        private ApplicationSession applicationSession;
        private GetElementsService getElementsService;
        private ExcelApplicationUpdater applicationUpdater;
        private RibbonViewModel ribbonViewModel;
        private ContextMenuViewModel contextMenuViewModel;
        private RibbonView ribbonView;
        private ApplicationClient applicationClient;
        private ElementsTaskPaneContainerClient elementsTaskPaneContainerClient;
        private MessageListTaskPaneContainerClient messageListTaskPaneContainerClient;
        private FindReplaceTaskPaneContainerClient findReplaceTaskPaneContainerClient;
        private ManageGroupsTaskPaneContainerClient manageGroupsTaskPaneContainerClient;
        private ApplicationEventRouter applicationEventRouter;

        public ApplicationViewModel ApplicationViewModel { get; private set; }

        /// <summary>
        /// Office calls this before Startup. Startup relies on the session, the ribbon view and the
        /// view models made here.
        /// </summary>
        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // Registry and trace level are set before anything else is built.
            ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            Utility.SetTraceLevel();

            var dialogClient = new DialogClient();
            var connectionInfoClient = new ReportingConnectionInfoClient();
            var loginViewClient = new LoginViewClient();
            // Each credential request builds a new LoginClient over the same connection info and
            // login view.
            var dataAdapterClient = new DataAdapterClient(
                ConfigurationInfo.Instance.DataAdapterId,
                connectionInfoClient.GetConnection,
                (loginProviders, preventLoginChange, requireNewLogin) =>
                    new LoginClient(connectionInfoClient, loginViewClient, loginProviders).GetCredential(preventLoginChange, requireNewLogin),
                dialogClient.ShowMessage);
            this.applicationSession = new ApplicationSession(new InstanceDataService(dataAdapterClient));
            this.getElementsService = new GetElementsService();
            this.applicationUpdater = new ExcelApplicationUpdater(this.Application, dialogClient);

            var logOnViewModel = new LogOnViewModel(this.applicationSession, new EulaCheckClient(), dialogClient, this.applicationUpdater);
            this.ribbonViewModel = new RibbonViewModel(new ProcessStartClient(), this.getElementsService, logOnViewModel);
            this.ribbonViewModel.SetApplicationUpdater(this.applicationUpdater);
            this.contextMenuViewModel = new ContextMenuViewModel();
            this.ribbonView = new RibbonView(this.ribbonViewModel, this.contextMenuViewModel);
            return this.ribbonView;
        }

        /// <summary>
        /// Uses applicationSession, ribbonView, ribbonViewModel and contextMenuViewModel, all made
        /// in CreateRibbonExtensibilityObject.
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            this.applicationClient = new ApplicationClient(this.Application, this.ribbonView);
            // Must come before CopyMoveSheetService below, which takes LocationManager.Instance as
            // it is at that moment.
            LocationManager.Instance = new CellReferenceLocationManager(new ExcelCellReferenceDataSource(this.Application, this.applicationClient));

            this.findReplaceTaskPaneContainerClient = new FindReplaceTaskPaneContainerClient(this.applicationClient, this.CustomTaskPanes, this.applicationSession);
            var findReplaceClient = new FindReplaceClient(this.findReplaceTaskPaneContainerClient);
            this.messageListTaskPaneContainerClient = new MessageListTaskPaneContainerClient(this.applicationClient, this.CustomTaskPanes);
            // The dispatcher of the thread running Startup is captured, so the messages are shown
            // on that thread.
            var reportMessageClient = new ReportMessageListClient(Dispatcher.CurrentDispatcher, this.messageListTaskPaneContainerClient);
            var reportHighlightViewModel = new ReportHighlightViewModel(this.applicationSession, this.applicationClient);
            this.manageGroupsTaskPaneContainerClient = new ManageGroupsTaskPaneContainerClient(this.applicationClient, this.CustomTaskPanes, this.applicationSession, reportHighlightViewModel);
            var manageGroupsClient = new ManageGroupsClient(this.manageGroupsTaskPaneContainerClient);
            this.elementsTaskPaneContainerClient = new ElementsTaskPaneContainerClient(this.CustomTaskPanes, this.applicationSession, this.applicationClient, this.ribbonView, this.getElementsService, findReplaceClient);

            this.ApplicationViewModel = new ApplicationViewModel(
                this.applicationSession,
                this.applicationClient,
                this.ribbonViewModel,
                this.elementsTaskPaneContainerClient,
                new RefreshRunner(this.applicationSession, this.applicationClient, reportMessageClient),
                reportHighlightViewModel,
                new ApplicationDataStorage(this.applicationSession, this.applicationClient, reportMessageClient, new LegacyDocumentDataStorage()),
                new CopyMoveSheetService(this.applicationSession, this.applicationClient, LocationManager.Instance, this.applicationSession.DocumentManager),
                new CellExplorerService(this.applicationSession, this.applicationClient),
                reportMessageClient,
                manageGroupsClient,
                findReplaceClient,
                ProductFeatures.All);
            // These clients exist before the view model, so it can only be handed to them
            // afterwards.
            this.contextMenuViewModel.SetApplicationViewModel(this.ApplicationViewModel);
            this.elementsTaskPaneContainerClient.SetApplicationViewModel(this.ApplicationViewModel);
            this.findReplaceTaskPaneContainerClient.SetApplicationViewModel(this.ApplicationViewModel);

            // The events are routed last, so no Excel event reaches a model that is only partly
            // built.
            this.applicationEventRouter = new ApplicationEventRouter(this.ApplicationViewModel, this.Application);
            this.applicationEventRouter.AddHandlers();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // Events stop first, so nothing reaches the model during teardown. Every step allows
            // for a Startup that never finished.
            this.applicationEventRouter?.Dispose();
            // The session is closed only if logged in.
            if (this.applicationSession?.IsLoggedIn ?? false)
            {
                this.applicationSession.Close();
            }

            this.elementsTaskPaneContainerClient?.Dispose();
            this.messageListTaskPaneContainerClient?.Dispose();
            this.findReplaceTaskPaneContainerClient?.Dispose();
            this.manageGroupsTaskPaneContainerClient?.Dispose();
            // The task pane clients were built on the application client, so they are disposed
            // before it.
            this.applicationClient?.Dispose();
            // Cleared last; Startup sets it again.
            LocationManager.Instance = null;
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(this.ThisAddIn_Startup);
            this.Shutdown += new EventHandler(this.ThisAddIn_Shutdown);
        }
    }
}
