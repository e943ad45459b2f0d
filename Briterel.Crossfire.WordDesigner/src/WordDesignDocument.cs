using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Briterel.Crossfire.Presenters.Events;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Common.Utilities;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using System.IO;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Briterel.Crossfire.WordDesigner.Extensions;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Common;
using System.Reflection;
using Briterel.Client.Win32Wrappers;
using Jalvono.MAX.Crossfire.Managers;
using ElvaVio.Common.Office.Word;
using ElvaVio.OfficeConnect.Reporting.Clients;
using DetailBlockKey = Jalvono.MAX.Common.Data.DetailBlockKey;
using TemplateRegion = Jalvono.MAX.Client.DocumentInterface.Data.TemplateRegion;

namespace Briterel.Crossfire.WordDesigner
{
    #region WordDesignDocument class
    /// <summary>
    /// Acts as an facade/wrapper to hosted Word document (Microsoft.Office.Interop.Word._Document)
    /// This class is specific to Normal/Crossfire Word Designs.
    /// There exists derived classes for Print Preview and these do not apply to those subclasses.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    // Kept out of the obfuscation run on the built assembly.
    public partial class WordDesignDocument : IDesignDocument, Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces.INoteTagger
    {
        /// <summary>
        /// Allows us to get open WordDialogs by document container identity
        /// </summary>
        private readonly DialogsClientProvider dialogsClientProvider;



        private string folioName;

        // NOTE:  The content control id's are prefixed with _contentSection.  The prefix should only be stripped off
        // if passing the GUID to another DLL which does not know about this prefix.
        private const string CONTENT_SECTION_PREFIX = "_contentSection";

        private const int BUFFER_LENGTH = 300; // number of characters to track on either side of the current position (the first and last word jump have incorrect movement if buffer length is 100)
        /// <summary>
        /// Start and end of the tracked range are remembered separately, with BUFFER_LENGTH
        /// characters tracked on each side of the current position.
        /// </summary>
        private int currentRangeStart; // last know start of range being tracked
        private int currentRangeEnd; // last known end of the range being tracked
        private const string
            MULTI_COLOR_HIGHLIGHT_COLOR_INDEX = "9999999"; // special value used in HighlightAssignmentsTable to indicate multicolor highlighting - this is not a valid wdColorIndex
        /// <summary>
        /// Set when Word closes the document, after which document events are unwired.
        /// </summary>
        private bool vstoDocumentClosed; // indicates if the vsto old reference document is closed (by the file > new command happening)
        private DocumentHighlightInfo highlightInfo;


        /// <summary>
        /// Reference to hosted document
        /// </summary>
        protected _Document theDocument;
        private Microsoft.Office.Tools.Word.Document vstoDocument;
        private TemplateRegion activeDetailRegion;

        internal long currentgoodTypingPos;

        [DllImport("user32.dll", EntryPoint = "PeekMessage", SetLastError = true)]
        private static extern bool PeekMessage(out MSG lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax, uint wRemoveMsg);



        #region Document Implementation

        /// <summary>
        /// The full document path and file name.
        /// </summary>
        public string FullName
        {
            get { return theDocument.FullName; }
        }

        /// <summary>
        /// Indicates the document has been saved since last modified.
        /// </summary>
        public bool Saved
        {
            get { return theDocument.Saved; }
            set { theDocument.Saved = value; }
        }


        /// <summary>
        /// Forces the parent Design Template (Word Document) to not generate Marked Up Events.
        /// This is typically used when the underlying table is being modified programatically.
        /// </summary>
        /// <param name="flag">To force ignore events, set to true, to resume events, set to false.</param>
        /// <param name="origFlag">Current state of ignore events</param>
        public void SetIgnoreEvents(bool flag, out bool origFlag)
        {
            // origFlag is false when no design template exists, so a caller that restores from it
            // will turn events back on.
            origFlag = false;

            if( DocumentData.MyDesignTemplate != null)
            {
                DocumentData.MyDesignTemplate.SetIgnoreEvents(flag, out origFlag);
            }
        }


        /// <summary>
        /// Returns the current state of the ignore events flag.
        /// </summary>
        public bool GetIgnoreEvents()
        {
            bool ret = false;

            if( DocumentData.MyDesignTemplate != null)
            {
                ret = DocumentData.MyDesignTemplate.GetIgnoreEvents();
            }

            return ret;
        }

        /// <summary>
        /// The <see cref="System.Windows.Forms.IWin32Window"/> interface instance of this document's
        /// application window.   
        /// </summary>
        /// <remarks>This item is being used to specify the parent
        ///     window when showing windows that are owned directly by this VSTO Addin to include:
        /// adding the ActionsPane as an Excel Custom Task Pane
        /// </remarks>
        public IWin32Window ApplicationWindow
        {
            get
            {
                return theDocument.Application.GetWindow();
            }

        }

        /// <summary>
        /// The <see cref="System.Windows.Forms.IWin32Window"/> interface instance of this document's
        /// Document/Workbook window. 
        /// </summary>
        /// <remarks>This item is being used to specify the parent
        /// window when showing modal forms that are owned directly by this VSTO Addin</remarks>
        public IWin32Window DocumentWindow
        {
            get
            {
                return theDocument.GetWindow();

            }
        }


        public IWin32Window DocumentUpperWindow
        {
            get
            {
                return theDocument.GetUpperWindow();

            }
        }

        #region Highlighting

        public HighlightTypes CurrentHighlightTypes
        {
            get
            {
                return highlightInfo.CurrentHighlightTypes;
            }

            set
            {
                highlightInfo.CurrentHighlightTypes = value;
            }
        }
        /// <summary>
        /// Toggles highlighting for all paragraphs displayed in the current virtual paragraphs area
        /// </summary>
        public bool IsHighlightingEnabled
        {
            get
            {
                return highlightInfo.IsHighlightingEnabled;
            }

            set
            {
                highlightInfo.IsHighlightingEnabled = value;
            }
        }


        #endregion


        #region Paragraph methods


        public DocumentContainerIdentity GetDocumentContainerIdentity()
        {
            return theDocument.GetDocumentContainerIdentity();
        }

        private DialogsClient GetCurrentDialogsClient()
        {
            var identity = GetDocumentContainerIdentity();
            return dialogsClientProvider.GetDialogsClient(identity);
        }

        /// <summary>
        ///  Flag that indicates if Crossfire Parargraph Window is displayed on screen
        /// </summary>
        public bool IsShowingDetailTaggingParagraph
        {
            get { return GetCurrentDialogsClient().IsShowingTaggingParagraph; }
        }


        public bool IsShowingLinkManager
        {
            get { return GetCurrentDialogsClient().IsShowingLinkManager; }
        }


        public void ApplyCrossfireLinkTreeItem(Object item)
        {
            GetCurrentDialogsClient().TaggingParagraph?.ApplyCrossfireLinkTreeItem(
                item as CrossfireLinkTreeItem);
        }


        #endregion

        #region Noteblock methods

        /// <summary>
        /// Return the Noteblock info of this document. It is looked up once from the document data and cached.
        /// </summary>
        public NoteblockInfo MyNoteblockInfo
        {
            get
            {
                // The lookup happens once; a null result is not cached, so it is tried again on
                // the next read.
                if (noteblockInfo == null)
                {
                    DocumentContainerIdentity documentContainerIdentity = GetDocumentContainerIdentity();
                    var data = DocumentDataManager.TheMgr.GetWordDocumentData(documentContainerIdentity);
                    noteblockInfo = data?.GetDocumentNoteblockInfo();
                }    

                return noteblockInfo;
            }
        }
        private NoteblockInfo noteblockInfo;

        #endregion

        #region Document Property Sets

        /// <summary>
        /// Returns True if Folio is being actively edited by one or more users for Collaboration.
        /// Set to true when "Withdraw" command is used... thus, no one else can do it until "Publish" is used to change this back.
        /// </summary>
        public bool IsFolioInMultiUserMode { get; set; }

        //These wrappers are set to the document Application so that if there are multiple documents open at once, 
        //  the correct settings are applied.  If anything is adjusted, make sure that the Action List Commands are updated 
        // correctly to match the values previously set by those commands.
        private WdRevisionsView DocumentRevisionsView
        {
            get
            {
                // With no open documents, ActiveDocument would throw, so the final view is
                // reported instead of asking Word.
                if (theDocument.Application.Documents.Count > 0)
                {
                    // Change to wdRevisionsViewFinal or get current wdRevisionsView if there is an active document
                    return theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsView;
                }
                else
                {
                    return WdRevisionsView.wdRevisionsViewFinal;
                }

            }
            set
            {
                // Applying these changes to the document requires the document to be unprotected.
                if (theDocument.Application.Documents.Count > 0)
                {
                    bool documentWasProtected = IsProtected();
                    try
                    {
                        if (documentWasProtected)
                        {
                            Unprotect();
                        }

                        theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsView = value;
                    }
                    finally
                    {
                        // Reprotect after applying revision changes.
                        if (documentWasProtected)
                        {
                            Protect();
                        }
                    }
                }
            }
        }

        private WdRevisionsMode DocumentRevisionsMode
        {
            get
            {
                if (theDocument.Application.Documents.Count > 0) //if theDoc.Application.Documents.Count==0, then a "<p>Document not found </p>" error is thrown
                {
                    // Need to set to be same as initial set
                    // Use wdInLineRevisions by default if there is not an active document

                    return theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsMode;
                }
                else
                {
                    // Inline revisions are returned when no document is open, so callers always
                    // get a usable mode.
                    return WdRevisionsMode.wdInLineRevisions;
                }
            }
            set
            {
                // Applying these changes to the document requires the document to be unprotected.
                if (theDocument.Application.Documents.Count > 0) //if theDoc.Application.Documents.Count==0, then a "<p>Document not found </p>" error is thrown
                {
                    bool documentWasProtected = IsProtected();
                    try
                    {
                        if (documentWasProtected)
                        {
                            Unprotect();
                        }

                        theDocument.Application.ActiveDocument.ActiveWindow.View.RevisionsMode = value;
                    }
                    finally
                    {
                        // Reprotect after applying revision changes.
                        if (documentWasProtected)
                        {
                            Protect();
                        }
                    }
                }
            }
        }

        private bool DocumentShowRevisionsAndComments
        {
            get
            {
                return theDocument.ActiveWindow.View.ShowRevisionsAndComments;
            }
            set
            {
                theDocument.ActiveWindow.View.ShowRevisionsAndComments = value;
            }
        }


        public bool AutomationPerformanceOptimizationEnabled 
        {
            get
            {
                // Optimisation is on whenever at least one entry is pushed, so nested enable and
                // disable pairs must stay balanced.
                return optimizeAutomationInfoStack.Count > 0;
            }
        }

        /// <summary>
        /// Instead of using the Word TrackRevisions property and toggling it on an off a lot,
        /// it is better to cache its value after it is called the first time. Content controls
        /// that are pretending to be checkboxes will set the TrackRevisions to false then back
        /// to true a lot when checks are made.  This is slow due to Word saving a lot of XML
        /// updates.  Also for table cell moves, we have to protect and unprotect the document
        /// which results in the same issue.  As long as we know this information has not changed,
        /// we don't actually need to touch it again.  This might be a problem when external
        /// documents are continuing to make changes after we gave control of the document,
        /// but we have no control over that situation.
        /// </summary>
        public bool DocumentTrackChanges
        {
            get
            {
                if (theDocument != null)
                {
                    if (!_trackRevisions.HasValue)
                    {
                        // The first read caches Word's value; later reads compare Word against the
                        // cache and, when they differ, push the cached value back into the
                        // document rather than adopting Word's value.
                        _trackRevisions = theDocument.TrackRevisions;
                    }
                    else if (theDocument.TrackRevisions != _trackRevisions)
                    {
                        bool documentWasProtected = IsProtected();
                        try
                        {
                            if (documentWasProtected)
                            {
                                Unprotect();
                            }

                            // Writing TrackRevisions needs the document unprotected, so protection
                            // is lifted around the write and restored in finally even when the
                            // write throws.
                            theDocument.TrackRevisions = Convert.ToBoolean(_trackRevisions);
                        }
                        finally
                        {
                            if (documentWasProtected)
                            {
                                Protect();
                            }
                        }
                    }
                    // Convert.ToBoolean on the nullable cache yields false when it holds no value,
                    // though the branch above always fills it first.
                    return Convert.ToBoolean(_trackRevisions);
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (theDocument != null)
                {
                    bool documentWasProtected = IsProtected();
                    try
                    {
                        if (documentWasProtected)
                        {
                            Unprotect();
                        }

                        theDocument.TrackRevisions = value;
                        // The cache is updated only after Word accepts the write, so a failed
                        // write leaves the cached value matching the last value Word actually
                        // took.
                        _trackRevisions = value;
                    }
                    finally
                    {
                        if (documentWasProtected)
                        {
                            Protect();
                        }
                    }
                }
            }
        }
        internal bool? _trackRevisions;

        public bool ScreenUpdating
        {
            get
            {
                // With no document, screen updating reads as true and writes are dropped.
                if (theDocument == null)
                    return true;

                return theDocument.Application.ScreenUpdating;
            }
            set
            {
                if (theDocument != null)
                    theDocument.Application.ScreenUpdating = value;
            }
        }
        #endregion

        private readonly IDictionary<string, bool> controlLockStatuses = new Dictionary<string, bool>();
        private List<string> _unLockedControls;
        private bool _origDocumentLocked;
        #endregion

        #region .CTOR


        /// <summary>
        /// Main Constructor.
        /// </summary>
        /// <param name="document">Reference to the hosted Word Document.</param>
        /// <param name="dialogsClientProvider">Provides the open dialogs of the document</param>
        /// <param name="highlightInfo">the highlight information</param>
        internal WordDesignDocument(_Document document, DialogsClientProvider dialogsClientProvider, DocumentHighlightInfo highlightInfo)
        {
            // Events are wired only when SetTheDocument yielded a VSTO document.
            SetTheDocument(document);

            if (vstoDocument != null)
            {
                WireupDocumentEvents();
            }

            // The object refs cannot be null.
            this.dialogsClientProvider = dialogsClientProvider ?? throw new ArgumentNullException(nameof(dialogsClientProvider));
            this.highlightInfo = highlightInfo ?? throw new ArgumentNullException(nameof(highlightInfo));
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when Crossfire MetaData values in the template have changed (tag in this case)
        /// </summary>
        public event MetaDataChangedHandler MetaDataChanged;

        /// <summary>
        /// Covers when the document close is pressed.
        /// </summary>
        void DocumentCloseEvent()
        {
            // The closed flag is set before unwiring so anything checking it during unwiring sees
            // the document as closed.
            ExecuteAction(() =>
            {
                vstoDocumentClosed = true;

                UnwireDocumentEvents();
            });
        }

        /// <summary>
        /// This is a seperate event from a button click, that fires when the detail paragraph window is closed using the small x
        /// in the upper corner.
        /// </summary>
        private void paragraphControl_OkClicked(object sender, EventArgs e)
        {
            CloseDetailParagraphControl();
        }

        /// <summary>
        /// Intermediary event to fire MetaDataChanged event.
        /// </summary>
        private void OnMarkupChanged(Jalvono.MAX.Common.Data.DetailBlockKey detailBlockKey)
        {
            // Need to clear ignore events before sending.
            bool origFlag = false;
            // Events must be enabled while MetaDataChanged fires, or listeners reached through the
            // design template would be skipped; the original flag is restored in finally even if a
            // handler throws.
            DocumentData.MyDesignTemplate.SetIgnoreEvents(false, out origFlag);
            try
            {
                if (MetaDataChanged != null)
                { // The Document Sheet Name is passed as the region's sheet
                    // The region is always labelled with the sheet name "Document", the only sheet
                    // this wrapper reports.
                    TemplateRegion region = new TemplateRegion("Document", new Jalvono.MAX.Client.DocumentInterface.Data.SelectionInfo(detailBlockKey));
                    MetaDataChanged(this, new MetaDataChangedArgs(region));
                }
            }
            finally
            {
                // Restore ignore flag
                DocumentData.MyDesignTemplate.SetIgnoreEvents(origFlag, out origFlag);
            }
            return;
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Converts a Guid to part of a bookmark Id string.
        /// Example:  A guid such as "6cccc2e7-e147-4960-b431-c9a0a9f96df5" would be converted to
        /// a bookmark Id string such as "_6cccc2e7_e147_4960_b431_c9a0a9f96df5"
        /// </summary>
        public static string ConvertGuidToBookmarkId(System.Guid id)
        {
            string bmark = string.Format("_{0}", id);
            bmark = bmark.Replace("-", "_");
            return bmark;
        }

        /// <summary>
        /// Converts a guid in string format to part of a bookmark Id string.
        /// Example:  A guid such as "a947cc5f-66c6-43c7-90a5-6d2b315bc3f7" would be converted to
        /// a bookmark Id string such as "_a947cc5f_66c6_43c7_90a5_6d2b315bc3f7"
        /// </summary>
        public static string ConvertGuidStringToBookmarkId(string id)
        {
            string bmark = string.Format("_{0}", id);
            bmark = bmark.Replace("-", "_");
            return bmark;
        }

        /// <summary>
        /// Converts a bookmarkId string to the original guid it should be representing.
        /// A string such as "_6cccc2e7_e147_4960_b431_c9a0a9f96df5" would convert to a
        /// guid such as "6cccc2e7-e147-4960-b431-c9a0a9f96df5"
        /// </summary>
        public static System.Guid ConvertBookmarkIdToGuid(string bookmarkId)
        {
            System.Guid ret = System.Guid.Empty;

            try
            {
                // Null, empty, or names without the leading underscore give Guid.Empty rather than
                // throwing; a name that fails to parse also gives Guid.Empty.
                if (string.IsNullOrEmpty(bookmarkId) == true || bookmarkId.StartsWith("_") == false)
                {
                    return System.Guid.Empty;
                }

                // Strip off leading _ character
                // Note:  The bookmark Ids are prefixed with an underscore character because the ids can't be
                //        guaranteed to begin with a non-number which is a requirement of a bookmark name.
                string id = bookmarkId;
                id = id.Substring(1);

                // Replace _ chars with - chars
                id = id.Replace("_", "-");

                // Convert to a Guid
                System.Guid g = System.Guid.Empty;
                // TryParse does not throw on bad input, so failures return Guid.Empty through ret
                // and do not reach the catch below.
                if (System.Guid.TryParse(id, out g))
                {
                    ret = g;
                }
            }
            catch (System.FormatException ex)
            {
                String msg = string.Format("WordDesignDocument.ConvertBookmarkIdToGuid failed to convert the given bookmarkId, {0}, to a guid.  Ex: {1}", bookmarkId, ex.Message);
                TraceUtility.WriteLineWarning(msg);
            }

            return ret;
        }

        /// <summary>
        /// Converts an id to a content control id more suitable for use in CContent controls.
        /// Example:  A guid such as "6cccc2e7-e147-4960-b431-c9a0a9f96df5" would be converted to
        /// a content control id string such as "_contentSection_6cccc2e7_e147_4960_b431_c9a0a9f96df5"
        /// </summary>
        public static string ConvertGuidToContentControlId(System.Guid id)
        {
            return string.Format("{0}{1}", CONTENT_SECTION_PREFIX, ConvertGuidToBookmarkId(id));
        }

        /// <summary>
        /// Converts a content control id  into a guid value that represents it.
        /// Example:  A content contorl id of "_contentSection_6cccc2e7_e147_4960_b431_c9a0a9f96df5" would be converted to
        ///           a "6cccc2e7-e147-4960-b431-c9a0a9f96df5"
        /// </summary>
        public static System.Guid ConvertContentControlIdToGuid(string controlId)
        {
            System.Guid guid = System.Guid.Empty;
            // Ids without the prefix give Guid.Empty; after the prefix is stripped, the rest must
            // still start with "_" to parse, as ConvertGuidToContentControlId produces.
            if (controlId != null && controlId.StartsWith(CONTENT_SECTION_PREFIX))
            {
                string id = controlId.Substring(CONTENT_SECTION_PREFIX.Length);
                guid = ConvertBookmarkIdToGuid(id);
            }

            return guid;
        }

        /// <summary>
        /// In order to have a table that appear's to have its own root parent, a set of hidden parent bookmarks needs to be
        /// inserted before the table to represent the table's parent block.  This function figures out what needs to be
        /// put into those parent bookmarks for them to remain valid even if the table is actually deleted unexpectedly by
        /// the user.
        /// </summary>
        /// <param name="tableRange"></param>
        /// <returns>A list of bookmark names that need to be moved.</returns>
        public static List<string> GetTableEndingBookmarks(Microsoft.Office.Interop.Word.Range tableRange)
        {
            List<string> markNames = new List<string>();

            if (tableRange != null)
            {
                int tableEnd = tableRange.End;
                int tableStart = tableRange.Start;

                if (tableRange.Bookmarks != null && tableRange.Bookmarks.Count > 0)
                {
                    foreach (Microsoft.Office.Interop.Word.Bookmark b in tableRange.Bookmarks)
                    {
                        // Only bookmarks that end exactly where the table ends and start before it
                        // qualify, which selects parent bookmarks that wrap the table from
                        // outside; bookmarks starting inside the table are left out.
                        if (b.End == tableEnd && b.Start < tableStart)
                        {
                            markNames.Add(b.Name);
                        }
                    }
                }
            }

            return markNames;
        }

        #endregion

        #region Callback Events

        /// <summary>
        /// Selects the area of the specified noteblock
        /// </summary>
        /// <param name="region"></param>
        public void ActivateRegion(TemplateRegion region)
        {
            if (region.CheckIfNoteblockSelected())
            {
                // Only the first selection's block key is used; any further regions are ignored.
                DetailBlockKey blockKey = region.MyRegions[0].BlockKey;
                ActivateRegion(blockKey);
            }
        }

        /// <summary>
        /// Returns the name of the active sheet in the document.
        /// </summary>
        /// <returns>The name of the document, or null when no document is open.</returns>
        public string GetActiveSheetName()
        {
            // The null-conditional chain makes a null document, application or document
            // collection, or zero documents, all return null.
            if (!(theDocument?.Application?.Documents?.Count > 0))
            {
                return null;
            }

            return theDocument?.Name;
        }

        /// <summary>
        /// Returns the info on the currently selected region(s) in the document.
        /// </summary>
        public TemplateRegion[] GetSelectedAreas()
        {
            // Last selection processed
            TemplateRegion tempRegion = new TemplateRegion();
            tempRegion.SheetName = "Document";

            tempRegion.MyRegions = new System.Collections.Generic.List<Jalvono.MAX.Client.DocumentInterface.Data.SelectionInfo>();
            // This always returns one placeholder region at selection (0, 0), whatever is actually
            // selected.
            tempRegion.MyRegions.Add(new Jalvono.MAX.Client.DocumentInterface.Data.SelectionInfo(0, 0));

            TemplateRegion[] ret = new TemplateRegion[1];
            ret[0] = tempRegion;

            return ret;
        }


        /// <summary>
        /// Returns the currently selected region as <see cref="TemplateRegion"/>
        /// </summary>
        public TemplateRegion[] GetSelectedRegions()
        {
            TemplateRegion region = this.GetActiveTemplateRegion();

            if (region != null)
            {
                return new TemplateRegion[] { region };
            }
            else
            {
                return new TemplateRegion[] { };
            }
        }

        /// <summary>
        /// Returns the TemplateRegion object representing the current selection in the document.
        /// </summary>
        public TemplateRegion GetActiveTemplateRegion()
        {
            if (theDocument == null)
            {
                return null;
            }

            TemplateRegion ret = null;

            // Turn of screen updating to prevent flickering
            bool screenUpdating = this.ScreenUpdating;

            try
            {
                // Screen updating is switched off only when it was on, and the finally block only
                // restores it in that case, so an outer caller that already disabled it keeps
                // control.
                if (screenUpdating == true)
                {
                    this.ScreenUpdating = false;
                }

                if (GetCurrentDialogsClient().IsShowingTaggingParagraph)
                {
                    // If the Detail Paragraph TGF window is open, use the locked detail
                    // area when Word loses focus instead of the selected text. This area will match the 
                    // detail area of the focused paragraph.
                    ret = activeDetailRegion;
                }
                else
                {
                    // Current sheet selected
                    TemplateRegion tempRegion = new TemplateRegion();
                    tempRegion.SheetName = "Document";

                    tempRegion.MyRegions = new System.Collections.Generic.List<Jalvono.MAX.Client.DocumentInterface.Data.SelectionInfo>();

                    // Start by creating a DetailBlockKey representing just the parent blockKey.
                    Jalvono.MAX.Client.DocumentInterface.Data.SelectionInfo selInfo;

                    selInfo = new Jalvono.MAX.Client.DocumentInterface.Data.SelectionInfo();
                    selInfo.BlockKey = new DetailBlockKey();
                    selInfo.BlockKey.NoteblockId = "DocumentNoteBlock";
                    selInfo.BlockKey.SectionId = GetParentSectionIdFromSelectedRegion();

                    // Get the current selection Range
                    Microsoft.Office.Interop.Word.Range clickedRange = theDocument.Application.Selection.Range;

                    // First, check if the cursor is at the end of a text region.  This case is tracked
                    // since sometimes in identical but unsaved markups, applying to selectedrange or
                    // one-col-back produces different results.  A known case is to go to the end of text
                    // region and double click to select the word, in this case the wrong markup was applied
                    // because the selected range is just out of the content control.
                    WordMarkupLink parentMarkupLink = this.GetParentMarkupLink(clickedRange);

                    // Check the conditions for a one column back type determination of tag type
                    // since we were at the end.
                    if (IsCursorAtEndOfMarkup())
                    {
                        this.currentgoodTypingPos = 0;

                        // In this case, at the end of the region, we have back up one column always.
                        Microsoft.Office.Interop.Word.Range oneColBackRange = clickedRange.Duplicate;

                        // Back up one character to get the markup one character before
                        object unit = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                        // Moving by -1 character collapses the duplicate and steps back one
                        // position; the original selection is not changed.
                        object count = -1;
                        oneColBackRange.Move(ref unit, ref count);

                        // Was there a markup at the previous character?
                        WordMarkupLink oneColBackMarkupLink = GetParentMarkupLink(oneColBackRange);
                        if (oneColBackMarkupLink != null)
                        {
                            parentMarkupLink = oneColBackMarkupLink;
                        }
                    }

                    // Fall through algorithm:  when right-clicking on any range (including collapsed ranges)
                    // we start by assuming we can apply to the link we found at the range.  However, under
                    // certain more complicated situations, the decision to apply to the found link is changed.
                    bool applyToFoundMarkup = true;

                    // Any non-collapsed selection starts as not applying to the found markup, and
                    // only the exact-match, table or whole-content-control cases below turn it
                    // back on.
                    if (theDocument.Application.Selection.Type != WdSelectionType.wdSelectionIP)
                    {
                        applyToFoundMarkup = false;

                        // If the parent markup link is the selected range exactly or we've found a table
                        // as part of the selection, then we to apply to the parent markup link.
                        if (parentMarkupLink != null)
                        {
                            if (WordExtensions.CompareTo(parentMarkupLink.Range, clickedRange) == 0 ||
                                 IsRangeInTable(clickedRange))
                            {
                                // Apply to parent markup when:
                                // 1.]  The parent markup link is the same as the selected range exactly, or
                                // 2.]  The selected range is in a table
                                applyToFoundMarkup = true;
                            }

                            // Here is a case of a selection spanning a whole content control
                            else if (IsRangeSpanningEntireContentControl(clickedRange))
                            {
                                // Apply if the content control is the same OR
                                // if the parent markup spans a content control of the same section.
                                if (parentMarkupLink.IsContentControlLink && parentMarkupLink.MarkupId == selInfo.BlockKey.SectionId ||
                                    IsRangeSpanningEntireContentControl(parentMarkupLink.Range) && GetParentSectionId(parentMarkupLink.Range) == selInfo.BlockKey.SectionId)
                                {
                                    // This matches the content control we just right clicked on, in this case
                                    // it is ok to the apply to the parent markup link.
                                    bool suppress = false;

                                    try
                                    {
                                        // Selecting the markup range would otherwise raise
                                        // selection events; events are turned back on only when
                                        // they were not already ignored before this call.
                                        SetIgnoreEvents(true, out suppress);
                                        parentMarkupLink.Range.Select();
                                        applyToFoundMarkup = true;
                                    }
                                    finally
                                    {
                                        if (!suppress)
                                        {
                                            SetIgnoreEvents(false, out suppress);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (applyToFoundMarkup)
                    {
                        if (parentMarkupLink != null)
                        {
                            selInfo.BlockKey.DetailBlockId = parentMarkupLink.MarkupId;

                            // A partial cell selection is treated as plain text, and only
                            // whole-cell or multi-cell table selections get a cell address.
                            if (IsRangeInTable(clickedRange) && IsRangePartialTableCell(clickedRange) == false)
                            {
                                // Table cell case - the children are matched to the tables through their cell address
                                // relationship to the table cell address.
                                Microsoft.Office.Interop.Word.Table aTable = GetParentTable(clickedRange);

                                WordMarkupLink rowMarkupLink = GetTableMarkupLink(aTable);

                                if (rowMarkupLink != null)
                                {
                                    selInfo.BlockKey.DetailBlockId = rowMarkupLink.MarkupId;
                                }
                                else
                                {
                                    // No table markup was found, so assign the table's parent markup link
                                    selInfo.BlockKey = AssignTableParentMarkupLink(selInfo.BlockKey, clickedRange, false);
                                }

                                // Reading the cell address needs the document unprotected here;
                                // protection is restored in finally.
                                bool workingInTable = IsProtected();
                                if (workingInTable)
                                {
                                    Unprotect();
                                }

                                try
                                {
                                    selInfo.BlockKey.DetailCellAddress = this.GetRangeCellAddress(clickedRange);
                                }
                                finally
                                {
                                    if (workingInTable)
                                    {
                                        Protect();
                                    }
                                }
                            } // End of is range in table and not in a partial table cell.
                        } // End of if we found a parent link, process just as a text-region link
                        else if (IsRangeInTable(clickedRange) && IsRangePartialTableCell(clickedRange) == false)
                        {
                            // No defined markup found for this table, we make the selection a whole table
                            selInfo.BlockKey = AssignTableParentMarkupLink(selInfo.BlockKey, clickedRange, true);
                        }
                    } // End of apply to found markup.
                    // This runs even when no markup applied, so the returned region then holds
                    // only the parent section with no detail block id.
                    selInfo.TheRegion.SheetName = tempRegion.SheetName;


                    tempRegion.MyRegions.Add(selInfo);
                    ret = tempRegion;
                }
            }
            finally
            {
                if (screenUpdating)
                {
                    this.ScreenUpdating = screenUpdating;
                }
            }

            return ret;
        }

        /// <summary>
        /// Assigns a parent markup link (if neccessary - existing markup links are left intact) to the location of the incoming range
        /// input argument.
        /// </summary>
        /// <param name="blockKey">Block key selection</param>
        /// <param name="range">The range to apply</param>
        /// <param name="setCellAddress">True when cell address should be set</param>
        /// <returns>The block key value after the attempt to apply a link (or not).</returns>
        private DetailBlockKey AssignTableParentMarkupLink(DetailBlockKey blockKey, Microsoft.Office.Interop.Word.Range range, bool setCellAddress)
        {
            Microsoft.Office.Interop.Word.Range tableRange = GetParentTableRange(range);

            WordMarkupLink parentMarkupLink = GetParentMarkupLink(tableRange);

            if (setCellAddress)
            {
                blockKey.DetailCellAddress = GetRangeCellAddress(range);
            }

            // Check if the table already has a markup defined.
            if (parentMarkupLink == null)
            {
                // No markup was found. In this case a hidden top row is added to the table.
                if (tableRange.Tables != null && tableRange.Tables.Count == 1)
                {
                    WordClientTable clientTable = new WordClientTable(null, theDocument.Application, this);
                    Microsoft.Office.Interop.Word.Table t = tableRange.Tables[1];
                    clientTable.AddHiddenTopRow(ref t);
                }

                DetailBlockKey createdBlockKey = CreateMarkupLink(tableRange, false /*false is do not show dialog*/);
                blockKey.DetailBlockId = createdBlockKey.DetailBlockId;

                DetailTable tableLink = new DetailTable();

                // new Guid throws a FormatException if CreateMarkupLink returned an id that is not
                // a GUID string.
                tableLink.Id = new Guid(blockKey.DetailBlockId);
                // This replaces any cell address set above with the TableCellAddress member.
                blockKey.DetailCellAddress = TableCellAddress;

                //add it to our master list of detail blocks so we can now populate this later
                MyNoteblockInfo.DetailLevelBlocks.Add(blockKey.DetailBlockId, tableLink);
            }

            return blockKey;
        }

        /// <summary>
        /// Returns the current document position
        /// </summary>
        public int GetCurrentSelectionRangeStartPosition()
        {
            try
            {
                return theDocument.Application.Selection.Range.Start;
            }
            catch
            {
                // Any COM failure reading the selection is reported as position 0.
                return 0;
            }
        }

        /// <summary>
        /// Returns an array of names for the selected sheets.
        /// </summary>
        public string[] GetSelectedSheetNames()
        {
            return new string[] { "Document" };
        }

        /// <summary>
        /// Returns a Dictionary where key is sheetname and value is current sheet index (in case worksheets reordered)
        /// </summary>
        public Dictionary<string, int> GetSheetIndexInfo()
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();

            ret["Document"] = 0;
            return ret;
        }

        /// <summary>
        /// Returns the information on all the sheets in the document.
        /// </summary>
        public string[] GetSheetNames()
        {
            return new string[] { "Document" };
        }

        /// <summary>
        /// Returns the folio name of the document, or "New Document" when it has none.
        /// </summary>
        public string GetTemplateKey()
        {
            if (theDocument != null)
            {
                // An open document with no folio name is keyed "New Document", and with no
                // document the key is an empty string.
                if (!string.IsNullOrEmpty(folioName))
                    return folioName;
                else
                    return "New Document";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the flag indicating whether the document is currently protected.
        /// </summary>
        /// <returns>True if protected, false otherwise.</returns>
        public bool IsProtected()
        {
            // If the document doesn't exist, protection would return false.
            return theDocument != null && theDocument.ProtectionType != WdProtectionType.wdNoProtection;
        }

        /// <summary>
        /// Turns off protection for the document
        /// </summary>
        public void Unprotect()
        {
            if (theDocument != null && theDocument.ProtectionType != WdProtectionType.wdNoProtection)
            {
                //Toggling the Save State has to be done within 'this function' to maintain proper state

                bool oldTracking = theDocument.TrackRevisions;
                WdRevisionsView oldView = this.DocumentRevisionsView;
                WdRevisionsMode oldMode = this.DocumentRevisionsMode;
                bool oldShowRevsAndComments = DocumentShowRevisionsAndComments;
                bool oldSaveState = theDocument.Saved;
                bool oldIgnore = GetIgnoreEvents();

                try
                {
                    // Events are suppressed only when they were not already ignored, so the
                    // finally block re-enables them only in the case this call turned them on,
                    // leaving an outer suppression intact.
                    if (oldIgnore != true)
                    {
                        SetIgnoreEvents(true, out oldIgnore);
                    }
                    using (CursorHelper cursorHelper = new CursorHelper())
                    {
                        // Unprotecting can change the tracking flag, revision view and mode,
                        // show-revisions setting and saved state; each is captured first and
                        // restored in finally so the caller sees no side effects beyond protection
                        // being removed.
                        theDocument.Unprotect();
                        theDocument.ActiveWindow.View.ShadeEditableRanges = 0; // get rid of square brackets around each editable range
                        theDocument.UndoClear(); // prevent crash on un-protect because of too many undo actions.
                    }
                }
                finally
                {
                    // Always put the revision state back to the orignial state.
                    if (oldTracking != theDocument.TrackRevisions)
                    {
                        theDocument.TrackRevisions = oldTracking;
                    }
                    // The view and mode setters unprotect and reprotect on their own, but by this
                    // point the document is already unprotected, so they only write the value.
                    if (this.DocumentRevisionsView != oldView)
                    {
                        this.DocumentRevisionsView = oldView;
                    }

                    if (this.DocumentRevisionsMode != oldMode)
                    {
                        this.DocumentRevisionsMode = oldMode;
                    }

                    if (DocumentShowRevisionsAndComments != oldShowRevsAndComments)
                    {
                        DocumentShowRevisionsAndComments = oldShowRevsAndComments;
                    }

                    if (oldIgnore != true)
                    {
                        SetIgnoreEvents(false, out oldIgnore);
                    }

                    // Saved is only ever forced back to true; a document that was already dirty
                    // stays dirty, and one that was clean is not marked modified by the unprotect
                    // itself.
                    if (oldSaveState == true)
                    {
                        theDocument.Saved = true;
                    }
                }
            }
        }

        #endregion

        #region Hosted document events

        /// <summary>
        /// Removes content controls added by the user to the main text story.
        /// </summary>
        private void vstoDocument_ContentControlAfterAdd(ContentControl NewContentControl, bool InUndoRedo)
        {
            ExecuteAction(() =>
            {
                // Nothing is done while events are ignored.
                if (GetIgnoreEvents() == false &&
                    NewContentControl.Range.StoryType ==
                        WdStoryType.wdMainTextStory)
                {
                    // Don't let them type inside of the content controls
                    NewContentControl.Delete(true);
                    // And the new content control triggered a new line.
                    theDocument.Application.Selection.Delete();
                    theDocument.Application.Selection.Delete();
                }
            });
        }

        /// <summary>
        /// Runs a document event action and logs any exception before rethrowing it.
        /// </summary>
        private static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ElvaVio.Common.Logger.LogException(ex, "Exception caught in document event.");
                // The exception is logged and then rethrown with its original stack, so the Word
                // event handler still sees the failure.
                throw;
            }
        }

        public void SetFolioInDesignDocument(string xmlFilePath)
        {
            SetCustomXML(xmlFilePath);
        }

        public string GetDocumentContent()
        {
            return GetCustomXML();
        }

        public void ClearFolioInDesignDocument()
        {
            ClearCustomXML();
        }

        public void SaveDesignDocument()
        {
            theDocument.Save();
        }

        public bool TryGetNoteblock(string sheetName, string noteblockId, out Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces.INoteTagger noteblock)
        {
            // This document serves as the tagger for every sheet and noteblock id, so the lookup
            // always succeeds.
            noteblock = this;
            return true;
        }

        /// <summary>
        /// Stretches the given bookmark from its first paragraph to the end of its last paragraph or last table.
        /// </summary>
        /// <param name="bookmakrId">Id of the bookmark to move</param>
        public void MoveAutoTaggedLevel1BookMarks(string bookmakrId)
        {
            Microsoft.Office.Interop.Word.Bookmark bookmark = GetBookmark(bookmakrId);
            // A bookmark spanning one paragraph or less is left unchanged.
            if (bookmark != null && bookmark.Range.Paragraphs != null && bookmark.Range.Paragraphs.Count > 1)
            {
                int start = bookmark.Range.Paragraphs[1].Range.Start;
                // Word collections are 1-based, so Paragraphs[Count] is the last paragraph;
                // Tables[Count] is the last table.
                int end = bookmark.Range.Paragraphs[bookmark.Range.Paragraphs.Count].Range.End;
                int tableEnd = end;
                if (bookmark.Range.Tables != null && bookmark.Range.Tables.Count > 0)
                {
                    tableEnd = bookmark.Range.Tables[bookmark.Range.Tables.Count].Range.End;
                }

                // The end is taken as the larger of the paragraph end and the last table end, so a
                // trailing table stays inside the bookmark.
                if (tableEnd > end)
                {
                    end = tableEnd;
                }

                bookmark.Start = start;
                bookmark.End = end;
            }
        }

        public void OnBeforeDocumentSave()
        {
            CloseDetailParagraphControl();
            CloseLinkManager();
        }

        public bool CurrentSelectionInsideTable()
        {
            bool insideTable = false;
            Microsoft.Office.Interop.Word.Selection selection = theDocument.Application.Selection;
            Microsoft.Office.Interop.Word.Range range = selection.Range;
            if (range.Tables.Count > 0)
            {
                insideTable = true;
            }

            return insideTable;
        }

        public void HighlightDestination(System.Guid blockId)
        {
            Microsoft.Office.Interop.Word.Table table = GetWordTableFromChild(ConvertGuidToBookmarkId(blockId));
            // GetWordTableFromChild may return null, and then this line throws
            // NullReferenceException; CrossfireLinkInsideTable uses null to mean there is no
            // table.
            table.Range.Select();
        }

        public bool CrossfireLinkInsideTable(System.Guid blockId)
        {
            Microsoft.Office.Interop.Word.Table table = GetWordTableFromChild(ConvertGuidToBookmarkId(blockId));
            return table != null;
        }

        public void HighlightDestinationParagraph(System.Guid blockId)
        {
            DetailBlockKey blockKey = new DetailBlockKey();
            blockKey.DetailBlockId = blockId.ToString();
            // Cell address (0, 0) targets the block itself rather than a cell inside a table.
            blockKey.DetailCellAddress = new ElvaVio.OfficeConnect.Common.CellAddress(0, 0);
            ActivateRegion(blockKey);
        }

        /// <summary>
        /// Publishes a linked Excel range into the document as a table at the current selection.
        /// </summary>
        /// <param name="myRangeName">Name of the linked range</param>
        /// <param name="newFileName">File name used for the publish</param>
        /// <param name="myRange">The linked range</param>
        /// <param name="rowIds">Row ids of the linked range</param>
        /// <param name="colIds">Column ids of the linked range</param>
        /// <param name="tableBlockId">Receives the block id of the published table</param>
        /// <param name="errorInfo">Receives the error when publishing failed</param>
        /// <returns>True when the table was published and its bookmarks applied</returns>
        public bool PublishExcelLink(string myRangeName, string newFileName, object myRange, Dictionary<int, string> rowIds
                ,Dictionary<int, string> colIds, ref string tableBlockId, out ErrorInfo errorInfo)
        {
            bool success = false;
            // Activating first makes theDocument's application selection refer to this document
            // when several are open.
            theDocument.Activate();

            Microsoft.Office.Interop.Word.Selection selection = theDocument.Application.Selection;

            errorInfo = null;

            ExcelLinkWordPublish wordPublish = new ExcelLinkWordPublish(selection, rowIds, colIds, myRangeName, newFileName);

            try
            {
                Microsoft.Office.Interop.Word.Paragraph hiddenParagraph = WordExtensions.InsertHiddenParagraphBefore(selection.Range);
                if (hiddenParagraph != null)
                {
                    // The selection is collapsed to the end of the hidden paragraph so the table
                    // is inserted after it.
                    theDocument.Application.Selection.SetRange(hiddenParagraph.Range.End, hiddenParagraph.Range.End);
                }

                // The publisher was built with the selection as it was before the move, so it gets
                // the updated selection here.
                wordPublish.Selection = theDocument.Application.Selection;

                // When at the end of a markup, the markup is extended to cover the new table
                WordMarkupLink parentMarkupLink = null;
                // The end-of-markup check runs after the selection has moved, so it tests the
                // position where the table will go.
                if (IsCursorAtEndOfMarkup())
                {
                    Microsoft.Office.Interop.Word.Range oneColBackRange = selection.Range.Duplicate;
                    object unit = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                    object count = -1;
                    oneColBackRange.Move(ref unit, ref count);
                    parentMarkupLink = GetParentMarkupLink(oneColBackRange);
                }

                if (ApplyConvertedDocToCurrentDoc(wordPublish))
                {
                    // Apply the new Table bookmarks
                    if (ApplyRowColumnLevelBookmarks(wordPublish))
                    {
                        // Success and the table id are reported only when the row and column
                        // bookmarks also applied; the table stays in the document even when they
                        // fail.
                        success = true;
                        tableBlockId = wordPublish.TableBlockId;
                    }

                    if (parentMarkupLink != null)
                    {
                        // The enclosing markup is extended so the new table falls inside it.
                        parentMarkupLink.Range.End = wordPublish.NewTable.Range.End;
                    }

                    wordPublish.NewTable.Select();
                    wordPublish.NewTable.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);
                }

                // Any message set by the publisher counts as failure even after the steps above
                // worked, sending control to the catch that deletes the new table.
                if (wordPublish.ErrorMessage != string.Empty)
                {
                    throw new Exception(wordPublish.ErrorMessage);
                }
            }
            catch (System.Exception x)
            {
                // If there is a failure, the table that was being inserted is deleted.
                if (wordPublish.NewTable != null)
                {
                    wordPublish.NewTable.Delete();
                }
                ElvaVio.Common.Logger.LogException(x);
                success = false;
                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = x.Message;
                
            }
            finally
            {
                // Clearing the undo list keeps an error from crashing the next document operation.
                theDocument.UndoClear();
            }

            return success;
        }
        #endregion 
    }
    #endregion
}
