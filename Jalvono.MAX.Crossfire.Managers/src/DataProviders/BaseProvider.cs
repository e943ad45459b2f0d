using System;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.Base.Interfaces;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Jalvono.MAX.Crossfire.Managers.DataProviders
{
    /// <summary>
    /// This class provides a base for the Provider classes.  It insulates the Provider from any instantiation
    /// required for the Managers that the Provider class uses.  Also, it delegates responsibility for the
    /// required operations for most of the providers, such as logging an exception and activating a region.
    /// </summary>
    public class BaseProvider : IBaseProvider
    {
        /// <summary>
        /// Single instances of the managers used often by the providers.
        /// </summary>
        private IDocumentDataManager docDataMgr = DocumentDataManager.TheMgr;
        /// <summary>
        /// Each field starts from the shared singleton, and the setter can replace it, for example
        /// with a test double. Setting it to null makes the next get fall back to the singleton
        /// again.
        /// </summary>
        private ILocalCacheManager localCacheMgr = LocalCacheMgr.TheMgr;
        private IWorkspaceManager workspaceManager = WorkspaceManager.TheMgr;
        private ISessionManager sessionManager = SessionMgr.TheMgr;
        /// <summary>
        /// This is read once when the instance is built, so a provider made before the design
        /// template exists holds null until the getter runs.
        /// </summary>
        private IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;

        #region Public Access Properties

        /// <summary>
        /// The Workspace manager that provides access to the current workspace.
        /// </summary>
        public IWorkspaceManager WorkspaceMgr
        {
            get
            {
                // The getter falls back to the singleton whenever the field is null, so callers
                // never need a null check before use.
                if (this.workspaceManager == null)
                {
                    this.workspaceManager = WorkspaceManager.TheMgr;
                }
                return this.workspaceManager;
            }
            set
            {
                this.workspaceManager = value;
            }
        }

        /// <summary>
        /// The Document manager that provides access to the shared document data.
        /// </summary>
        public IDocumentDataManager DocumentDataMgr
        {
            get
            {
                if (this.docDataMgr == null)
                {
                    this.docDataMgr = DocumentDataManager.TheMgr;
                }
                return this.docDataMgr;
            }
            set
            {
                this.docDataMgr = value;
            }
        }

        /// <summary>
        /// The Local Cache Manager provides a writable cache of locally scoped data.
        /// </summary>
        public ILocalCacheManager LocalCacheManager
        {
            get
            {
                if (this.localCacheMgr == null)
                {
                    this.localCacheMgr = LocalCacheMgr.TheMgr;
                }
                return this.localCacheMgr;
            }
            set
            {
                this.localCacheMgr = value;
            }
        }

        /// <summary>
        /// The Design Template manages the spreadsheet component.
        /// </summary>
        public IDesignTemplate DesignTemplate
        {
            get
            {
                if (this.designTemplate == null)
                {
                    // This re-reads the shared template only while the field is null. A template
                    // replaced later is not picked up once a value is cached here.
                    this.designTemplate = DocumentData.MyDesignTemplate;
                }
                return this.designTemplate;
            }
            set
            {
                this.designTemplate = value;
            }
        }

        /// <summary>
        /// THe current session manager.
        /// </summary>
        public ISessionManager SessionManager
        {
            get
            {
                if (this.sessionManager == null)
                {
                    this.sessionManager = SessionMgr.TheMgr;
                }
                return this.sessionManager;
            }
            set
            {
                this.sessionManager = value;
            }
        }

        #endregion

		#region Public Access Methods

        
        /// <summary>
        /// Methods called by exception handlers for the Providers to log exceptions.
        /// </summary>
        /// <param name="exception"></param>
        public virtual void LogException(Exception exception)
        {
            ElvaVio.Common.Logger.LogException(exception);
        }


        public void ActivateRegion(Jalvono.MAX.Common.DataModel.ReviewersGuide.IRegionKey regionKey)
        {
            // A null key is logged as a warning and ignored rather than thrown, so a failed lookup
            // never stops the caller.
            if (regionKey == null)
            {
                ElvaVio.Common.Logger.WriteWarning("A null IRegionKey can not be used by ActivateRegion");
                return;
            }

            // The checks run in order, so a sheet-only key never reaches the note block or cell
            // branches. The sheet is activated without selecting anything in it.
            if (regionKey.IsSheetOnly)
            {
                DesignTemplate.ActivateSheet(regionKey.SheetName);
                return;
            }

            if (regionKey.IsNoteblockRegion)
            {
                // If the block key is not a DetailBlockKey, the 'as' cast passes null to Activate.
                DesignTemplate.Activate(regionKey.SheetName, regionKey.MyBlockKey as Jalvono.MAX.Common.Data.DetailBlockKey);
                return;
            }

            // The start and end are the same address, so a single cell is selected.
            var rangeSelectionInfo = new RangeSelectionInfo(regionKey.MyCellAddress, regionKey.MyCellAddress, null);
            DesignTemplate.Activate(regionKey.SheetName, rangeSelectionInfo);
        }
        #endregion

    }

}
