using System;
using Briterel.Crossfire.VSTOCommon;
using Office = Microsoft.Office.Core;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The Word add-in: on Startup it puts the Word design application under the controller and starts
    /// the controller; the ribbon is the WordMenuHandler; logging in opens the active document's folio
    /// and its task pane.
    /// </summary>
    public partial class ThisAddIn
    {
        private WordDesignApplication designApplication;

        /// <summary>
        /// Gets whether the user is logged in (the controller's state, which its document handlers read).
        /// </summary>
        public bool IsLoggedIn
        {
            get { return VSTOController.TheMgr.IsLoggedIn; }
        }

        /// <summary>
        /// Logs in: from now on the controller opens folios and adds task panes; the active document
        /// gets its own now.
        /// </summary>
        public void LogIn()
        {
            VSTOController.TheMgr.IsLoggedIn = true;
            if (VSTOController.TheMgr.HasActiveFolio)
            {
                VSTOController.TheMgr.OpenActiveDocument();
                VSTOController.TheMgr.AddTaskPaneToActiveDocument();
            }
        }

        /// <summary>
        /// Logs out: each open document's task pane is removed and its folio closed, as when the
        /// document closes. The ribbon saves the folios first (ProcessSaveOnLogout).
        /// </summary>
        public void LogOut()
        {
            foreach (var designDocument in VSTOController.TheMgr.DesignApplication.GetAllDesignDocuments())
            {
                var documentId = designDocument.GetDocumentContainerIdentity();
                VSTOController.TheMgr.RemoveTaskPane(documentId);
                VSTOController.TheMgr.GetApplicationControlsInterface().CloseFolio(documentId, false);
            }

            VSTOController.TheMgr.IsLoggedIn = false;
        }

        /// <summary>
        /// The design application is given to the controller before its start-up, because the
        /// application window becomes the owner of all forms.
        /// </summary>
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            this.designApplication = new WordDesignApplication(this.Application);
            VSTOController.TheMgr.DesignApplication = this.designApplication;
            this.designApplication.AddApplicationEventHandlers();
            VSTOController.TheMgr.StartupInitialization(this.CustomTaskPanes);
            VSTOController.TheMgr.InitializeSystemHooks();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            VSTOController.TheMgr.OnShutdown();
            this.designApplication.Dispose();
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            var menuHandler = new WordMenuHandler(this);
            VSTOController.TheMgr.MyVSTOMenuHandler = menuHandler;
            return menuHandler;
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }
}
