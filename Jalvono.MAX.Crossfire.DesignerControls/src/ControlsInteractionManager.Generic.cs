/*
 * Provides the designer-side controller that opens, saves and closes folio documents in the Office
 * host and reaches the task pane. Each concrete subclass gets one static instance, which it
 * registers with DocumentDataManager. Most work is delegated to DocumentDataManager.TheMgr for
 * per-container document data and to DocumentData.MyDesignTemplate for host operations such as
 * screen updating, alerts, event suppression and ribbon refresh. Opening parses folio XML, then
 * OpenFolio resets the container, loads the folio and marks its saved state. Saving writes the
 * persistent data to a temporary XML file, embeds it in the Office document and deletes the file.
 * Host flags changed during these operations are captured through out parameters and restored in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.Managers;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Briterel.Crossfire.DesignerControls.Events;
using Briterel.Crossfire.Managers.DesignerManager;
using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using Briterel.Crossfire.Presenters.Events;
using Strings = ElvaVio.OfficeConnect.Reporting.Common.Strings;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    /// <summary>
    /// The self-referencing constraint with new() lets the base create and expose a strongly typed
    /// shared instance of the concrete manager, and TTaskPaneControl names the user control type
    /// that GetTaskPaneControl looks for inside the task pane.
    /// </summary>
    public abstract class ControlsInteractionManager<TManager, TTaskPaneControl> : IApplicationControls, IDesignerManager
        where TManager : ControlsInteractionManager<TManager, TTaskPaneControl>, new()
        where TTaskPaneControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The event router for the Designer.
        /// </summary>
        readonly IDesignerEventRouter designerEventRouter = new DesignerEventRouter();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the instance of IDesignerEventRouter.
        /// </summary>
        public IDesignerEventRouter DesignerEventRouter => designerEventRouter;

        /// <summary>
        /// Gets the DesignerManager.
        /// </summary>
        public IDesignerDataProvider DesignerDataProvider { get; } = new DesignerDataProvider();

        /// <summary>
        /// Gets the file that was opened in the spreadsheet.
        /// </summary>
        public string LocalFileNameOpened { get; } = string.Empty;

        /// <summary>
        /// Gets or sets the current task pane view model.
        /// </summary>
        public TaskPaneViewModel TaskPaneViewModel { get; protected set; }

        /// <summary>
        /// Created once per closed generic type when that type is first initialized, so each
        /// concrete TManager has its own instance; code that goes through TheMgr works against this
        /// shared instance rather than any other instance constructed separately.
        /// </summary>
        public static TManager TheMgr { get; } = new TManager(); // singleton

        #endregion

        #region Methods

        public abstract void SelectFolioReviewTab();

        /// <summary>
        /// Gets the task pane control, that is, the one that has the tabs. 
        /// And the whole point today is to get the tabs for the purposes of selecting or processing a tab.
        /// </summary>
        /// <returns></returns>
        public TTaskPaneControl GetTaskPaneControl()
        {
            // The container id comes from the active design template's document properties and is
            // needed to ask the host for that container's task pane.
            DocumentContainerIdentity id = DocumentData.MyDesignTemplate.GetDocumentProperties().ContainerId;
            ICrossfireTaskPaneUI taskPaneUi = DocumentData.MyDesignTemplate as ICrossfireTaskPaneUI;
            // Templates that do not implement ICrossfireTaskPaneUI have no task pane to search, so
            // callers must handle a null result.
            if (taskPaneUi == null)
            {
                return null;
            }

            UserControl taskPaneControl = taskPaneUi.GetTaskPaneControl(id);
            // Only direct children of the pane control are examined; the first one of type
            // TTaskPaneControl wins, and the result is null when the pane or such a child is
            // absent.
            return taskPaneControl?.Controls.OfType<TTaskPaneControl>().FirstOrDefault();
        }

        public void InitializeDocumentDataManager()
        {
            // Registers the static shared instance, not necessarily the instance this is called
            // on, as the application controls of the document data manager.
            DocumentDataManager.TheMgr.MyAppControls = TheMgr;
        }

        /// <summary>
        /// Gets or sets a flag controlling whether or not to ignore univiewer events.
        /// </summary>
        public bool UniviewIgnoreEvents { get; set; }

        /// <summary>
        /// Enables or disables EnableOrDisableSlider.
        /// </summary>
        /// <param name="enable"></param>
        public void EnableOrDisableSlider(bool enable)
        {
            // Enabling or disabling the whole task pane control also affects its child controls;
            // when no pane is found this does nothing.
            UserControl taskPaneControl = GetTaskPaneControl();
            if (taskPaneControl != null)
            {
                taskPaneControl.Enabled = enable;
            }
        }

        /// <summary>
        /// User Preferences dialog option selected by user
        /// </summary>
        public void ClickUserPreferences(bool showGeneral, bool showPallete)
        {
            using (UserSettingsDialog saveAssetDialog = new UserSettingsDialog(true))
            {
                // The dialog is modal and owned by the default message-box owner; the ribbon is
                // invalidated after it closes regardless of how it was closed, so ribbon state
                // reflects any settings change.
                saveAssetDialog.ShowDialog(ApplicationMessageBox.DefaultOwner);
                DocumentData.MyDesignTemplate.InvalidateRibbonControl(null);
            }
        }

        /// <summary>
        /// Gets reload the review pane.
        /// </summary>
        /// <param name="document">Document to check.</param>
        /// <param name="selectionInfo">Selection used to verify the design sheet.</param>
        static void ReloadReviewPane(DocumentData document, SelectionInfo selectionInfo)
        {
            // Without an active design sheet nothing happens; otherwise a location is created for
            // the selected address only when resolving the existing one yields an empty cell
            // address.
            ClientDesignSheetInfo designSheet = document.GetActiveDesignSheetInfo();
            if (designSheet != null)
            {
                Location location = LocationHelper.GetLocation(null, designSheet.Key, selectionInfo.Address);
                if (LocationHelper.GetCellAddress(location).IsEmpty)
                {
                    LocationHelper.CreateLocation(LocationHelper.GetLocationInfo(null, designSheet.Key, selectionInfo.Address), false);
                }
            }
        }

        /// <summary>
        /// Clears the command manager undo stack.
        /// </summary>
        public void ClearCommandManagerUndoStack()
        {
            // Clears the shared command manager's undo stack so undo cannot step back past this
            // point; OpenFolio calls it before loading new content.
            CommandMgr.TheMgr.Clear();
        }

        /// <summary>
        /// Tries the build document.
        /// </summary>
        /// <param name="documentContainerId">The id of the document container.</param>
        /// <param name="folio">IFolio to use for build.</param>
        public void TryBuildDocument(DocumentContainerIdentity documentContainerId, NuggetFolio folio)
        {
            // Delegates building the container's document from the folio to the document data
            // manager.
            DocumentDataManager.TheMgr.TryBuildDocument(documentContainerId, folio);
        }

        /// <summary>
        /// Handles the document changed event.
        /// </summary>
        /// <param name="documentContainerId"></param>
        /// <param name="isOpeningDocument"></param>
        public virtual void DocumentChangedHandler(DocumentContainerIdentity documentContainerId, bool isOpeningDocument)
        {
            // Virtual so subclasses can react to document changes; the base only raises the
            // loaded-document-changed event for the container. OpenFolio calls it with
            // isOpeningDocument set to true.
            DocumentDataManager.TheMgr.RaiseLoadedDocumentChangedEvent(documentContainerId);
        }

        /// <summary>
        /// Shows the help documentation.
        /// </summary>
        public void ShowHelp()
        {
            var helpUrl = Strings.OfficeConnectHelpUrl;
            Uri result;

            // Only a help URL that parses as an absolute URI is passed to Process.Start; a
            // relative or malformed value shows the not-valid message instead.
            if (Uri.TryCreate(helpUrl, UriKind.Absolute, out result))
            {
                Process.Start(helpUrl);
            }
            else
            {
                ApplicationMessageBox.Show(Strings.OfficeConnectHelpNotValid);
            }
        }

        #region File Save/Open Actions

        /// <summary>
        /// Saves the local file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="saveAs"></param>
        /// <returns></returns>
        static bool SaveLocalFile(DocumentContainerIdentity id, string filename, bool saveAs)
        {
            try
            {
                // Timing events bracket the whole save, with a nested sub-event around writing the
                // report definition, so the two durations can be measured separately.
                TimingEventSource.Log.EventStarted(EventType.SaveDocument, filename);
                // For a template that is not editable nothing is written, yet the method still
                // reports success.
                if (DocumentData.MyDesignTemplate.IsEditable)
                {
                    TimingEventSource.Log.SubEventStarted(EventType.SaveDocument, EventType.SaveDocumentSetReportDefinition, string.Empty);
                    SetReportDefinition(id, filename, saveAs);
                    TimingEventSource.Log.SubEventCompleted(EventType.SaveDocument, EventType.SaveDocumentSetReportDefinition, string.Empty);
                }
                TimingEventSource.Log.EventCompleted(EventType.SaveDocument, filename);
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                // Non-critical exceptions are logged and turned into a false result; exceptions
                // that IsCriticalException flags propagate to the caller.
                Logger.LogException(ex, "Failed to save file.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the current design report along with the meta data into the document.
        /// </summary>
        /// <param name="documentContainerId"></param>
        /// <param name="fileName"></param>
        /// <param name="saveAs"></param>
        static void SetReportDefinition(DocumentContainerIdentity documentContainerId, string fileName, bool saveAs)
        {
            // A local library header built from the file name supplies object type, relative
            // location, name and unique key, which are copied onto the document's NuggetInfo so
            // the stored metadata matches the file being saved.
            LibraryHeaderBase reportHeader = new LibraryObjectHeader();
            LibraryHeaderBase.BuildLocalHeaderWithExtension(reportHeader, fileName);

            DocumentData documentData = DocumentDataManager.TheMgr.GetDocumentData(documentContainerId);
            NuggetInfo nuggetInfo = documentData.MyNuggetInfo;

            nuggetInfo.MyObjectType = reportHeader.MyObjectType;
            nuggetInfo.ObjectRelativeLocation = reportHeader.ObjectRelativeLocation;
            nuggetInfo.ObjectName = reportHeader.ObjectName;
            nuggetInfo.ObjectUniqueKey = reportHeader.ObjectUniqueKey;

            // DateModified is set to the current UTC time on every save, while DateCreated takes
            // the same value only for save-as; a plain save keeps the earlier creation time.
            DateTime now = DateTime.Now.ToUniversalTime();
            nuggetInfo.DateModified = now;
            if (saveAs)
                nuggetInfo.DateCreated = now;
            // ModifiedBy records the current user name held by the local cache manager.
            nuggetInfo.ModifiedBy = new UserKey(LocalCacheMgr.TheMgr.CurrentUserName);

            Logger.WriteVerbose("Gathering document data for save...");
            // The persistent data is gathered after NuggetInfo is updated so the serialized XML
            // carries the new header and timestamps.
            DocumentData documentDataClone = DocumentDataManager.TheMgr.GetCrossfirePersistentData(documentContainerId);

            // Path.GetTempFileName creates an empty, uniquely named file in the temp folder, which
            // the wrapper then fills with the XML.
            var filePath = Path.GetTempFileName();
            Logger.WriteInformation("Saving custom XML for '{0}' to temp file '{1}'.", fileName, filePath);

            // Word data is serialized through a Word-typed wrapper; any other data is treated as
            // Excel data.
            var wordDocData = documentDataClone as WordDocumentData;
            if (wordDocData != null)
            {
                var wordDocWrapper = new DocumentDataWrapper<WordDocumentData>(wordDocData);
                wordDocWrapper.WriteToFile(filePath);
            }
            else
            {
                var excelDocData = documentDataClone as ExcelDocumentData;
                var excelDocWrapper = new DocumentDataWrapper<ExcelDocumentData>(excelDocData);
                excelDocWrapper.WriteToFile(filePath);
            }

            Logger.WriteVerbose("Adding custom XML to Office document.");
            // The template receives the temp file path and embeds its XML in the Office document;
            // the file is deleted afterwards.
            DocumentData.MyDesignTemplate.SetFolioInDesignDocument(documentContainerId, filePath);
            File.Delete(filePath);
        }

        /// <summary>
        /// Saves folio for the specified DesignTemplate.
        /// </summary>
        /// <param name="id">The id of the document</param>
        /// <param name="documentPath">DesignTemplate to save.</param>
        /// <param name="saveAs"></param>
        public void SaveFolio(
            DocumentContainerIdentity id,
            string documentPath,
            bool saveAs)
        {
            // The current cursor and the template's event suppression flag are captured first so
            // the finally block can restore both, even after the early returns below.
            var cursor = Cursor.Current;
            bool ignoreEvents;
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out ignoreEvents);

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                var wordDocData = DocumentDataManager.TheMgr.GetWordDocumentData(id);
                // Only Word document data is saved here; with none for the container the method
                // returns, and the finally block still restores state.
                if (wordDocData == null)
                    return;
                var folioProperties = wordDocData.MyFolioProperties;
                folioProperties.FolioSheetInfo = null;//no need to keep this in the folio since we save all children
                try
                {
                    // A false result means SaveLocalFile already logged the error; the user sees
                    // the failure message with the path, and the folio stays marked as changed.
                    if (!SaveLocalFile(id, documentPath, saveAs))
                    {
                        ApplicationMessageBox.Show(string.Format(
                            CultureInfo.CurrentCulture,
                            StringResourceUtility.GetString("Crossfire.ClientApp.FailToSaveFile"),
                            documentPath));
                        return;
                    }
                }
                catch (Exception ex) when (!ex.IsCriticalException())
                {
                    // Shows an error with the exception message and a contact-support note, then
                    // logs it; the folio's changed flag is left as it was.
                    ApplicationMessageBox.Show(string.Format(CultureInfo.CurrentCulture, StringResourceUtility.GetString("Crossfire.ClientApp.SaveFailureWarning"), ex.Message)
                        + Environment.NewLine + Environment.NewLine + StringResourceUtility.GetString("ContactSupport"),
                                               MessageBoxButtons.OK, MessageBoxIcon.Error);

                    Logger.LogException(ex);
                    return;
                }

                // Clearing the changed flag is reached only after a successful save.
                DocumentDataManager.TheMgr.SetFolioChanged(id, false);
            }
            finally
            {
                bool originalIgnoreEvents;
                // Restores the event suppression value that was in effect before the save began.
                DocumentData.MyDesignTemplate.SetIgnoreEvents(ignoreEvents, out originalIgnoreEvents);
                Cursor.Current = cursor;
            }
        }

        /// <summary>
        /// Display OpenFileDialog for existing file.
        /// </summary>
        /// <returns>file ready to open</returns>
        protected string PromptForOpenFileLocation(IDocumentProperties documentProperties)
        {
            // Same as the overload below with no custom title, so the dialog keeps its default
            // title.
            return PromptForOpenFileLocation(documentProperties, null);
        }

        /// <summary>
        /// Display OpenFileDialog for existing file.
        /// </summary>
        /// <returns>file ready to open</returns>
        protected string PromptForOpenFileLocation(IDocumentProperties documentProperties, string dialogTitle)
        {
            string filename = null;
            // A null properties object falls back to Excel properties, so the Excel filter and
            // default extension are used.
            if (documentProperties == null)
                documentProperties = new ExcelDocumentProperties();
            // Allows a single selection of an existing file at a valid path, starting in the last
            // directory remembered in SettingsProxy.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = documentProperties.GetLocalFileOpenFilterOption();
                dialog.DefaultExt = documentProperties.GetLocalFileOpenDefaultExt();
                dialog.ShowHelp = false;
                dialog.ValidateNames = true;
                dialog.CheckPathExists = true;
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                dialog.InitialDirectory = SettingsProxy.DefaultInitialDirectory;
                if (!string.IsNullOrEmpty(dialogTitle))
                {
                    dialog.Title = dialogTitle;
                }

                // Only an OK result returns a path and remembers its directory for next time;
                // cancelling returns null.
                if (dialog.ShowDialog(ApplicationMessageBox.DefaultOwner) == DialogResult.OK)
                {
                    filename = dialog.FileName;

                    SettingsProxy.DefaultInitialDirectory = Path.GetDirectoryName(filename);
                }

                return filename;
            }
        }

        public bool OpenDesignDocument(IDocumentProperties documentProperties, string documentContent, string documentPath)
        {
            // Null properties throw, while null or empty content returns false without touching
            // the host or showing a message.
            if (documentProperties == null)
                throw new ArgumentNullException("documentProperties");

            if (string.IsNullOrEmpty(documentContent))
                return false;

            var opened = false;

            // These defaults are what the finally block restores if a setter throws before
            // reporting the previous value through its out parameter.
            bool updateScreenInitialValue = true;
            bool displayAlertsInitialValue = true;
            bool ignoreEventsInitialValue = false;
            bool openingWorkbookInitialValue = false;
            Cursor originalCursor = null;

            try
            {
                originalCursor = Cursor.Current;

                // Disable screen updating and events for a faster and cleaner open.
                DocumentData.MyDesignTemplate.SetScreenUpdating(false, out updateScreenInitialValue);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out displayAlertsInitialValue);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out ignoreEventsInitialValue);
                DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(true, out openingWorkbookInitialValue);
                Cursor.Current = Cursors.WaitCursor;

                // Parses the folio XML into document data; the folio name is the file name without
                // its extension, so Report.xlsx gives Report.
                var documentData = LocalCacheMgr.GetDocumentDataFromXml(documentContent, true);
                documentData.MyFolioProperties.Name = Path.GetFileNameWithoutExtension(documentPath);

                // OpenFolio sets the same host flags again and restores the values it sees, which
                // are the already disabled ones; the originals come back in this method's finally
                // block. Passing true for openingExistingDocument marks the folio unchanged and
                // saved. OpenFolio catches its own non-critical failures and returns false, so
                // this catch mainly sees parsing and setup errors.
                opened = OpenFolio(documentProperties, false, true, documentData);

            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                Logger.LogException(ex);
                // The message key depends on the host: Excel uses the workbook wording, and any
                // other application uses the document wording.
                var errorMsgFormat = documentProperties.ApplicationType == OfficeAppType.Excel ? "OpenBookFailed" : "OpenDocumentFailed";
                ApplicationMessageBox.Show(string.Format(CultureInfo.CurrentCulture, StringResourceUtility.GetString(errorMsgFormat), ex.Message));
            }
            finally
            {
                bool initialValue;
                DocumentData.MyDesignTemplate.SetScreenUpdating(updateScreenInitialValue, out initialValue);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(displayAlertsInitialValue, out initialValue);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(ignoreEventsInitialValue, out initialValue);
                DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(openingWorkbookInitialValue, out initialValue);
                Cursor.Current = originalCursor;
            }
            return opened;
        }

        /// <summary>
        /// Closes the specified file.
        /// </summary>
        /// <param name="documentContainerId"></param>
        /// <param name="appClosing"></param>
        public void CloseFolio(DocumentContainerIdentity documentContainerId, bool appClosing)
        {
            // Clears the container's document data in the document data manager.
            DocumentDataManager.TheMgr.ClearDocument(documentContainerId);
        }
        #endregion

        private IDocumentProperties GetCurrentDocumentProperties()
        {
            // Returns the properties of the active design template document.
            return DocumentData.MyDesignTemplate.GetDocumentProperties();
        }

        /// <summary>
        /// Opens the folio.
        /// </summary>
        /// <param name="idocumentProperties">DocumentProperties from the document interface.</param>
        /// <param name="createNewDocument">Flag indicating whether or not the folio is a new file or an existing one.</param>
        /// <param name="openingExistingDocument"></param>
        /// <param name="nf">The folio content.</param>
        /// <returns></returns>
        bool OpenFolio(IDocumentProperties idocumentProperties, bool createNewDocument, bool openingExistingDocument, IFolio nf)
        {
            // The cursor and four host flags are saved here and restored in the finally block, so
            // screen updating, alerts, events and the opening flag return to their prior values
            // whether the open succeeds or fails.
            var cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            bool updateScreenInitialValue;
            DocumentData.MyDesignTemplate.SetScreenUpdating(false, out updateScreenInitialValue);
            bool displayAlertsInitialValue;
            DocumentData.MyDesignTemplate.SetDisplayAlerts(false, out displayAlertsInitialValue);
            bool ignoreEventsInitialValue;
            DocumentData.MyDesignTemplate.SetIgnoreEvents(true, out ignoreEventsInitialValue);
            bool openingWorkbookInitialValue;
            DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(true, out openingWorkbookInitialValue);

            try
            {
                // Resets the container's content and clears undo history before loading, so
                // nothing from a previously open folio carries over.
                DocumentDataManager.TheMgr.ResetContentDocument(idocumentProperties.ContainerId);
                ClearCommandManagerUndoStack();

                //opened folios
                NuggetFolio folio = nf as NuggetFolio;
                // A NuggetFolio is built into the document, and DocumentData read from document
                // metadata is stored as persistent data. Any other input, including null, throws;
                // the catch below reports it and the method returns false.
                if (folio != null)
                {
                    TryBuildDocument(idocumentProperties.ContainerId, folio);
                }
                else
                {
                    // process saved, yet unopened folio, which is in document metadata.
                    DocumentData documentData = nf as DocumentData;
                    if (documentData != null)
                    {
                        DocumentDataManager.TheMgr.SetCrossfirePersistentData(idocumentProperties.ContainerId, documentData);
                    }
                    else
                    {
                        throw new InvalidOperationException("Book Metadata is not available, cannot open book");
                    }
                }

                nf.MyFolioProperties.FolioSheetInfo = null;//no need to keep this in the folio since we save all children

                // For Word documents, the template's active sheet name is recorded on the Word
                // data after loading.
                if (idocumentProperties as WordDocumentProperties != null)
                {
                    WordDocumentData wordDocData = DocumentDataManager.TheMgr.GetWordDocumentData(idocumentProperties.ContainerId);
                    if (wordDocData != null)
                    {
                        wordDocData.ActiveDesignTemplateSheetName = DocumentData.MyDesignTemplate.GetActiveSheetName();
                    }
                }

                // Notifies listeners through the overridable handler and then the folio-changed
                // event, once the data is in place.
                DocumentChangedHandler(idocumentProperties.ContainerId, true);
                DocumentDataManager.TheMgr.OnFolioChanged();

                // An existing document is marked unchanged and saved; a folio that is neither
                // existing nor new is marked changed and unsaved; a new document keeps its current
                // flags. If both flags are true, the existing-document branch wins.
                if (openingExistingDocument)
                {
                    DocumentDataManager.TheMgr.SetFolioChanged(idocumentProperties.ContainerId, false);
                    DocumentData.MyDesignTemplate.WorkbookSaved = true;
                }
                else if (!createNewDocument)
                {
                    DocumentDataManager.TheMgr.SetFolioChanged(idocumentProperties.ContainerId, true);
                    DocumentData.MyDesignTemplate.WorkbookSaved = false;
                }

                DocumentData.MyDesignTemplate.InvalidateRibbonControl(null);

                // Hook for subclasses, called last inside the try so an exception there is
                // reported like any other open failure.
                OnFolioOpened();
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                // Non-critical failures are logged, shown with the conversion error text and
                // turned into false; critical exceptions propagate after the finally block
                // restores state.
                Logger.LogException(ex);
                ApplicationMessageBox.Show(Jalvono.MAX.Common.Resources.Strings.ConvertWorkbookException + ex.Message);
                return false;
            }
            finally
            {
                bool initialValue;
                DocumentData.MyDesignTemplate.SetScreenUpdating(updateScreenInitialValue, out initialValue);
                DocumentData.MyDesignTemplate.SetDisplayAlerts(displayAlertsInitialValue, out initialValue);
                DocumentData.MyDesignTemplate.SetIgnoreEvents(ignoreEventsInitialValue, out initialValue);
                DocumentData.MyDesignTemplate.SetIsOpeningWorkbook(openingWorkbookInitialValue, out initialValue);
                Cursor.Current = cursor;
            }

            return true;
        }

        /// <summary>
        /// Actions taken after opening a folio.
        /// </summary>
        protected virtual void OnFolioOpened()
        {
            // The default post-open action turns off the designer's multi-user mode.
            DocumentData.MyDesignTemplate.SetDesignerMultiUserMode(false);
        }

        /// <summary>
        /// Actions taken before opening a folio.
        /// </summary>
        /// <param name="id"></param>
        void OnFolioBeforeOpen(DocumentContainerIdentity id)
        {
            // Clears the container's document data before another folio is opened into it.
            CloseFolio(id, false);
        }

        /// <summary>
        /// Actions taken before creating a folio.
        /// </summary>
        /// <param name="id"></param>
        private void OnFolioBeforeCreated(DocumentContainerIdentity id)
        {
            //Clear all the work being done in the current container so that 
            //new workbook will be opening in a clean state
            CloseFolio(id, false);
        }
        #endregion
    }
}
