/*
 * Connects an Office design host to the shared designer layer through one controller instance.
 * Most template operations go to the host's active design document. Host events pass on to the
 * designer event router, and router events become actions on the host. Setting DesignApplication
 * attaches the host's document, selection and save events. StartupInitialization expects that
 * property to be set already, because it reads the host window from it. A key listener created by
 * InitializeSystemHooks decides whether each plain keystroke reaches the document. Task panes are
 * kept per document container, and in Word only one is shown at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.DataModel.Tagging;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Service.Contract;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Briterel.Client.Win32Wrappers;
using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using Briterel.Crossfire.Presenters.Events;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Strings = Jalvono.MAX.Common.Resources.Strings;

namespace Briterel.Crossfire.VSTOCommon
{
    /// <summary>
    /// The designer event router and the Connect/Disconnect hooks come from DesignerHandlerBase.
    /// The interfaces are met mostly by forwarding each call to the host's active design document.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true)]
    public class VSTOController : DesignerHandlerBase, IWordDesignTemplate, IDesignTemplate, ICrossfireTaskPaneUI
    {
        #region Private fields

        /// <summary>
        /// Ribbon control id that is refreshed whenever a task pane is removed or a pane's
        /// visibility changes, so the ribbon queries the pane state again.
        /// </summary>
        private const string ShowLinksPaneControlId = "ShowLinksPane";

        /// <summary>
        /// Created when the type is first initialised and exposed through TheMgr.
        /// PerformPasteAfterCopy also reads the active note tagger through this instance rather
        /// than through this.
        /// </summary>
        protected static VSTOController theMgr = new VSTOController();

        /// <summary>
        /// One-shot flag. ConfirmCutOperation sets it and ConfirmCopyOperation clears it. Paste
        /// clears it again when it finishes, so only the first paste after a cut takes the cut
        /// path.
        /// </summary>
        private bool isCutOperation;
        /// <summary>
        /// Built once by InitializeSystemHooks and feeds designerAppWindow_KeyDown. OnShutdown
        /// releases it and nulls the field, and Dispose also disposes it.
        /// </summary>
        private WindowKeyListener designerAppWindowKeyListener;
        /// <summary>
        /// Assigned by SetProviders. PerformPasteAfterCut writes the updated content sections
        /// through it, so it must be set before a cut-paste succeeds.
        /// </summary>
        private IFolioProvider folioProvider;
        private IReviewDataProvider reviewDataProvider;
        private IDesignApplication designApplication;
        /// <summary>
        /// Key code of the previous screened keystroke, passed with the current key to the host's
        /// delete confirmation. Keys pressed while logged out or with Alt or Ctrl return early and
        /// never update it.
        /// </summary>
        private int lastKeyPressed;
        /// <summary>
        /// Host collection that owns the custom task panes. It is supplied once in
        /// StartupInitialization, and AddTaskPane and RemoveTaskPane need it.
        /// </summary>
        private CustomTaskPaneCollection customTaskPaneCollection;
        /// <summary>
        /// Holds at most one task pane per document container identity. AddTaskPane adds entries.
        /// They are removed by RemoveTaskPane, or when the pane's control is disposed.
        /// </summary>
        private readonly Dictionary<DocumentContainerIdentity, CustomTaskPane> taskPanes = new Dictionary<DocumentContainerIdentity, CustomTaskPane>();
        /// <summary>
        /// Keeps every user control and tab pane created for task panes so that Dispose can release
        /// them.
        /// </summary>
        private readonly List<UserControl> userControls = new List<UserControl>();
        private readonly List<DynamicTabbedActionPane> tabControls = new List<DynamicTabbedActionPane>();
        /// <summary>
        /// While it is suppressed, OnTaskPaneVisibleChanged skips the ribbon refresh. SetVisibility
        /// suppresses it while it hides the other panes.
        /// </summary>
        private readonly Suppression visibilityChangedSuppression = new Suppression();
        /// <summary>
        /// Guards RunPredefinedReviewFilter against re-entry. A nested call made while it is true
        /// returns null at once.
        /// </summary>
        private bool isProcessing;

        #endregion Private fields

        public VSTOController()
        {
        }

        #region Members
        public bool IsOffice2010OrHigher = true;

        public bool IsExcel = true;

        /// <summary>
        /// Gets or sets a value indicating whether the login was successful and the system is in the logged in state.
        /// </summary>
        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// The host application adapter. Nearly every member here dereferences it, so it must be
        /// set before StartupInitialization runs and before any host event arrives.
        /// </summary>
        public IDesignApplication DesignApplication
        {
            get
            {
                return this.designApplication;
            }

            // Detaching before the swap stops the old host object from calling into this
            // controller. Assigning the same instance detaches and then reattaches, so handlers
            // are never doubled. Assigning null only detaches.
            set
            {
                //Unwire the designApplication from controller if the application object gets changed
                if (this.designApplication != null)
                {
                    this.UnwireDesignerApplicationEvents();
                }

                this.designApplication = value;

                //Wireup events with new instance of designeApplication
                if (this.designApplication != null)
                {
                    this.WireupDesignApplicationEvents();
                }
            }
        }

        public WordControlsInteractionManager MyApplicationControlsInterface;

        public VSTOMenuHandler MyVSTOMenuHandler;

        /// <summary>
        /// Passes straight through to the host. Reading or writing it while DesignApplication is
        /// null throws NullReferenceException.
        /// </summary>
        public bool IsDraggingMetaData
        {
            get
            {
                return DesignApplication.IsDraggingMetaData;
            }

            set
            {
                this.DesignApplication.IsDraggingMetaData = value;
            }
        }

        /// <summary>
        /// Both selection properties change only in OnDesignApplicationSelectionChanged. They hold
        /// whatever the host's last SelectionChanged event reported, and keep their defaults until
        /// the first one arrives.
        /// </summary>
        public DocumentSelectionType CurrentSelectionType { get; protected set; }

        public bool CurrentSelectionInTable { get; protected set; }

        /// <summary> the handle to Manager for everything  </summary>
        public static VSTOController TheMgr
        {
            get
            {
                return theMgr;
            }
        }

        /// <summary>
        /// Falls back lazily to the shared WordControlsInteractionManager instance and stores it
        /// when the field is unset. StartupInitialization normally assigns it first.
        /// </summary>
        public WordControlsInteractionManager GetApplicationControlsInterface()
        {
            return MyApplicationControlsInterface ?? (MyApplicationControlsInterface = WordControlsInteractionManager.TheMgr);
        }

        #endregion
        #region Event Handlers

        #region EventHandlers Setup for BL Classes

        /// <summary>
        /// Connects the event handlers for the BL classes
        /// </summary>
        protected override void ConnectDesignerHandlers()
        {
            // Each subscription here has a matching removal in DisconnectDesignerHandlers. A
            // router event added in only one place stays attached after disconnecting.
            this.designerEventRouter.NavigateContentSectionChanged += new NavigateContentSectionChangeHandler(this.designerEventRouter_NavigateContentSectionChanged);

            this.designerEventRouter.ContentSectionUpdated += new ContentSectionUpdatedHandler(this.designerEventRouter_ContentSectionUpdated);

            this.designerEventRouter.ContentSectionRemoved += new ContentSectionRemovedHandler(this.designerEventRouter_ContentSectionRemoved);

            this.designerEventRouter.ContentSectionChanged += new ContentSectionChangeHandler(this.designerEventRouter_ContentSectionChanged);

            this.designerEventRouter.BeforeSave += DesignerEventRouterBeforeSave;

            this.designerEventRouter.ActiveDesignDocumentChanged += this.DesignerEventRouter_ActiveDesignDocumentChanged;
        }

        /// <summary>
        /// Acts on the host's active document rather than on a document named by the event.
        /// Highlighting is cleared, with the flag set to true, on whichever document is active when
        /// the router raises BeforeSave.
        /// </summary>
        private void DesignerEventRouterBeforeSave(object sender, EventArgs e)
        {
            var activeDocument = designApplication.GetActiveDesignDocument();

            activeDocument.ClearReviewHighlighting(true);
        }

        /// <summary>
        /// Disconnect the event handlers for the BL classes
        /// </summary>
        protected override void DisconnectDesignerHandlers()
        {
            // Removing with a newly created delegate works because delegates compare equal when
            // their target and method match.
            this.designerEventRouter.NavigateContentSectionChanged -= new NavigateContentSectionChangeHandler(this.designerEventRouter_NavigateContentSectionChanged);

            this.designerEventRouter.ContentSectionUpdated -= new ContentSectionUpdatedHandler(this.designerEventRouter_ContentSectionUpdated);

            this.designerEventRouter.ContentSectionRemoved -= new ContentSectionRemovedHandler(this.designerEventRouter_ContentSectionRemoved);

            this.designerEventRouter.ContentSectionChanged -= new ContentSectionChangeHandler(this.designerEventRouter_ContentSectionChanged);

            this.designerEventRouter.ActiveDesignDocumentChanged -= this.DesignerEventRouter_ActiveDesignDocumentChanged;

            this.designerEventRouter.BeforeSave -= DesignerEventRouterBeforeSave;
        }

        /// <summary>
        /// Sets the FolioProvider and ReviewDataProvider.
        /// </summary>
        /// <param name="designerDataprovider">The designer dataprovider.</param>
        protected override void SetProviders(IDesignerDataProvider designerDataprovider)
        {
            // Both providers come from the data provider handed in by the base class.
            // folioProvider is used later by PerformPasteAfterCut.
            this.folioProvider = designerDataprovider.FolioProvider;
            this.reviewDataProvider = designerDataprovider.ReviewDataProvider;
        }

        #endregion //#region EventHandlers Setup for BL Classes

        /// <summary>
        /// The order of steps matters. A null collection throws before any state changes. The
        /// document data manager is initialised before RegisterWith. DesignApplication must already
        /// be assigned, because the owner window for later forms and message boxes comes from its
        /// ApplicationWindow.
        /// </summary>
        public void StartupInitialization(CustomTaskPaneCollection customTaskPanes)
        {
            customTaskPaneCollection = customTaskPanes ?? throw new ArgumentNullException("customTaskPanes");

            // Makes this controller the design template that the document data layer calls back
            // into. UpdateTableTags reaches GetParentSectionId through this same reference.
            DocumentData.MyDesignTemplate = this;

            this.MyApplicationControlsInterface = WordControlsInteractionManager.TheMgr;
            this.MyApplicationControlsInterface.InitializeDocumentDataManager();

            //Register Events for Designer EventHandlers
            this.RegisterWith(WordControlsInteractionManager.TheMgr);

            // Forms created after this point use the host window as their parent, and message
            // boxes default to the same owner.
            BaseForm.OwnerWindow = DesignApplication.ApplicationWindow;

            ApplicationMessageBox.DefaultOwner = BaseForm.OwnerWindow;
            ApplicationMessageBox.ApplicationName = ProductInfo.GetProductName(ConfigurationInfo.Instance.BuildVariant);

            // initialize status bar message.
            this.SetStatusBarMessage(StringResourceUtility.GetString("CrossFire.MainForm.StatusBar.Ready"));
        }

        /// <summary>
        /// Handles the Shutdown event of the ThisAddIn control.  
        /// CleanUp unmanaged Resources from this class only.  
        /// Clean up of active Excel Interop objects should be done in OnShutdown for the application.
        /// </summary>
        public void OnShutdown()
        {
            //Clear out event listener to stop receiving key events before shutting down VSTO add-in
            DisposeDesignerAppWindowKeyListener();

            TempDirectoryHelper.DeleteTempDirectory();

            // Runs after the key listener is gone and the temporary directory has been deleted.
            // The manager's task pane control is disposed only while the host reports open folios.
            // The null-conditional call skips a manager that has no control.
            if (this.designApplication.AreFoliosOpen)
            {
                WordControlsInteractionManager.TheMgr.GetTaskPaneControl()?.Dispose();
            }
        }

        /// <summary>
        /// Dispose of the   window key listener.
        /// </summary>
        private void DisposeDesignerAppWindowKeyListener()
        {
            // Failures are logged as warnings and not rethrown, so shutdown carries on. Nulling
            // the field makes a second call do nothing and lets InitializeSystemHooks build a new
            // listener later.
            try
            {
                if (this.designerAppWindowKeyListener != null)
                {
                    this.designerAppWindowKeyListener.Dispose();
                    this.designerAppWindowKeyListener = null;
                }
            }
            catch (Exception e)
            {
                TraceUtility.WriteLineWarning(
                    "VSTOController.DisposeDesignerAppWindowKeyListener:  Unable to dispose of the DesignerAppWindowKeyListener. {0}",
                    e.Message);
            }
        }

        public bool AllowDocumentLevelOperations()
        {
            // Asks the document data manager about the container the host reports as current.
            // ConfirmInsertPicture and ConfirmChangePicture both rely on this answer.
            return DocumentDataManager.TheMgr.AllowDocumentLevelOperations(this.designApplication.GetDocumentContainerIdentity());
        }

        /// <summary>
        /// Queries database to see if selection is checkedout to current user  
        /// </summary>
        public bool IsSelectionCheckedOutToCurrentUser()
        {
            // The answer comes only from the active document: true exactly when IsProtected
            // returns false. It throws when there is no active document.
            return !this.designApplication.GetActiveDesignDocument().IsProtected();
        }

        /// <summary>
        /// Overload for keyboard deletes that passes no table shift type. The host's response can
        /// still report one, which the main overload then acts on.
        /// </summary>
        private bool ConfirmDeleteSelectedContent(int keyCode, int lastKeyPressed)
        {
            return this.ConfirmDeleteSelectedContent(keyCode, lastKeyPressed, ShiftTableType.None);
        }

        /// <summary>
        /// Returns whether the delete may go ahead. It returns false in three cases: the host flags
        /// section-bound editing with no read-only markup, the host refuses, or Backspace meets a
        /// table shift. In the Backspace case the table change runs through UpdateTableTags and the
        /// keystroke is still suppressed. Error texts are joined, one per line, into a single
        /// message box.
        /// </summary>
        private bool ConfirmDeleteSelectedContent(int keyCode, int lastKeyPressed, ShiftTableType shiftTableType)
        {
            bool containsReadonlyMarkup;

            if (this.designApplication.CheckingSectionSelectionWithEditing(keyCode, out containsReadonlyMarkup) &&
                !containsReadonlyMarkup)
            {
                return false;
            }

            var response = this.DesignApplication.ConfirmDeleteSelectedContent(shiftTableType, keyCode, lastKeyPressed);

            if (!response.AllowDelete)
            {
                return false;
            }

            // Only Backspace takes this branch. UpdateTableTags calls back into this method with
            // Keys.Delete, so that nested call never enters this branch again.
            if (keyCode == (int)Keys.Back && response.ShiftTableType != ShiftTableType.None)
            {
                var tableResponse = this.UpdateTableTags(response.ShiftTableType, false);

                if (!tableResponse.Header.Status)
                {
                    string errorMessage = string.Empty;
                    foreach (var message in tableResponse.Header.Messages)
                    {
                        errorMessage += message.Description + Environment.NewLine;
                    }

                    // If the user declines the tagged-row prompt inside UpdateTableTags, the
                    // result is a failed status with no messages. The empty text then stops any
                    // box from showing.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        ApplicationMessageBox.Show(
                            errorMessage,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception counts as a refusal, so the key handler suppresses the keystroke.
        /// AdjustingBookmark runs before the host's edit confirmation. The orphaned items the host
        /// reports are not used here.
        /// </summary>
        private bool ConfirmContentEdit(System.Windows.Forms.KeyEventArgs arg)
        {
            try
            {
                bool containsReadonlyMarkup;
                if (this.designApplication.CheckingSectionSelectionWithEditing(arg.KeyValue, out containsReadonlyMarkup) && !containsReadonlyMarkup)
                {
                    return false;
                }

                this.designApplication.AdjustingBookmark(arg);

                List<OrphanedItem> unIdentifiableItems;

                if (this.designApplication.ConfirmContentEdit(arg, out unIdentifiableItems))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion //#region Event Handlers

        #region Events Published up from DesignApplication

        // Propigates the association between a selected noteblock and a tagged cell.
        public event MetaDataDroppedHandler MetaDataDropped;

        /// <summary>
        /// Occurs when the keydown event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void designerAppWindow_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            {
                // Each early return leaves SuppressKeyPress false, so typing while logged out and
                // every Alt or Ctrl combination reach the document unchanged. Only plain keys are
                // screened. If an exception escapes, it is logged and SuppressKeyPress keeps the
                // value it had.
                try
                {
                    if (!IsLoggedIn)
                    {
                        e.SuppressKeyPress = false;
                        return;
                    }

                    if (e.Alt)
                    {
                        e.SuppressKeyPress = false;
                        return;
                    }

                    if (e.Control)
                    {
                        e.SuppressKeyPress = false;
                        return;
                    }

                    // Delete and Backspace go to the delete confirmation along with the previous
                    // key, and then this key is recorded. For example, Backspace after Delete
                    // passes key code 8 with lastKeyPressed 46.
                    if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
                    {
                        e.SuppressKeyPress = !ConfirmDeleteSelectedContent(e.KeyValue, this.lastKeyPressed);

                        this.lastKeyPressed = (int)e.KeyCode;
                        return;
                    }

                    // Every other plain key is recorded first, then treated as a content edit that
                    // the host may refuse.
                    this.lastKeyPressed = (int)e.KeyCode;

                    //// Only changes of the content are of concern (content being what is a part of a noteblock),
                    //// not just the tags themselves.  Everything bound by some kind of tag.
                    e.SuppressKeyPress = !this.ConfirmContentEdit(e);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Raises the event again for this controller's own subscribers, with the controller as
        /// sender. Nothing happens when there are no subscribers.
        /// </summary>
        private void designApplication_MetaDataDropped(object sender, MetaDataDroppedArgs args)
        {
            if (this.MetaDataDropped != null)
            {
                this.MetaDataDropped(this, args);
            }
        }

        /// <summary>
        /// Goes through the protected OnDesignApplicationSelectionChanged, so the cached selection
        /// state is updated before the router is told.
        /// </summary>
        private void designApplication_SelectionChanged(object sender, SelectionChangedArgs args)
        {
            this.OnDesignApplicationSelectionChanged(sender, args);
        }

        /// <summary>
        /// The region and section forwarders drop the event when there is no router. Otherwise they
        /// forward it with the controller, not the host, as sender.
        /// </summary>
        private void designApplication_SelectedRegionChanged(object sender, SelectedRegionChangedArgs args)
        {
            if (this.designerEventRouter != null)
            {
                this.designerEventRouter.OnSelectedRegionChanged(this, args);
            }
        }

        private void designApplication_SelectedSectionChanged(object sender, SelectedSectionChangedArgs args)
        {
            if (this.designerEventRouter != null)
            {
                this.designerEventRouter.OnSelectedSectionChanged(this, args);
            }
        }

        /// <summary>
        /// Designers the event router document changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ActiveDesignDocumentChangedEventArgs"/> instance containing the event data.</param>
        private void DesignerEventRouter_ActiveDesignDocumentChanged(object sender, ActiveDesignDocumentChangedEventArgs args)
        {
            // On close, the pane is removed using the host's current container identity, not one
            // carried by the event. On open, the document is unprotected and any leftover review
            // highlighting and filter definition are cleared. The ribbon is refreshed in every
            // case, so MyVSTOMenuHandler must be set by then.
            var changedType = args.ChangeType;

            if (changedType == ActiveDesignDocumentChangedChangeType.Closed)
            {
                this.RemoveTaskPane(this.designApplication.GetDocumentContainerIdentity());
            }
            else if (changedType == ActiveDesignDocumentChangedChangeType.Opened)
            {
                DesignApplication.GetActiveDesignDocument().Unprotect();

                this.designApplication.ClearReviewHighlighting();

                this.MyApplicationControlsInterface.ClearReviewFilterDefinition();
            }

            this.MyVSTOMenuHandler.InvalidateAllControls();
        }

        /// <summary>
        /// Caches the selection type and the table flag first. It then forwards with the original
        /// sender, so router listeners see the host object.
        /// </summary>
        protected void OnDesignApplicationSelectionChanged(object sender, SelectionChangedArgs args)
        {
            this.CurrentSelectionType = args.SelectionType;
            this.CurrentSelectionInTable = args.InTable;

            if (this.designerEventRouter != null)
            {
                this.designerEventRouter.OnSelectionChanged(sender, args);
            }
        }

        #endregion //Events Published up from Designer Application

        #region Wireup Designer Application Events

        /// <summary>
        /// Wireups the designer application events.
        /// </summary>
        private void WireupDesignApplicationEvents()
        {
            // Each handler attached here is detached in UnwireDesignerApplicationEvents, and the
            // two lists must stay in step.
            this.designApplication.MetaDataDropped += new MetaDataDroppedHandler(this.designApplication_MetaDataDropped);

            this.designApplication.SelectionChanged += new SelectionChangedHandler(this.designApplication_SelectionChanged);

            this.designApplication.SelectedRegionChanged += new SelectedRegionChangedHandler(this.designApplication_SelectedRegionChanged);
            this.designApplication.SelectedSectionChanged += new SelectedSectionChangedHandler(this.designApplication_SelectedSectionChanged);

            this.designApplication.NewDocument += this.NewDocument;

            this.designApplication.DocumentOpen += this.DocumentOpen;

            this.designApplication.DocumentClosed += this.DocumentClosed;

            this.designApplication.DocumentActivated += this.DocumentActivated;

            this.designApplication.DocumentBeforeSave += this.DocumentBeforeSave;
        }

        /// <summary>
        /// Ignores the event while logged out, like the other document handlers. It works on the
        /// document named by the event. After clearing, IsHighlightingEnabled becomes true only
        /// when CurrentHighlightTypes is None. The ribbon is refreshed before SaveFolio receives
        /// the path and the save-as flag.
        /// </summary>
        private void DocumentBeforeSave(object sender, DocumentBeforeSaveEventArgs e)
        {
            if (!IsLoggedIn)
            {
                return;
            }

            var doc = DesignApplication.GetDesignDocument(e.DocumentContainerIdentity);

            //clear review highlighting before saving so highlighting doesn't appear on server data.
            doc.ClearReviewHighlighting(true);
            doc.IsHighlightingEnabled = doc.CurrentHighlightTypes == HighlightTypes.None;

            this.MyVSTOMenuHandler.InvalidateAllControls();

            this.MyApplicationControlsInterface.SaveFolio(e.DocumentContainerIdentity, e.DocumentPath, e.SaveAs);
        }

        /// <summary>
        /// Opens the folio unless the data manager already knows the document, then makes sure a
        /// task pane exists. For a known document in Word, AddTaskPane only shows its existing pane
        /// and hides the others.
        /// </summary>
        private void DocumentActivated(object sender, DocumentOperationEventArgs e)
        {
            if (!IsLoggedIn)
            {
                return;
            }

            OpenActiveDocument(e.DocumentPath);

            AddTaskPaneToActiveDocument();
        }

        /// <summary>
        /// Removes the task pane before closing the folio, using the identity carried by the event.
        /// </summary>
        private void DocumentClosed(object sender, DocumentAfterCloseEventArgs e)
        {
            if (!IsLoggedIn)
            {
                return;
            }

            var documentId = (DocumentContainerIdentity) e.DocumentContainerIdentity;

            this.RemoveTaskPane(documentId);

            this.MyApplicationControlsInterface.CloseFolio(documentId, false);
        }

        /// <summary>
        /// New documents only get a task pane. No folio is opened for them here.
        /// </summary>
        private void NewDocument(object sender, DocumentOperationEventArgs e)
        {
            if (!IsLoggedIn)
            {
                return;
            }

            AddTaskPaneToActiveDocument();
        }

        private void DocumentOpen(object sender, DocumentOperationEventArgs e)
        {
            if (!IsLoggedIn)
            {
                return;
            }

            OpenActiveDocument(e.DocumentPath);

            AddTaskPaneToActiveDocument();
        }

        #endregion

        public void OpenActiveDocument()
        {
            OpenActiveDocument(null);
        }

        /// <summary>
        /// Skips documents the data manager already tracks, so repeated open or activate events do
        /// not open a folio again. When fullName is null, the active document's FullName is used as
        /// the path. The properties and content always come from the active document.
        /// </summary>
        public void OpenActiveDocument(string fullName)
        {
            if (DocumentDataManager.TheMgr.HasDocument(this.designApplication.GetDocumentContainerIdentity()))
            {
                return;
            }

            this.MyApplicationControlsInterface.OpenDesignDocument(
               this.designApplication.GetDocumentProperties(),
               GetDocumentContent(),
               fullName ?? this.designApplication.GetActiveDesignDocument().FullName);
        }

        #region Private Methods

        /// <summary>
        /// Unwires the designer application events.
        /// </summary>
        private void UnwireDesignerApplicationEvents()
        {
            this.designApplication.MetaDataDropped -= new MetaDataDroppedHandler(this.designApplication_MetaDataDropped);

            this.designApplication.SelectionChanged -= new SelectionChangedHandler(this.designApplication_SelectionChanged);

            this.designApplication.SelectedRegionChanged -= new SelectedRegionChangedHandler(this.designApplication_SelectedRegionChanged);
            this.designApplication.SelectedSectionChanged -= new SelectedSectionChangedHandler(this.designApplication_SelectedSectionChanged);

            this.designApplication.NewDocument -= this.NewDocument;

            this.designApplication.DocumentOpen -= this.DocumentOpen;

            this.designApplication.DocumentClosed -= this.DocumentClosed;

            this.designApplication.DocumentActivated -= this.DocumentActivated;

            this.designApplication.DocumentBeforeSave -= this.DocumentBeforeSave;
        }

        #endregion //#region Private Methods

        /// <summary>
        /// The three linked-item commands target the host's current container and its active
        /// document. GetActiveNoteTagger gives null when that document is not an INoteTagger, and
        /// that null is passed on unchanged.
        /// </summary>
        public void OpenLinkedItemforCurrentSelection()
        {
            GetApplicationControlsInterface().OpenLinkedItemForCurrentSelection(this.designApplication.GetDocumentContainerIdentity(), GetActiveNoteTagger());
        }

        public void UpdateLinkedItemforCurrentSelection()
        {
            GetApplicationControlsInterface().UpdateLinkedItemForCurrentSelection(this.designApplication.GetDocumentContainerIdentity(), GetActiveNoteTagger());
        }

        public void ManageLinkedItemforCurrentSelection()
        {
            GetApplicationControlsInterface().ManageLinkedItemForCurrentSelection(this.designApplication.GetDocumentContainerIdentity(), GetActiveNoteTagger());
        }

        public INoteTagger GetActiveNoteTagger()
        {
            return this.designApplication.GetActiveDesignDocument() as INoteTagger;
        }

        /// <summary>
        /// Does nothing until the menu handler is set. A null or empty id refreshes every ribbon
        /// control; any other id refreshes only the named control.
        /// </summary>
        public void InvalidateRibbonControl(string controlID)
        {
            if (MyVSTOMenuHandler == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(controlID))
            {
                MyVSTOMenuHandler.InvalidateControl(controlID);
            }
            else
            {
                MyVSTOMenuHandler.InvalidateAllControls();
            }
        }

        /// <summary>
        /// Returns false instead of throwing when no host is attached.
        /// </summary>
        public bool HasActiveFolio
        {
            get
            {
                return (DesignApplication != null) && DesignApplication.AreFoliosOpen;
            }
        }

        #region IDesignTemplate Members
        /// <summary>
        /// Activates, in the active document, the region built from the sheet name and detail block
        /// key.
        /// </summary>
        public void Activate(string sheetName, DetailBlockKey blockKey)
        {
            this.DesignApplication.GetActiveDesignDocument().ActivateRegion(new TemplateRegion(sheetName, new SelectionInfo(blockKey)));
        }

        public void Activate(string sheetName, RangeSelectionInfo range)
        {

        }

        public bool IsSheetVisible(string sheetName)
        {
            throw new NotImplementedException();
        }

        public bool IsSheetSelected(string name)
        {
            throw new NotImplementedException();
        }

        public bool IsSheetProtected(string name)
        {
            throw new NotImplementedException();
        }

        public void ActivateSheet(string name, bool forceReset)
        {

        }

        public void ActivateSheet(string sheetName)
        {

        }

        /// <summary>
        /// Creates a new worksheet with the given name.
        /// </summary>
        /// <param name="sheetName"></param>
        /// <param name="fp">Folio Properties</param>
        /// <param name="IsSummaryRowOnBottom"></param>
        /// <param name="IsSummaryColOnRight"></param>
        public void AddWorksheets(List<string> sheetNames, FolioProperties fp, bool IsSummaryRowOnBottom, bool IsSummaryColOnRight)
        {

        }

        public void BoldCells(string sheetName, IEnumerable<CellAddress> cellAddresses)
        {

        }

        public void Clear(string sheetName, TemplateRegion[] selection)
        {
            throw new NotImplementedException();
        }

        public void ClearContents()
        {
            throw new NotImplementedException();
        }

        public void ClearContents(string sheetName, TemplateRegion[] selection)
        {
            throw new NotImplementedException();
        }

        public void ClearHiddenSheet()
        {

        }

        /// <summary>
        /// Clearing, hiding and restoring highlights all run inside the active document's
        /// performance wrapper, so they need an active document.
        /// </summary>
        public void ClearHighlighting()
        {
            ExecuteWithAutomationPerformanceOptimization(() =>
            {
                this.DesignApplication.ClearReviewHighlighting();
            });
        }

        /// <summary>
        /// Returns quietly when the region is null, when it selects no noteblock, or when the host
        /// finds no noteblock for it. Only the first sub-region's block key has its markup removed,
        /// even when the region holds several.
        /// </summary>
        public void ClearValue(TemplateRegion tr)
        {
            if (tr == null || !tr.CheckIfNoteblockSelected())
            {
                return;
            }
            var NoteBlock = this.DesignApplication.GetNoteblock(tr);

            if (NoteBlock == null)
            {
                return;
            }

            NoteBlock.RemoveMarkup(tr.MyRegions[0].BlockKey);
        }

        public void CreateRecentlyUsedMenusList()
        {

        }

        /// <summary>
        /// Reports true on every call.
        /// </summary>
        public bool CurrentMenuButtonModeIsDesignMode
        {
            get { return true; }
        }

        public void DeleteWorksheets(string[] name)
        {

        }

        public void EnableDisableSheetMenuButtons(bool designmode)
        {

        }

        public void EnableDisableSupressRows(bool enable)
        {

        }

        public void EnableDisableLabels(bool enable)
        {

        }

        public void EnableDisableSelectionRefresh(bool enable)
        {

        }

        public void EnableDisableWorkbookPropertiesButton(bool enable)
        {

        }

        public void EnableDisableParameterButton(bool enable)
        {

        }

        public void EnableDisableCellExplorer(bool enable)
        {

        }

        public void EnableDisableVisibilityOptions(bool enable)
        {

        }

        public bool IsExcelAppInCutOrCopyMode
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns null when there is no active document.
        /// </summary>
        public string GetActiveSheetName()
        {
            return this.DesignApplication.GetActiveDesignDocument()?.GetActiveSheetName();
        }

        /// <summary>
        /// Returns a new default CellValueInfo for any sheet, row or column.
        /// </summary>
        public CellValueInfo GetCellValueInfo(string sheetName, int row, int col)
        {
            return new CellValueInfo();
        }

        public double GetColumnWidth(string sheetName, int col)
        {
            throw new NotImplementedException();
        }

        public void GetMaxRowColInfo(ref int maxCol)
        {
            throw new NotImplementedException();
        }

        public TemplateRegion[] GetSelectedAreas()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetSelectedAreas();
        }

        public TemplateRegion[] GetSelectedRegions()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetSelectedRegions();
        }

        /// <summary>
        /// Merges a multi-region selection into one TemplateRegion. No selection gives null, and a
        /// single region is returned as it is. Otherwise the sheet name comes from the first region
        /// and the sub-regions are appended in order. For example, regions holding 2, 1 and 3
        /// sub-regions give one region listing 6.
        /// </summary>
        public TemplateRegion GetSelectedTemplateRegion()
        {
            var selectedRegions = GetSelectedRegions();

            if (selectedRegions == null || selectedRegions.Length == 0)
            {
                return null;
            }

            if (selectedRegions.Length == 1)
            {
                return selectedRegions[0];
            }

            var selectedRegion = new TemplateRegion(selectedRegions[0].SheetName, selectedRegions[0].MyRegions);

            for (int i = 1; i < selectedRegions.Length; ++i)
            {
                selectedRegion.MyRegions.AddRange(selectedRegions[i].MyRegions);
            }

            return selectedRegion;
        }

        public string[] GetSelectedSheetNames()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetSelectedSheetNames();
        }

        public Dictionary<string, int> GetSheetIndexInfo()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetSheetIndexInfo();
        }

        public string[] GetSheetNames()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetSheetNames();
        }

        public void GetSummaryRowPosInfo(string sheetName, bool isRow, ref bool isSumaryRowLast)
        {

        }

        public string GetTemplateKey()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetTemplateKey();
        }

        public void HideHighlighting()
        {
            ExecuteWithAutomationPerformanceOptimization(() =>
            {
                this.DesignApplication.HideReviewHighlighting();
            });
        }

        /// <summary>
        /// Turns each key into a TemplateRegion on its own sheet, using a detail block key built
        /// from the key's block key. Null input or disabled highlighting leaves the stage as not
        /// started. The selection is collapsed on every path. RunReviewFilter treats any stage
        /// other than completed as a failure.
        /// </summary>
        public HighlightStage HighlightReviewRegions(IEnumerable<IRegionKey> regions)
        {
            var stage = HighlightStage.HighlightStageNotStarted;
            if (regions != null && HighlightingEnabled)
            {
                stage = DesignApplication.ApplyReviewHighlighting(regions.Select(x => new TemplateRegion(x.SheetName, new SelectionInfo(new DetailBlockKey(x.MyBlockKey)))).ToList());
            }
            else
                stage = HighlightStage.HighlightStageNotStarted;

            this.designApplication.CollapseSelection();
            return stage;
        }

        /// <summary>
        /// Throws NullReferenceException when the host has no active design document, because the
        /// wrapper belongs to that document.
        /// </summary>
        private void ExecuteWithAutomationPerformanceOptimization(Action action)
        {
            this.designApplication.GetActiveDesignDocument().ExecuteWithAutomationPerformanceOptimization(action);
        }

        /// <summary>
        /// These two calls work as a pair. The infos returned by
        /// RemoveContentControlsForPerformance are what ReApplyContentControl takes back.
        /// </summary>
        public void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs)
        {
            this.designApplication.GetActiveDesignDocument().RemoveContentControlsForPerformance(blockIds, out removedCCs);
        }

        public void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs)
        {
            this.designApplication.GetActiveDesignDocument().ReApplyContentControl(removedCCs);
        }

        /// <summary>
        /// Both window handles are read first, so the host needs an active document window at this
        /// point. The listener is created only once. Later calls keep the existing one until
        /// OnShutdown releases it.
        /// </summary>
        public void InitializeSystemHooks()
        {
            var handle = this.designApplication.ApplicationWindow.Handle;
            var activeWindow = this.designApplication.ActiveDocumentWindow.Handle;

            // Initialize key listener, to check when user is trying to delete.
            if (this.designerAppWindowKeyListener == null)
            {
                this.designerAppWindowKeyListener = new WindowKeyListener(handle, activeWindow);
                this.designerAppWindowKeyListener.KeyDown += this.designerAppWindow_KeyDown;
            }

        }

        public bool IsProtected()
        {
            return this.DesignApplication.GetActiveDesignDocument().IsProtected();
        }

        /// <summary>
        /// Reports 4 on every call.
        /// </summary>
        public int MaximumRecentFilesCount
        {
            get { return 4; }
        }

        /// <summary>
        /// Any exception from the host is caught and reported as false, with no detail passed to
        /// the caller.
        /// </summary>
        public bool Protect()
        {
            try
            {
                this.DesignApplication.ProtectActiveDocument();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void ReapplyReviewHighlights()
        {
            ExecuteWithAutomationPerformanceOptimization(() =>
            {
                this.DesignApplication.RestoreReviewHighlighting();
            });
        }

        public void ResetCell(string sheetName, SelectionInfo si, RangeAction action)
        {

        }

        public void ResetFolio(bool initKeyListener)
        {

        }

        public void Select(string sheetName, RangeSelectionInfo range)
        {
            throw new NotImplementedException();
        }

        public void SelectCell(string sheetName, int row, int col)
        {
            throw new NotImplementedException();
        }

        public void SetCellValueInfo(string sheetName, IEnumerable<CellValueInfo> cellValueInfo)
        {
            throw new NotImplementedException();
        }

        public void SetColumnWidth(string sheetName, int col, double width)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     This method is used by designmode feature.  It goes to every cell and formats text based on the types.
        /// </summary>
        public void SetDesignModeDisplay(string sheetName, DesignModeCollections<DesignDisplayBase> designObjects,
            ref DesignModeCollections<ExcelFormat> origFormatCol, bool designOn)
        {

        }

        /// <summary>
        /// Turns on/off Excel Alert Message, which is a dialog box.
        /// </summary>
        /// <param name="flag">True, turning it on, false, turning off.</param>
        /// <param name="origFlag">The original DisplayAlerts boolean value</param>
        public void SetDisplayAlerts(bool flag, out bool origFlag)
        {
            this.DesignApplication.SetDisplayAlerts(flag, out origFlag);
        }

        /// <summary>
        /// Copies selected range in Excel and saves as a new file. Creates a corresponding note block object/tag in Word.
        /// </summary>
        /// <param name="myRangeName">Name of the Excel table.</param>
        /// <param name="newFileName">Path location and filename where the detail will be saved.</param>
        /// <param name="myRange">The Excel range.</param>
        /// <param name="rowIds">An array containing the row IDs corresponding to detail rows of the Excel sheet. This will
        /// only be used when converting an enterprise type role folio.  In other cases, this array
        /// will remain as an empty array.</param>
        /// <param name="colIds">An array containing the column IDs corresponding to detail columns of the Excel sheet. This will
        /// only be used when converting an enterprise type role folio.  In other cases, this array
        /// will remain as an empty array.</param>
        /// <param name="tableBlockId">(Output) The block ID of the table corresponding to the excel range</param>
        /// <param name="errorInfo"></param>
        public bool PublishExcelLink(string myRangeName, string newFileName, object myRange, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, ref string tableBlockId, out ErrorInfo errorInfo)
        {
            // Set first so errorInfo has a value on every path. The host's out argument then
            // overwrites it.
            errorInfo = null;

            var succeed = this.DesignApplication.GetActiveDesignDocument().PublishExcelLink(
                myRangeName,
                newFileName,
                myRange,
                rowIds,
                colIds,
                ref tableBlockId, out errorInfo);

            return succeed;
        }

        public bool CurrentSelectionInsideTable()
        {
            return this.DesignApplication.GetActiveDesignDocument().CurrentSelectionInsideTable();
        }

        public void HighlightDestination(Guid blockId)
        {
            this.DesignApplication.GetActiveDesignDocument().HighlightDestination(blockId);
        }

        public bool CrossfireLinkInsideTable(Guid blockId)
        {
            return this.DesignApplication.GetActiveDesignDocument().CrossfireLinkInsideTable(blockId);
        }

        public bool IsShowingDetailTaggingParagraph
        {
            get { return this.DesignApplication.GetActiveDesignDocument().IsShowingDetailTaggingParagraph; }
        }

        public void ApplyCrossfireLinkTreeItem(object item)
        {
            this.DesignApplication.GetActiveDesignDocument().ApplyCrossfireLinkTreeItem(item);
        }

        public void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger)
        {
            this.designApplication.GetActiveDesignDocument().ShowLinkManager(path, linkedFolioDisplayInfo, noteTagger);
        }

        public void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger, string message, Color messageColor)
        {
            this.designApplication.GetActiveDesignDocument().ShowLinkManager(path, linkedFolioDisplayInfo, noteTagger, message, messageColor);
        }

        public void CloseLinkManager()
        {
            this.designApplication.GetActiveDesignDocument().CloseLinkManager();
        }

        public void HighlightDestinationParagraph(Guid blockId)
        {
            this.DesignApplication.GetActiveDesignDocument().HighlightDestinationParagraph(blockId);
        }

        public bool DisplayRefreshedExcelLinkData(DocumentContainerIdentity id, object lui, SourceExcelLinkDetail sourceExcelLinkDetail, DestinationWordLinkDetail destinationWordLink, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, DetailTable oldDetailTable, ref DetailTable newDetailTable, out ErrorInfo errorInfo)
        {
            // Checks the identity before touching the host. It then works on the identified
            // document rather than the active one, so it can refresh a document that is not in
            // front.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            errorInfo = null;

            var succeed = this.DesignApplication.GetDesignDocument(id).DisplayRefreshedExcelLinkData(lui, sourceExcelLinkDetail, destinationWordLink, rowIds, colIds, oldDetailTable, ref newDetailTable, out errorInfo);

            return succeed;
        }

        /// <summary>
        /// Sets the ignoreEvents flag with the passed in value and returns the original value.
        /// The default of ignoreEvents is false and it should be reset to false each time it's set to true.
        /// </summary>
        /// <param name="flag">Flag that determines whether or not to ignore events.</param>
        /// <param name="origFlag">The original value of ignoreEvents before updating.</param>
        public void SetIgnoreEvents(bool flag, out bool origFlag)
        {
            this.DesignApplication.SetIgnoreEvents(flag, out origFlag);
        }

        /// <summary>
        /// Reads the host's flag directly. Pair it with SetIgnoreEvents to save and later restore
        /// the value.
        /// </summary>
        public bool GetIgnoreEvents()
        {
            return this.designApplication.IgnoreEvents;
        }

        /// <summary>
        /// Sets the IsOpeningWorkbook flag with the passed in value and returns the original value.
        /// The default of IsOpeningWorkbook is false and it should be reset to false each time it's set to true.
        /// </summary>
        /// <param name="flag">Flag that determines whether or not to ignore events.</param>
        /// <param name="origFlag">The original value of ignoreEvents before updating.</param>
        public void SetIsOpeningWorkbook(bool flag, out bool origFlag)
        {
            // These two setters swap the host property here instead of asking the host to do it.
            // Callers restore the earlier state by passing origFlag back in.
            origFlag = this.DesignApplication.IsOpeningWorkbook;
            this.DesignApplication.IsOpeningWorkbook = flag;
        }

        /// <summary>
        /// Sets the IsSavingWorkbook flag with the passed in value and returns the original value.
        /// The default of IsSavingWorkbook is false and it should be reset to false each time it's set to true.
        /// </summary>
        /// <param name="flag">Flag that determines whether or not to ignore events.</param>
        /// <param name="origFlag">The original value of ignoreEvents before updating.</param>
        public void SetIsSavingWorkbook(bool flag, out bool origFlag)
        {
            origFlag = this.DesignApplication.IsSavingWorkbook;
            this.DesignApplication.IsSavingWorkbook = flag;
        }

        public void SetContentSectionTitle(Guid contentId, string newTitle)
        {
            this.DesignApplication.UpdateContentSectionTitle(contentId, newTitle);
        }

        /// <summary>
        /// Sets the number format of the cells in the selection.
        /// </summary>
        /// <param name="selInfo">Current selected range.</param>
        /// <param name="format">Format to set.</param>
        public void SetNumberFormat(string sheetName, SelectionInfo selInfo, string format)
        {

        }

        /// <summary>
        /// Turns on/off screen updating.
        /// </summary>
        /// <param name="flag">True, turning it on, false, turning it off.</param>
        /// <param name="origFlag">The original screen updating value in the Excel application.</param>
        public void SetScreenUpdating(bool flag, out bool origFlag)
        {
            this.DesignApplication.SetScreenUpdating(flag, out origFlag);
        }

        public void SetPagination(bool flag, out bool origFlag)
        {
            this.DesignApplication.SetPagination(flag, out origFlag);
        }

        /// <summary>
        /// Sets Excel's StatusBar text with the passed in message. To clear the status bar, the argument can be passed as
        /// the empty string.
        /// </summary>
        /// <param name="message">Message to show on the status bar. Pass in the empty string, to clear the status bar.</param>
        public void SetStatusBarMessage(string message)
        {
            this.DesignApplication.SetStatusBarMessage(message);
        }

        public void ToggleRowColumnSuppression(string ws, int[] rowsToHide, int[] colsToHide, bool hide)
        {

        }

        public bool TryApplyQueryResults(NuggetFolio folio, Guid sheetKey, CellResult[] cellResults, Dictionary<string, DisplayCacheItem> displayCache, int firstRowOfMetadata, bool isSuppressionMode, out IEnumerable<CellAddress> formulaCells)
        {
            throw new NotImplementedException();
        }

        public bool TryAutoFitColumn(string sheetName, int col, double maxWidth)
        {
            throw new NotImplementedException();
        }

        public bool TryDelete(string sheetName, int startPos, int count, bool isRow)
        {
            throw new NotImplementedException();
        }

        public bool TryGetNoteblock(string sheetName, string noteblockId, out INoteTagger noteblock)
        {
            return this.DesignApplication.GetActiveDesignDocument().TryGetNoteblock(sheetName, noteblockId, out noteblock);
        }

        public bool TryGetRangeFromAddressString(string sheetName, string address, out RangeSelectionInfo selectionInfo)
        {
            throw new NotImplementedException();
        }

        public bool TryInsert(string sheetName, int startPos, int count, bool isRow)
        {
            throw new NotImplementedException();
        }

        public bool TryMergeSheets(List<string> sheetNames, NuggetFolio otherNF, out string errorMsg)
        {
            throw new NotImplementedException();
        }

        public void UndoExcelChange()
        {
            throw new NotImplementedException();
        }

        public void Unprotect()
        {
            this.DesignApplication.UnprotectActiveDocument();
        }

        public void UpdateDesignModeDisplay(string sheetName, DesignModeCollections<DesignDisplayBase> resultsColl, DesignModeCollections<ExcelFormat> origFormatsColl, bool designModeOn)
        {

        }

        public void UpdateHiddenSheet()
        {

        }

        /// <summary>
        /// Gets the Workbook saved state.
        /// </summary>
        /// <returns></returns>
        public bool WorkbookSaved
        {
            // Passes the saved state of the host's active document through in both directions.
            get
            {
                return this.DesignApplication.ActiveDocumentSavedState;
            }
            set
            {
                this.DesignApplication.ActiveDocumentSavedState = value;
            }
        }

        public IDocumentProperties GetDocumentProperties()
        {
            return DesignApplication.GetDocumentProperties();
        }

        public void SetFolioInDesignDocument(string xmlFilePath)
        {
            this.DesignApplication.GetActiveDesignDocument().SetFolioInDesignDocument(xmlFilePath);
        }

        public void SetFolioInDesignDocument(DocumentContainerIdentity id, string xmlFilePath)
        {
            this.DesignApplication.GetDesignDocument(id).SetFolioInDesignDocument(xmlFilePath);
        }

        public string GetDocumentContent()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetDocumentContent();
        }

        public void SaveDesignDocument()
        {
            this.DesignApplication.GetActiveDesignDocument().SaveDesignDocument();
        }

        /// <summary>
        /// Gets the IDs of all the SectionInternals that reference the given block.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public IEnumerable<string> GetParentSectionIds(DetailBlockKey key)
        {
            // This should probably be moved to the managers.
            return this.DesignApplication.GetParentSectionIds(DocumentDataManager.TheMgr.GetContentSections(this.DesignApplication.GetDocumentContainerIdentity()), key);
        }

        /// <summary>
        /// The single-key lookups go straight to the host. Only GetParentSectionIds supplies
        /// content sections from the document data manager.
        /// </summary>
        public string GetParentSectionId(DetailBlockKey key)
        {
            // This should probably be moved to the managers.
            return this.DesignApplication.GetParentSectionId(key);
        }

        public string GetParentSectionId(Guid blockId)
        {
            // This should probably be moved to the managers.
            return this.DesignApplication.GetParentSectionId(blockId);
        }

        public bool DoesSelectionContainMarkup()
        {
            return this.DesignApplication.DoesSelectionContainMarkup();
        }

        public bool DoesSelectionSpanMarkup()
        {
            return this.DesignApplication.DoesSelectionSpanMarkup();
        }

        public void SetDesignerMultiUserMode(bool isMultiUserMode)
        {
            // Only records the flag on the host.
            this.DesignApplication.IsFolioInMultiUserMode = isMultiUserMode;
        }

        public bool TryUpdateTableWithAsposeExcelData(DetailTable detailTable, DocumentContainerIdentity id, object asposeWb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage)
        {
            // Checks the identity like DisplayRefreshedExcelLinkData, and updates the identified
            // document rather than the active one.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            var succeed = this.DesignApplication.GetDesignDocument(id).TryUpdateTableWithAsposeExcelData(detailTable, asposeWb, rangeName, rowIds, colIds, out errorMessage);

            return succeed;
        }

        public OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, String blockId, List<ContentSection> contentSections)
        {
            return this.designApplication.GetActiveDesignDocument().BuildOrphanedItem(nfc, blockId, contentSections);
        }

        public bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId)
        {
            return this.DesignApplication.GetActiveDesignDocument().TryCreateCellLevelLink(value, sourceRangeName, isFromTaggingParagraph, out cellId);
        }

        public bool UpdateBookMarkValue(string nfcId, string value)
        {
            return this.DesignApplication.GetActiveDesignDocument().UpdateBookMarkValue(nfcId, value);
        }

        public bool IsValidWordLocation(Guid id)
        {
            return this.DesignApplication.GetActiveDesignDocument().IsValidWordLocation(id);
        }

        public DetailTable GetDetailTableFromSelection()
        {
            return this.DesignApplication.GetActiveDesignDocument().GetDetailTableFromSelection();
        }

        public bool SetReportingSheetKey(string sheetName, Guid sheetKey)
        {
            // Reports false for every sheet and key.
            return false;
        }

        public void UpdateSheetNames()
        {
        }

        #endregion  //IDesignTemplate Members

        #region IWorksheet Members
        public void PopulateSheet(string sheetName, CellValueItemCollection cellValues, bool applyInMultipleBatches, bool overwrite, string numberFormat)
        {
            throw new NotImplementedException();
        }
        #endregion //IWorksheet Members

        #region IFindReplaceDialog Members

        public void ShowFindReplacePane()
        {
            throw new NotImplementedException();
        }

        public void CloseFindReplacePane()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ICrossfireTaskPaneUI Methods

        public void SetDocumentSaved(DocumentContainerIdentity documentId, bool saved)
        {
            // Because of the cast, the null test uses the comparison defined for Identity. A null
            // id throws before the host is asked anything.
            if ((Identity)documentId == null)
            {
                throw new ArgumentNullException("documentId");
            }

            this.designApplication.GetDesignDocument(documentId).Saved = saved;
        }

        /// <summary>
        /// Both properties report true on every call.
        /// </summary>
        public bool IsCalculationAutomatic
        {
            get { return true; }
        }

        public bool IsEditable
        {
            get { return true; }
        }

        #endregion

        #region Word specific commands

        public void OnShowDetailTaggingParagraph()
        {
            this.DesignApplication.GetActiveDesignDocument().ShowDetailTaggingParagraph();
        }

        public void CloseDetailParagraphControl()
        {
            this.DesignApplication.GetActiveDesignDocument().CloseDetailParagraphControl();
        }

        #endregion

        #region Responding to Excel Events

        /// <summary>
        /// The router-driven handlers unpack their arguments and act on the host: navigation,
        /// section updates and section removals. Updates, removals and changes then clear the
        /// review filter.
        /// </summary>
        private void designerEventRouter_NavigateContentSectionChanged(object sender, NavigateContentSectionChangedArgs args)
        {
            this.OnNavigateContentSectionChange(args.ChangedSection);
        }

        private void OnNavigateContentSectionChange(ContentSection section)
        {
            this.DesignApplication.NavigateToSection(section);
        }

        private void designerEventRouter_ContentSectionUpdated(object sender, ContentSectionUpdatedArgs args)
        {
            this.OnContentSectionUpdateChange(args.ChangedItem);
        }

        private void designerEventRouter_ContentSectionRemoved(object sender, ContentSectionRemovedArgs args)
        {
            this.OnContentSectionRemoved(args.SectionId, args.RemovewithContent);
        }

        private void designerEventRouter_ContentSectionChanged(object sender, ContentSectionChangedArgs args)
        {
            this.ClearReviewFilter(); // Review Filter results are not invalidated by edits; better to just clear the filter.
        }

        #endregion

        /// <summary>
        /// Runs the review filter on the active folio.
        /// </summary>
        /// <param name="filterParameters"></param>
        public void RunReviewFilter(FilterParameterPackage filterParameters)
        {
            // Any earlier filter is cleared first. With highlighting off, the wait form shows a
            // loading message. With highlighting on, a one-stage progress window of 100 units
            // appears, and DoEvents lets it paint before the filter runs.
            using (var formWait = new FormWait())
            {
                
                // ClearHighlighting(); here only affects to highlighting mode toggle. Review Filter creates much fewer highlights
                // than doing Highlighting > All, so highlighting mode may be in a "None" state, but we should primarily use the Review Filter.
                ExecuteWithAutomationPerformanceOptimization(() =>
                {
                    ClearReviewFilter();

                    var owner = ApplicationMessageBox.DefaultOwner;

                    if (!HighlightingEnabled)
                    {
                        formWait.Show(owner, StringResourceUtility.GetString("Jalvono.MAX.Crossfire.DesignerControls.Filters.Loading"), true);
                        formWait.Refresh();
                    }

                    WorkInProgressForm progress = null;

                    if (HighlightingEnabled)
                    {
                        var wizardTitle = StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.ShowMe");
                        progress = new WorkInProgressForm(wizardTitle) { CanCancel = false };
                        var stage = new Stage(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.RunReviewFilter"), 100);
                        progress.AddStage(stage);
                        progress.SetStage(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.RunReviewFilter"));
                        progress.MaximumUnits = 100;
                        progress.Show(owner);
                        Application.DoEvents();
                    }

                    // Runs the filter against the host's current container. The regions it returns
                    // are highlighted only for predefined filters.
                    var regions = this.MyApplicationControlsInterface.RunReviewFilter(this.designApplication.GetDocumentContainerIdentity(), filterParameters);

                    if (progress != null)
                    {
                        progress.StageCompleted(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.RunReviewFilter"));
                        progress.Close();
                    }

                    // When highlighting does not complete, the filter is cleared and
                    // PredefinedFilterType is set to null on the caller's own package.
                    // RunPredefinedReviewFilter returns that package, so callers can tell that
                    // highlighting did not finish.
                    if (filterParameters.PredefinedFilterType != null)
                    {
                        var stage = HighlightReviewRegions(regions);

                        if (stage != HighlightStage.HighlightStageCompleted) // stage will not be complete if the filter result is too big.
                        {
                            ClearReviewFilter();

                            // Restore the 'Show Me Changes' filter parameters  so that  this will still load
                            filterParameters.PredefinedFilterType = null;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The setter writes to the host only when the value differs, so assigning the current
        /// value does nothing here.
        /// </summary>
        public bool DocumentTrackChanges
        {
            get
            {
                return DesignApplication.DocumentTrackChanges;
            }
            set
            {
                if (DesignApplication.DocumentTrackChanges != value)
                {
                    DesignApplication.DocumentTrackChanges = value;
                }
            }
        }

        /// <summary>
        /// When document-level operations are not allowed for the current container, the user is
        /// told and the insert is refused.
        /// </summary>
        public bool ConfirmInsertPicture()
        {
            if (!this.AllowDocumentLevelOperations())
            {
                string message = StringResourceUtility.GetString("Briterel.Crossfire.VSTOCommon.VSTOController.InsertImageNotification");
                ApplicationMessageBox.Show(message, StringResourceUtility.GetString("Crossfire.Designer.CommentRemoval.Caption"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same check and message as ConfirmInsertPicture.
        /// </summary>
        public bool ConfirmChangePicture()
        {
            if (!this.AllowDocumentLevelOperations())
            {
                string message = StringResourceUtility.GetString("Briterel.Crossfire.VSTOCommon.VSTOController.InsertImageNotification");
                ApplicationMessageBox.Show(message, StringResourceUtility.GetString("Crossfire.Designer.CommentRemoval.Caption"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows an information message and then allows the hyperlink in every case.
        /// </summary>
        public bool ConfirmInsertHyperlink()
        {
            ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.VSTOCommon.VSTOController.Hyperlink"));

            return true;
        }

        /// <summary>
        /// The cut is allowed only when the host's pre-cut validations pass, and only then is
        /// isCutOperation set. An exception is logged and blocks the cut.
        /// </summary>
        public bool ConfirmCutOperation()
        {
            try
            {
                if (this.designApplication.PerformPreCutValidations())
                {
                    this.isCutOperation = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Copy is never refused. Clearing the flag sends the next paste down the copy path, even
        /// after an earlier cut that was never pasted.
        /// </summary>
        public bool ConfirmCopyOperation()
        {
            this.isCutOperation = false;
            return true;
        }

        /// <summary>
        /// Chooses the path from the flag left by the last cut or copy confirmation. The finally
        /// clears the flag after success, failure or exception, so a second paste after one cut
        /// runs as a copy-paste. Exceptions are logged and reported as false.
        /// </summary>
        public bool Paste()
        {
            try
            {
                if (this.isCutOperation)
                {
                    return PerformPasteAfterCut();
                }
                else
                {
                    return this.PerformPasteAfterCopy();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
            finally
            {
                this.isCutOperation = false;
            }
        }

        #region Private Methods

        /// <summary>
        /// Performs Paste operation after cut in the designated table or inpage selection.
        /// </summary>
        /// <returns>A value indicating if the paste was successful.</returns>
        private bool PerformPasteAfterCut()
        {
            // The host pastes against the container's content sections and reports the sections it
            // changed. On success the router is told of a content change with an empty section id.
            List<ContentSection> updatedContentSections;
            List<OrphanedItem> orphanedItems;
            DocumentContainerIdentity containerIdentity = this.designApplication.GetDocumentContainerIdentity();
            if (this.designApplication.PerformPasteAfterCut(DocumentDataManager.TheMgr.GetContentSections(containerIdentity), out updatedContentSections, out orphanedItems))
            {
                if (this.designerEventRouter != null)
                {
                    this.designerEventRouter.OnContentSectionChanged(this, new ContentSectionChangedArgs(string.Empty));
                }

                // One Paste activity header is built and shared by every updated section. Each
                // section is written through folioProvider with the current user's name and email,
                // its lock state, index and progression status. The provider is called once per
                // updated section.
                List<ActivityHeader> activityHeaders = new List<ActivityHeader>();
                activityHeaders.Add(new ActivityHeader(OperationType.Paste, "Paste"));

                foreach (var section in updatedContentSections)
                {
                    ContentData contentData = new ContentData()
                    {
                        Id = section.RecId,
                        UserName = SessionMgr.TheMgr.CurrentUser.UserName,
                        UserEmail = SessionMgr.TheMgr.CurrentUser.EmailAddress,
                        Reason = "Paste",
                        Locked = section.IsLocked(),
                        Index = section.Index,
                        State = ActivityState.None,
                        OperationType = OperationType.Paste,
                        Status = section.CurrentActivityInfo.ProgressionStatus,
                        ActivityHeaders = activityHeaders
                    };

                    folioProvider.UpdateContentSection(containerIdentity, contentData);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Performs Paste operation after copy in the designated table or inpage selection.
        /// </summary>
        /// <returns>A value indicating if the paste was successful.</returns>
        private bool PerformPasteAfterCopy()
        {
            // Pasting over a table that already carries an Excel link needs a Yes answer, and No
            // is the default button. Declining returns false without pasting. On the other path
            // the method reports true once the host paste has been called, and the orphaned items
            // are not used further.
            var orphanedItems = new List<OrphanedItem>();

            // For Excel links, don't allow for a fresh one to be added.  If the link
            // is already there, allow it to be overwritten, but only with deference
            // to the destination document.
            if (this.MyApplicationControlsInterface.IsCurrentSelectionExcelLinkedTable(this.designApplication.GetDocumentContainerIdentity(), theMgr.GetActiveNoteTagger()))
            {
                if (ApplicationMessageBox.Show(
                        Strings.ActionRemovingLinksWarning,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.None,
                        MessageBoxDefaultButton.Button2)
                    == DialogResult.Yes)
                {
                    return this.designApplication.PerformPasteAfterCopy(out orphanedItems);
                }

                return false;
            }
            else
            {
                designApplication.PerformPasteAfterCopy(out orphanedItems);

                return true;
            }
        }

        #endregion //#region Private Methods

        /// <summary>
        /// Static, so it can run without an instance. It uses the default message box owner set in
        /// StartupInitialization.
        /// </summary>
        public static void ShowAboutDialog()
        {
            var userName = LocalCacheMgr.TheMgr.CurrentUserName;

            AboutForm.Show(ApplicationMessageBox.DefaultOwner, CommonStrings.ProductName, ResourcesHelper.CopyrightText, userName);
        }

        public void ShowHelp()
        {
            this.MyApplicationControlsInterface.ShowHelp();
        }

        /// <summary>
        /// Returns null when a run is already in progress, when the tagging paragraph is shown, or
        /// when no package is built. The finally resets isProcessing on every path, including those
        /// early returns. A filter runs only when the package names a predefined type. Navigation
        /// happens either way: to the filter's section for section-based filters, otherwise to
        /// null.
        /// </summary>
        internal FilterParameterPackage RunPredefinedReviewFilter(PredefinedFilterType filterType)
        {
            if (this.isProcessing)
            {
                return null;
            }

            try
            {
                this.isProcessing = true;
                DesignApplication.CollapseSelection();

                if (this.IsShowingDetailTaggingParagraph)
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.ShowMe.TaggingPopupVisible"));
                    return null;
                }

                FilterParameterPackage filterParameters = MyApplicationControlsInterface.BuildPredefinedReviewFilter(filterType);

                if (filterParameters == null)
                {
                    return null;
                }

                if (filterParameters.PredefinedFilterType != null)
                {
                    this.RunReviewFilter(filterParameters);
                }

                // For section-based filters, SectionId must parse as a Guid. The Guid constructor
                // throws for a null or badly formed string.
                this.designApplication.NavigateToSection(filterParameters.IsSectionBasedFilter ? new ContentSection(new Guid(filterParameters.SectionId)) : null);

                return filterParameters;
            }
            finally
            {
                this.isProcessing = false;
            }
        }

        /// <summary>
        /// Clears the review filter by resetting Word delegates
        /// to no-ops. 
        /// </summary>
        internal void ClearReviewFilter()
        {
            // While the tagging paragraph is visible, the user is told and nothing is cleared.
            // Every edit handler that calls this shows the same message in that state. Otherwise
            // the stored filter definition is cleared first, then the highlights.
            if (this.IsShowingDetailTaggingParagraph)
            {
                ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.ShowMe.TaggingPopupVisible"));
                return;
            }

            this.MyApplicationControlsInterface.ClearReviewFilterDefinition();
            this.ClearHighlighting();
        }

        /// <summary>
        /// Runs review filter again, based on last request.
        /// </summary>
        internal void RefreshReviewFilter()
        {
            // Runs the filter again with whatever definition the manager kept from the last run,
            // for the host's current container.
            ExecuteWithAutomationPerformanceOptimization(() =>
            {
                MyApplicationControlsInterface.RefreshReviewFilter(designApplication.GetDocumentContainerIdentity());
            });
        }

        public bool HighlightingEnabled
        {
            get
            {
                // Returns false when there is no active document, so RunReviewFilter and
                // HighlightReviewRegions skip highlighting.
                return this.DesignApplication.GetActiveDesignDocument()?.IsHighlightingEnabled ?? false;
            }
        }

        /// <summary>
        /// Called when a content section changes. This method will pass the Content Item onto the business logic layer,
        /// which in turn will pass it along to the AE folio.
        /// </summary>
        /// <param name="item">The item.</param>
        private void OnContentSectionUpdateChange(ILockableItem item)
        {
            // All ribbon controls are refreshed only when the updated item is a ContentDocument
            // rather than a single section.
            this.DesignApplication.UpdateContentSection(item);
            this.ClearReviewFilter(); // Review Filter results are not invalidated by edits; better to just clear the filter.

            if (item is ContentDocument)
            {
                this.InvalidateRibbonControl(null);
            }
        }

        /// <summary>
        /// Called when a content section is removed.
        /// </summary>
        /// <param name="sectionId">The id of the content section being removed.</param>
        /// <param name="removeWithContent">If set to <c>true</c> remove the section with content.</param>
        private void OnContentSectionRemoved(Guid sectionId, bool removeWithContent)
        {
            // Removes the section from the active document, with or without its content as the
            // flag says, then clears the filter.
            this.DesignApplication.GetActiveDesignDocument().RemoveContentSection(sectionId, removeWithContent);
            this.ClearReviewFilter(); // Review Filter results are not invalidated by the edits; better to just clear filter.
        }

        /// <summary>
        /// The response's Status tells whether the table operation went through, and errors are
        /// added as messages. The type is first normalised by UpdateTableShiftType. Deletes may
        /// then be confirmed, and the detail table under the selection is told of inserted or
        /// deleted rows and columns. Finally the host applies the shift. Any exception is logged
        /// and becomes a failed status carrying its message.
        /// </summary>
        public TableOperationResponse UpdateTableTags(ShiftTableType shiftTableType, bool confirmDeletion)
        {
            TableOperationResponse response = new TableOperationResponse();
            response.Header.Status = false;

            try
            {
                TableSelectionCoordinate tsc = this.designApplication.GetActiveDesignDocument().GetTableSelectionCoordinates();
                response = this.UpdateTableShiftType(shiftTableType, tsc);

                if (!response.Header.Status)
                {
                    return response;
                }

                // From here on shiftTableType holds the normalised type, for example
                // TableColumnsDelete in place of TableRowsOrColumnsOrCellsDelete.
                shiftTableType = response.ShiftTableType;

                // A new failed response is used from here on, so messages from the normalisation
                // step do not carry into the result.
                response = new TableOperationResponse();
                response.Header.Status = false;

                if (shiftTableType == ShiftTableType.TableRowsDelete ||
                    shiftTableType == ShiftTableType.TableColumnsDelete ||
                    shiftTableType == ShiftTableType.TableRowsOrColumnsOrCellsDelete ||
                    shiftTableType == ShiftTableType.TableDelete)
                {
                    // The confirmation passes Keys.Delete for both key codes. If the user or host
                    // refuses, the response reports success with nothing done, so callers show no
                    // error.
                    if (confirmDeletion)
                    {
                        if (!this.ConfirmDeleteSelectedContent((int)Keys.Delete, (int)Keys.Delete, shiftTableType))
                        {
                            response.Header.Status = true;
                            return response;
                        }
                    }
                }

                var documentId = this.designApplication.GetDocumentContainerIdentity();
                var region = DocumentDataManager.TheMgr.GetSelectedTemplateRegion(documentId);
                var excelSheet = DocumentDataManager.TheMgr.GetActiveDesignSheetInfo(documentId);

                // The sheet info uses the active design sheet's key with index 0 and the fixed
                // name Document, the same name the region key below uses.
                SheetInfo si = new SheetInfo(excelSheet.SheetKey, 0, "Document");

                DetailTable detailTable = this.designApplication.GetActiveDesignDocument().GetDetailTableFromSelection();

                // When the selection is not in a detail table, no table bookkeeping runs, but the
                // host still processes the shift.
                if (detailTable != null)
                {
                    // Row inserts pass an anchor row and a count. For example, a selection
                    // starting at row 3 and spanning 2 rows inserts 2 rows at anchor 3 when
                    // inserting above. When inserting below, the anchor is 4 (3 + 2 - 1) and the
                    // after flag is true. Columns follow the same rule with the start column and
                    // column count.
                    if (shiftTableType == ShiftTableType.TableRowsInsertAboveWord)
                    {
                        detailTable.OnInsertRows(new InsertRangeArgs(detailTable.BlockId, tsc.Start.Row, tsc.RowCount, false, si));
                    }
                    else if (shiftTableType == ShiftTableType.TableRowsInsertBelowWord)
                    {
                        detailTable.OnInsertRows(new InsertRangeArgs(detailTable.BlockId, tsc.Start.Row + tsc.RowCount - 1, tsc.RowCount, true, si));
                    }
                    else if (shiftTableType == ShiftTableType.TableColumnsInsertLeft)
                    {
                        // Column inserts identify the table by detailTable.Id, while row inserts
                        // use detailTable.BlockId.
                        detailTable.OnInsertColumns(new InsertRangeArgs(detailTable.Id.ToString(), tsc.Start.Column, tsc.ColumnCount, false, si));
                    }
                    else if (shiftTableType == ShiftTableType.TableColumnsInsertRight)
                    {
                        detailTable.OnInsertColumns(new InsertRangeArgs(detailTable.Id.ToString(), tsc.Start.Column + tsc.ColumnCount - 1, tsc.ColumnCount, true, si));
                    }
                    else if (shiftTableType == ShiftTableType.TableRowsDelete || shiftTableType == ShiftTableType.TableColumnsDelete)
                    {
                        // Deletes need the first region's noteblock id, the current user, and the
                        // selection's section name, id and start position. All are gathered before
                        // the table changes.
                        var noteBlockId = region.MyRegions[0].BlockKey.NoteblockId;
                        var user = SessionMgr.TheMgr.CurrentUser.UserName;
                        var contentSections = DocumentDataManager.TheMgr.GetContentSections(this.designApplication.GetDocumentContainerIdentity());

                        var iDesignTemplate = this.designApplication.GetActiveDesignDocument();
                        var currentSelectedRangeSectionName = iDesignTemplate.GetCurrentSelectionSectionName(contentSections);
                        var currentSelectedRangeStartPosition = iDesignTemplate.GetCurrentSelectionRangeStartPosition();
                        var currentSelectedRangeSectionId = iDesignTemplate.GetCurrentSelectionSectionId(contentSections);

                        List<OrphanedItem> unIdentifiableItems;

                        if (shiftTableType == ShiftTableType.TableRowsDelete)
                        {
                            var deletedRangeArgs = new DeleteRangeArgs(detailTable.Id.ToString(), tsc.Start.Row, tsc.RowCount, user, noteBlockId, currentSelectedRangeSectionName, currentSelectedRangeSectionId, currentSelectedRangeStartPosition, si);

                            // If any row being removed carries markup, the user must answer Yes.
                            // Answering No returns a failed status with no messages, and the host
                            // never processes the shift.
                            if (detailTable.SelectedRowsHaveMarkups(deletedRangeArgs))
                            {
                                string confirmDeleteTagged = StringResourceUtility.GetString("Crossfire.DeleteContent.ConfirmDeleteTagged");
                                if (ApplicationMessageBox.Show(confirmDeleteTagged, MessageBoxButtons.YesNo) != DialogResult.Yes)
                                {
                                    response.Header.Status = false;
                                    return response;
                                }
                            }

                            detailTable.OnDeleteRows(deletedRangeArgs, out unIdentifiableItems);
                        }
                        else
                        {
                            var deletedRangeArgs = new DeleteRangeArgs(detailTable.Id.ToString(), tsc.Start.Column, tsc.ColumnCount, user, noteBlockId, currentSelectedRangeSectionName, currentSelectedRangeSectionId, currentSelectedRangeStartPosition, si);

                            // The same confirmation, checked against the selected columns.
                            if (detailTable.SelectedColsHaveMarkups(deletedRangeArgs))
                            {
                                string confirmDeleteTagged = StringResourceUtility.GetString("Crossfire.DeleteContent.ConfirmDeleteTagged");
                                if (ApplicationMessageBox.Show(confirmDeleteTagged, MessageBoxButtons.YesNo) != DialogResult.Yes)
                                {
                                    response.Header.Status = false;
                                    return response;
                                }
                            }

                            detailTable.OnDeleteColumns(deletedRangeArgs, out unIdentifiableItems);
                        }
                    }
                    // Builds a region key for the table's block in the fixed DocumentNoteBlock
                    // noteblock. Its section id is filled in through the design template set in
                    // StartupInitialization.
                    var detailBlockKey = new DetailBlockKey()
                    {
                        NoteblockId = "DocumentNoteBlock",
                        DetailBlockId = detailTable.BlockId
                    };
                    var regionKey = new RegionKey(detailBlockKey, "Document");
                    regionKey.MyBlockKey.SectionId = DocumentData.MyDesignTemplate.GetParentSectionId(new DetailBlockKey(regionKey.MyBlockKey));
                }

                // Reached for every type that got this far, including when no detail table was
                // found. This is the only step where the host changes the table itself.
                this.designApplication.ProcessShiftTableType(shiftTableType);

                response.Header.Status = true;
            }
            catch (Exception exception)
            {
                response.Header.Status = false;
                response.Header.AddErrorMessage(exception.Message);
                Logger.LogException(exception);
            }

            return response;
        }

        /// <summary>
        /// Rewrites only TableRowsOrColumnsOrCellsDelete; every other type passes through with
        /// success. A whole-table selection is refused. A full-height selection becomes a column
        /// delete and a full-width one becomes a row delete. Anything else is refused as a cell
        /// delete.
        /// </summary>
        private TableOperationResponse UpdateTableShiftType(ShiftTableType shiftTableType, TableSelectionCoordinate tsc)
        {
            TableOperationResponse response = new TableOperationResponse();
            response.Header.Status = true;
            response.ShiftTableType = shiftTableType;

            if (shiftTableType == ShiftTableType.TableRowsOrColumnsOrCellsDelete)
            {
                // Examples for a table of 5 rows, 3 columns and 15 cells. Selecting all 5 rows and
                // 3 columns is refused. Selecting 5 rows by 1 column (5 cells) becomes
                // TableColumnsDelete. Selecting 2 rows by 3 columns (6 cells) becomes
                // TableRowsDelete. Selecting 2 rows by 1 column is refused as a cell delete.
                if ((tsc.RowCount == tsc.EntireTableRowCount) && (tsc.ColumnCount == tsc.EntireTableColumnCount))
                {
                    response.Header.Status = false;
                    response.Header.AddErrorMessage("You may not remove an entire table with this selection.");
                    return response;
                }

                if ((tsc.EntireTableRowCount == tsc.RowCount) && (tsc.ColumnCount > 0) && (tsc.EntireTableCellCount != tsc.CellCount))
                {
                    response.Header.Status = true;
                    response.ShiftTableType = ShiftTableType.TableColumnsDelete;
                    return response;
                }
                else if ((tsc.EntireTableColumnCount == tsc.ColumnCount) && (tsc.RowCount > 0) && (tsc.EntireTableCellCount != tsc.CellCount))
                {
                    response.Header.Status = true;
                    response.ShiftTableType = ShiftTableType.TableRowsDelete;
                    return response;
                }
                else
                {
                    response.Header.Status = false;
                    response.Header.AddErrorMessage("Deleting Table Cells is not supported.");
                    return response;
                }
            }

            return response;
        }

        /// <summary>
        /// A null id throws, and unknown documents are ignored rather than given a pane.
        /// ToggleVisibility flips the pane's current state. Any other enum value leaves the pane as
        /// it is.
        /// </summary>
        public void SetTaskPaneVisibility(DocumentContainerIdentity documentContainerId, TaskPaneVisibility newVisibility)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            CustomTaskPane taskPane;

            if (!taskPanes.TryGetValue(documentContainerId, out taskPane))
            {
                return;
            }

            switch (newVisibility)
            {
                case TaskPaneVisibility.ToggleVisibility:
                    SetVisibility(taskPane, !taskPane.Visible);
                    break;
                case TaskPaneVisibility.Visible:
                    SetVisibility(taskPane, true);
                    break;
                case TaskPaneVisibility.Hidden:
                    SetVisibility(taskPane, false);
                    break;
            }
        }

        /// <summary>
        /// AddTaskPane throws InvalidOperationException when the host has no active design
        /// document.
        /// </summary>
        public CustomTaskPane AddTaskPaneToActiveDocument()
        {
            var doc = designApplication.GetActiveDesignDocument();

            return this.AddTaskPane(doc);
        }

        /// <summary>
        /// Releases the unmanaged resources and disposes of the managed resources used.
        /// </summary>
        /// <param name="disposing">A value indicating whether resources should be disposed of.
        /// This method is called by the public <see cref="Dispose()"/> method and the
        /// <see cref="Finalize"/> method.  If <see langword="true"/>, this method has been
        /// called directly or indirectly by a user's code; managed and unmanaged resources
        /// can be disposed.   If <see langword="false"/>,
        /// this method has been called on by the run-time from inside the finalizer and
        /// only unmanaged resources can be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed parts are released only when disposing is true and Disposed is still false;
            // the single & evaluates both operands. The key listener, every user control, every
            // tab pane and every tracked pane are disposed, and then the base class finishes.
            if (!Disposed & disposing)
            {
                if (this.designerAppWindowKeyListener != null)
                {
                    this.designerAppWindowKeyListener.Dispose();
                }

                foreach (var userControl in userControls)
                {
                    if (userControl != null)
                    {
                        userControl.Dispose();
                    }
                }

                foreach (var tabControl in tabControls)
                {
                    if (tabControl != null)
                    {
                        tabControl.Dispose();
                    }
                }

                foreach (var taskPane in taskPanes.Values)
                {
                    if (taskPane != null)
                    {
                        taskPane.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A null id throws, and unknown ids do nothing. Otherwise the pane leaves the host
        /// collection and the dictionary together, and then the links-pane ribbon control is
        /// refreshed.
        /// </summary>
        public void RemoveTaskPane(DocumentContainerIdentity documentContainerId)
        {
            // Check for null first.
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            if (taskPanes.TryGetValue(documentContainerId, out var taskPane))
            {
                this.customTaskPaneCollection.Remove(taskPane);
                taskPanes.Remove(documentContainerId);
                this.InvalidateRibbonControl(ShowLinksPaneControlId);
            }
        }

        public void RemoveAllTaskPanes()
        {
            // Loops over a snapshot, so the loop is not disturbed if removing a pane runs the
            // Disposed handler that edits taskPanes. The dictionary itself is not changed here.
            var list = taskPanes.Values.ToList();

            foreach (var taskPane in list)
            {
                this.customTaskPaneCollection.Remove(taskPane);
            }

            //Invalidate ribbon
            this.InvalidateRibbonControl(ShowLinksPaneControlId);
        }

        /// <summary>
        /// A null id throws, and documents without a pane report false.
        /// </summary>
        public bool IsTaskPaneVisible(DocumentContainerIdentity documentContainerId)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            if (taskPanes.TryGetValue(documentContainerId, out var taskPane))
                return taskPane.Visible;

            return false;
        }

        /// <summary>
        /// A null id throws, and documents without a pane give null. The pane's control is the
        /// UserControl created in AddTaskPane.
        /// </summary>
        public UserControl GetTaskPaneControl(DocumentContainerIdentity documentContainerId)
        {
            if (documentContainerId == null)
            {
                throw new ArgumentNullException("documentContainerId");
            }

            if (taskPanes.TryGetValue(documentContainerId, out CustomTaskPane taskPane))
                return (UserControl)taskPane.Control;

            return null;
        }

        /// <summary>
        /// Returns the document's existing pane if it has one, showing it when the host is Word.
        /// Otherwise it builds a new pane. An empty UserControl is stored in userControls and added
        /// to the host collection under the left-pane title for the document's top window. A
        /// DynamicTabbedActionPane loaded from the controls interface then fills it.
        /// </summary>
        private CustomTaskPane AddTaskPane(IDesignDocument designDocument)
        {
            if (designDocument == null)
            {
                throw new InvalidOperationException("Document with the given identity is not found.");
            }

            var documentContainerId = designDocument.GetDocumentContainerIdentity();

            Logger.WriteVerbose("Adding task pane for " + documentContainerId);

            if (taskPanes.TryGetValue(documentContainerId, out CustomTaskPane taskPane))
            {
                Logger.WriteVerbose("Task pane already exists for " + documentContainerId);

                if (OfficeHelper.ExecutableVersion == OfficeVersion.Word)
                {
                    this.SetVisibility(taskPane, true);
                }

                return taskPane;
            }

            userControls.Add(new UserControl());

            taskPane = this.customTaskPaneCollection.Add(userControls[userControls.Count - 1], StringResourceUtility.GetString("CrossfireLeftPaneTitle"), designDocument.TopWindow);

            // Visibility changes refresh the ribbon unless suppressed. When the control is
            // disposed, the dictionary entry for the document identity captured here is removed.
            taskPane.VisibleChanged += (sender, _) =>
            {
                this.OnTaskPaneVisibleChanged();
            };

            taskPane.Control.Disposed += (_, __) =>
            {
                this.OnTaskPaneControlDisposed(documentContainerId);
            };

            taskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
            tabControls.Add(new DynamicTabbedActionPane(documentContainerId));
            var tabControl = tabControls[tabControls.Count - 1];
            tabControl.Dock = DockStyle.Fill;
            tabControl.LoadControls(MyApplicationControlsInterface);
            taskPane.Control.Controls.Add(tabControl);

            // Width is 320 scaled by the display factor, so at a factor of 1.5 the pane is 480
            // pixels wide.
            using (var graphics = taskPane.Control.CreateGraphics())
            {
                taskPane.Width = (int)(320f * GraphicsUtility.GetScaleFactor(graphics));
            }

            // Registered before SetVisibility, so in Word the hide-others loop already sees this
            // pane and skips it by reference.
            taskPanes[documentContainerId] = taskPane;

            Logger.WriteVerbose("Task pane created for " + documentContainerId);

            this.SetVisibility(taskPane, true);

            return taskPane;
        }

        private void OnTaskPaneVisibleChanged()
        {
            if (!this.visibilityChangedSuppression.IsSuppressed)
            {
                this.InvalidateRibbonControl(ShowLinksPaneControlId);
            }
        }

        private void OnTaskPaneControlDisposed(DocumentContainerIdentity documentContainerId)
        {
            // Keeps the dictionary from holding panes whose control has been disposed, so later
            // lookups for that document report no pane.
            taskPanes.Remove(documentContainerId);
        }

        /// <summary>
        /// In Word, every other pane is hidden first while ribbon refreshes are suppressed, so only
        /// one pane shows at a time and the ribbon is not refreshed once per hidden pane. The
        /// finally resumes notifications even if hiding throws. The target pane is set afterwards,
        /// outside suppression, so its own change still refreshes the ribbon. In other hosts only
        /// the target pane changes.
        /// </summary>
        private void SetVisibility(CustomTaskPane customTaskPane, bool show)
        {
            if (OfficeHelper.ExecutableVersion == OfficeVersion.Word)
            {
                this.visibilityChangedSuppression.Suppress();
                try
                {
                    foreach (var taskPane in taskPanes.Values)
                    {
                        if (taskPane != customTaskPane)
                        {
                            taskPane.Visible = false;
                        }
                    }
                }
                finally
                {
                    this.visibilityChangedSuppression.Resume();
                }
            }

            customTaskPane.Visible = show;
        }
    }
}
