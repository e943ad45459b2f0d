/*
 * Wraps a running Word application so the designer can treat its open documents as tagged design
 * documents, building a fresh WordDesignDocument wrapper on each request while keeping one
 * highlight-state object per document identity in a cache, so highlighting survives across
 * wrappers. Keystroke checks (delete, edit, whole-section overwrite) ask the wrapper about locked
 * sections and markup boundaries before letting Word process a key, and sometimes ask the user
 * first. Bulk operations switch off event handling and screen updating through the Set* methods,
 * which hand back the previous value so a finally block can restore it. Word event handlers run
 * through ExecuteAction, which logs and rethrows. Selection changes drive smart selection, the
 * selection, region and section change events, and the whole-section flag that later keystroke
 * checks read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Service.Contract;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.Managers;
using Briterel.Crossfire.Presenters.Events;
using ElvaVio.Common.Office.Word;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Windows;
using Briterel.Client.Win32Wrappers;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
	/// <summary>
	/// Word specific implementation of an IDesignApplication object.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public partial class WordDesignApplication : IDesignApplication, IDisposable
	{
		/// <summary>
		/// The Word application every member reads and drives; the public constructor rejects null,
		/// so it is only unset when the protected constructor is used.
		/// </summary>
		protected Word.Application theApp;
        /// <summary>
        /// Backing field for IsOpeningWorkbook; the property only stores and returns it and does
        /// not change any behaviour here.
        /// </summary>
        protected bool isOpeningWorkbook;
        public bool IsOpeningWorkbook
        {
            get { return isOpeningWorkbook; }
            set { isOpeningWorkbook = value; }
        }
		/// <summary>
		/// One provider shared by every WordDesignDocument wrapper this class builds, and used by
		/// OnDocumentClosed to find the dialogs client of a document that has just closed.
		/// </summary>
		private readonly DialogsClientProvider dialogsClientProvider = new DialogsClientProvider();
        /// <summary>
        /// Countdown used by CheckRepeatingKey for repeated Backspace presses: ResetCounter sets it
        /// to -1, each press lowers it by one, and once it is zero or below a new count is taken
        /// from FindNextMarkupOnLeft.
        /// </summary>
        private int nextLeftTag;
        /// <summary>
        /// Same countdown as nextLeftTag, but for repeated Delete presses, refilled from
        /// FindNextMarkupOnRight.
        /// </summary>
        private int nextRightTag;
		/// <summary>
		/// Holds one DocumentHighlightInfo per document identity, so the short-lived wrappers made
		/// for the same document share highlight state; CloseActiveDocument removes entries and
		/// Dispose clears the cache.
		/// </summary>
		private readonly Dictionary<DocumentContainerIdentity, DocumentHighlightInfo> highlightInfoCache = new Dictionary<DocumentContainerIdentity, DocumentHighlightInfo>();

        /// <summary>
        /// Time the user last declined the delete prompt; ConfirmDeleteSelectedContent skips the
        /// prompt and refuses the delete while less than three seconds have passed since then.
        /// </summary>
        private DateTime lastDialogResponse;

		/// <summary>
		/// Backing field for IsSavingWorkbook; like isOpeningWorkbook it is only stored and
		/// returned.
		/// </summary>
		protected bool isSavingWorkbook;
        public bool IsSavingWorkbook
        {
            get { return isSavingWorkbook; }
            set { isSavingWorkbook = value; }
        }

        /// <summary>
        /// Last selection type and table state built by BuildSelectionChangedArgs; they are
        /// overwritten on every build.
        /// </summary>
        private DocumentSelectionType lastSelectionType = DocumentSelectionType.TableCell;
        private bool lastInTable = false;
        /// <summary>
        /// Region last reported by SelectedRegionChanged; OnSelectedRegionChanged compares against
        /// it and OnDragDrop hands it to MetaDataDropped.
        /// </summary>
        private TemplateRegion activeRegion = null;
        /// <summary>
        /// Section id of the last SelectedSectionChanged; empty means no section, so the next
        /// selection inside any section raises the event again.
        /// </summary>
        private string lastSelectedSectionId = string.Empty;

        /// <summary>
        /// True while the selection covers a whole content control; recomputed by
        /// CheckEntireSectionSelection on each processed selection change and read by
        /// CheckingSectionSelectionWithEditing.
        /// </summary>
        private bool EntireSectionSelected { get; set; }

        /// <summary>
        /// Leaves theApp, activeRegion and monitor unset; a derived type has to provide them before
        /// any member that uses them runs.
        /// </summary>
        protected WordDesignApplication()
        {
        }

        public WordDesignApplication(Word.Application app)
        {
            // Null is rejected at once, so every later use of theApp in this instance can read it
            // without a check.
            this.theApp = app ?? throw new ArgumentNullException("app");

            // Starting the clock at construction means a delete prompt is only shown once three
            // seconds have passed since the object was created.
            this.lastDialogResponse = System.DateTime.Now;

            // Starting region with a single SelectionInfo for the document-level note block, so
            // the first real region differs and raises SelectedRegionChanged, and a drop before
            // any selection still has a region to report.
            this.activeRegion = new TemplateRegion()
            {
                MyRegions = new List<SelectionInfo>() 
                { 
                    new SelectionInfo(
                        new DetailBlockKey
                        {
                            NoteblockId = "DocumentNoteBlock"
                        })
                }
            };

            activeRegion.SheetName = "Document";
            this.EntireSectionSelected = false;
            // The close monitor is bound to the same Word application and is disposed in Dispose.
            this.monitor = new DocumentClosedMonitor(app);
        }

		#region Event Handlers

		/// <summary>
		/// Raised by OnDragDrop when the first selection change after a metadata drag completes the
		/// drop.
		/// </summary>
		public event MetaDataDroppedHandler MetaDataDropped;
		/// <summary>
		/// Raised only when the active template region differs from activeRegion.
		/// </summary>
		public event SelectedRegionChangedHandler SelectedRegionChanged;
		/// <summary>
		/// Raised only when a single-region selection moves to a section id different from
		/// lastSelectedSectionId.
		/// </summary>
		public event SelectedSectionChangedHandler SelectedSectionChanged;

		/// <summary>
		/// Raised by OnSelectionChange with the selection type and table state built by
		/// BuildSelectionChangedArgs.
		/// </summary>
		public event SelectionChangedHandler SelectionChanged;

		public event EventHandler<Briterel.Crossfire.VSTOCommon.Interfaces.DocumentOperationEventArgs> NewDocument;
		public event EventHandler<Briterel.Crossfire.VSTOCommon.Interfaces.DocumentOperationEventArgs> DocumentOpen;
		/// <summary>
		/// Forwarded from OnDocumentClosed, before the closed document's dialogs are shut.
		/// </summary>
		public event EventHandler<Briterel.Crossfire.VSTOCommon.Interfaces.DocumentAfterCloseEventArgs> DocumentClosed;
		public event EventHandler<Briterel.Crossfire.VSTOCommon.Interfaces.DocumentOperationEventArgs> DocumentActivated;
		/// <summary>
		/// Raised by OnDocumentBeforeSave with the document identity, full name and SaveAsUI flag;
		/// the Cancel value is not changed.
		/// </summary>
		public event EventHandler<Briterel.Crossfire.VSTOCommon.Interfaces.DocumentBeforeSaveEventArgs> DocumentBeforeSave;

		#endregion Event Handlers

		#region IApplicationWindow interface

		/// <summary>
		/// When true, selection changes call PerformSmartSelect on the active wrapper instead of
		/// ValidateSelection.
		/// </summary>
		public bool EnableSmartSelect { get; set; }

		/// <summary>
		/// While true, the selection change and before-save handlers return at once; the Set*
		/// helpers and the protect methods raise it around bulk changes.
		/// </summary>
		public bool IgnoreEvents { get; set; }

		/// <summary>
		/// Set while metadata is being dragged; the next selection change treats the new selection
		/// as the drop point.
		/// </summary>
		public bool IsDraggingMetaData { get; set; }

		public IWin32Window ApplicationWindow
		{
			get
			{
				// Wraps Word's main window handle so it can serve as a Windows Forms owner.
				return theApp.GetWindow();
			}
		}

		public IWin32Window ActiveDocumentWindow
		{
			get
			{
				// Window of the active document; WindowActivate makes it the default owner of
				// later message boxes.
				return ((Word._Document)theApp.ActiveDocument).GetWindow();
			}
		}

		/// <summary>
		/// Gets/Sets whether the current/active document is saved.
		/// </summary>
		public bool ActiveDocumentSavedState
		{
            // A blank document reports as saved even when Word's Saved flag is false, and the
            // setter does nothing when no document is open.
            get { return IsActiveDocumentBlank || theApp.ActiveDocument.Saved; }
            set { if (HasActiveDocument()) { theApp.ActiveDocument.Saved = value; } }
		}

        /// <summary>
        /// Determines if the Active Document is a 'Blank' Document
        /// Blank meaning that no template is applied and no edits have
        /// been made to the document. This method also encompasses the
        /// state when the document has just been created - when the Count is
        /// zero but ActiveDocument is not null
        /// </summary>
        protected internal bool IsActiveDocumentBlank
        {
            get
            {
                // A content range from 0 to 1 holds only the final paragraph mark, so such a
                // document has no text; with no document open this is also true.
                return !HasActiveDocument()
                       ||
                       (theApp.ActiveDocument.Content.Start == 0 && theApp.ActiveDocument.Content.End == 1);
            }
        }

        /// <summary>
        /// Retrieves the current multi user
        /// mode for the currently active document
        /// </summary>
        public bool IsFolioInMultiUserMode
        {
            get
            {
                // False when no document is open, since GetWordDesignDocument then returns null.
                var wordDesignDocument = GetWordDesignDocument();
                return wordDesignDocument?.IsFolioInMultiUserMode ?? false;
            }
            set
            {
                // Goes through GetActiveDesignDocument, which returns the same kind of wrapper, so
                // the value is written to the active document's wrapper, or ignored with no
                // documents.
                var wordDesignDocument = GetActiveDesignDocument() as WordDesignDocument;
                if (wordDesignDocument != null)
                    wordDesignDocument.IsFolioInMultiUserMode = value;
            }
        }

        /// <summary>
        /// Gets whether "Folios" are open in the MS Word application.
        /// </summary>
        public bool AreFoliosOpen => theApp.Documents.Count > 0;

		/// <summary>
		/// Count is tested first, so ActiveDocument is not read when no documents are open.
		/// </summary>
		private bool HasActiveDocument()
		{
            return !(theApp.Documents.Count == 0 || theApp.ActiveDocument == null);
		}

		/// <summary>
		/// Reports the old setting through origFlag so a caller can restore it by passing it back;
		/// when the value already matches, nothing is written.
		/// </summary>
		public void SetScreenUpdating(bool flag, out bool origFlag)
		{
			// save the old flag setting
			origFlag = theApp.ScreenUpdating;

			// don't change if we don't need to
			if (origFlag == flag) return;

			// Turning screen updating off also hides the status bar, and turning it on shows it
			// again, but only while documents are open.
			theApp.ScreenUpdating = flag;

            // Ensure all status messages are displayed on the screen, as this gets disabled when the screen is not updated.
            if (AreFoliosOpen)
            {
                theApp.DisplayStatusBar = flag;
            }
		}

		public void SetPagination(bool flag, out bool origFlag)
		{
			// save the old flag setting
			origFlag = theApp.Options.Pagination;

			// don't change if we don't need to
			if (origFlag == flag) return;

			theApp.Options.Pagination = flag;
		}

		public void SetDisplayAlerts(bool flag, out bool origFlag)
		{
			// Any alert level other than none counts as on, so turning alerts back on always sets
			// wdAlertsAll rather than the exact earlier level.
			origFlag = (theApp.DisplayAlerts != 0);

			// don't change if we don't need to
			if (origFlag == flag) return;
			// True maps to every alert and false to none.
			theApp.DisplayAlerts = flag ? Word.WdAlertLevel.wdAlertsAll : Word.WdAlertLevel.wdAlertsNone;
		}

		/// <summary>
		/// Same save-and-restore contract as SetScreenUpdating, applied to IgnoreEvents only.
		/// </summary>
		public void SetIgnoreEvents(bool flag, out bool origFlag)
		{
			// save the old flag setting
			origFlag = IgnoreEvents;

			// don't change if we don't need to
			if (origFlag == flag) return;

			IgnoreEvents = flag;
		}


        public void SetStatusBarMessage(string message)
        {
            // Writes the message straight to Word's status bar, which only shows while
            // DisplayStatusBar is on.
            theApp.StatusBar = message;
        }

		#endregion IApplicationWindow interface

        /// <summary>
        /// Returns null when no document is open; otherwise builds a new wrapper around the active
        /// document each call, with its highlight info taken from the cache by identity. Callers
        /// that do not check for null need an open document.
        /// </summary>
        private WordDesignDocument GetWordDesignDocument()
        {
            if (theApp.Documents.Count == 0)
            {
                return null;
            }

            // The identity is used as a Dictionary key, so the active document must have a
            // container identity; a null key would make the lookup throw.
            var info = GetOrCreateHighlightInfo(theApp.ActiveDocument.GetDocumentContainerIdentity());
            return new WordDesignDocument(theApp.ActiveDocument, dialogsClientProvider, info);
        }

        public IDesignDocument GetActiveDesignDocument()
        {
            return GetWordDesignDocument();
        }

		/// <summary>
		/// Retrieves the design document with the given identity from the hosting environment.
		/// </summary>
		/// <param name="containerIdentity">The identity to match.</param>
		/// <returns>The requested document if it is opened
		/// in the hosting environment, otherwise null.</returns>
        public IDesignDocument GetDesignDocument(ElvaVio.OfficeConnect.Reporting.Clients.DocumentContainerIdentity containerIdentity)
		{
            // Returns null early, before any cache entry is made, when Word has no documents.
            if (theApp.Documents.Count == 0)
            {
                return null;
            }

            // Documents without an identity never match, because the null-conditional call falls
            // back to false.
            var document = theApp.Documents.OfType<Word._Document>().FirstOrDefault(d => d.GetDocumentContainerIdentity()?.Equals(containerIdentity) ?? false);
            // The cache entry is created before the match is checked, so asking for an identity
            // that has no open document still adds an entry for it.
            var info = GetOrCreateHighlightInfo(containerIdentity);
            return (document == null) ? null : new WordDesignDocument(document, dialogsClientProvider, info);
        }

        public IEnumerable<IDesignDocument> GetAllDesignDocuments()
        {
            // Returns an empty sequence rather than null when Word has no documents.
            if (theApp.Documents.Count == 0)
            {
                return Enumerable.Empty<IDesignDocument>();
            }

            // Documents without an identity are left out, which also keeps null keys out of
            // highlightInfoCache.
            var documents = theApp.Documents.OfType<Word._Document>()
                                            .Where(
                                                d => d.GetDocumentContainerIdentity() != null);
            // The sequence is lazy: wrappers and cache entries are only made while it is
            // enumerated, and each enumeration makes new wrappers.
            return documents
                .Select(
                    document =>
                    new WordDesignDocument(
                        document, dialogsClientProvider,
                        GetOrCreateHighlightInfo(document.GetDocumentContainerIdentity())));
        }

        public bool IsPrintPreviewVisible()
        {
            // Reports whether Word's print preview ribbon tab is showing; TogglePrintPreview uses
            // it before closing the preview.
            return theApp.CommandBars.GetVisibleMso("TabPrintPreview");
        }

        public void SetTitleBars(string appTitle, string folioTitle)
        {
            // With no application or no active window there is no caption to set, so both titles
            // are left unchanged.
            if (theApp == null)
                return;

            if (theApp.ActiveWindow == null)
                return;

            theApp.Caption = appTitle;
            theApp.ActiveWindow.Caption = folioTitle;
        }

        /// <summary>
        /// Passes Word's before-save call on as DocumentBeforeSave; SaveAsUI is passed by value and
        /// Cancel is left as Word gave it.
        /// </summary>
        private void OnDocumentBeforeSave(Word.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            DocumentBeforeSave?.Invoke(this,
                       new DocumentBeforeSaveEventArgs(Doc.GetDocumentContainerIdentity(), Doc.FullName, SaveAsUI));
        }

        private void WindowActivate(Word.Document Doc, Word.Window Wn)
        {
            // The default owner is set before DocumentActivated runs, so message boxes shown by
            // its handlers open over the newly activated window.
            ExecuteAction(() =>
            {
                ApplicationMessageBox.DefaultOwner = ActiveDocumentWindow;
                DocumentActivated?.Invoke(this, new Briterel.Crossfire.VSTOCommon.Interfaces.DocumentOperationEventArgs(Doc.FullName));
            });
        }

        /// <summary>
        /// Forwards the close, refreshes every ribbon control (the empty id), then closes the
        /// tagging paragraph and link manager dialogs tied to the closed document.
        /// </summary>
        private void OnDocumentClosed(object sender, DocumentAfterCloseEventArgs args)
        {
            DocumentClosed?.Invoke(this, args);
            Briterel.Crossfire.VSTOCommon.VSTOController.TheMgr.InvalidateRibbonControl(string.Empty);
            // The as cast yields null if the identity is of another type, and the dialogs are then
            // left alone.
            var dialogsClient = dialogsClientProvider.GetDialogsClient(args.DocumentContainerIdentity as DocumentContainerIdentity);
            if (dialogsClient != null)
            {
                dialogsClient.CloseTaggingParagraph();
                dialogsClient.CloseLinkManager();
            }
        }

        /// <summary>
        /// Gets the document properties for the active folio/document.
        /// </summary>
        /// <returns>The <see cref="IDocumentProperties"/> interface.</returns>
        public IDocumentProperties GetDocumentProperties()
        {
            // Built from the active document's identity, which is null when no document is open.
            return new WordDocumentProperties(this.GetDocumentContainerIdentity());
        }

        /// <summary>
        /// Gets the data service implementation.
        /// </summary>
        /// <param name="tr">Template region.</param>
        /// <returns>The <see cref="INoteTagger"/> interface.</returns>
        public INoteTagger GetNoteblock(TemplateRegion tr)
        {
            // The region argument is not used; the active wrapper itself serves as the note
            // tagger, or null with no documents.
            return GetWordDesignDocument();
        }


        /// <summary>
        /// Check to see if you can delete selected content
        /// </summary>
        /// <param name="shiftTableType">Table Type</param>
        /// <param name="keyCode">Keycode</param>
        /// <param name="lastKeyPressed">Last pressed Key</param>
        /// <returns>ConfirmDeleteContentResponse object</returns>
        public ConfirmDeleteContentResponse ConfirmDeleteSelectedContent(ShiftTableType shiftTableType, int keyCode, int lastKeyPressed)
        {
            // Decides whether Word may carry out a Backspace or Delete. A collapsed cursor in a
            // cell goes through the markup-boundary rules below; any other selection gets a table
            // shift type, a header-row check and, when tagged markup with query-backed orphans
            // would be lost, a confirmation. The wrapper must exist, so a document has to be open.
            var wordDesignDocument = GetWordDesignDocument();
            // Reset before any checks, so each delete attempt starts with the wrapper's typing
            // position at zero.
            wordDesignDocument.currentgoodTypingPos = 0;
            var response = new ConfirmDeleteContentResponse();
            response.AllowDelete = true;
            // Locked sections and an open tagging paragraph refuse the delete before any key
            // handling or prompt.
            if (wordDesignDocument.IsSelectionPartOfLockedSection() || wordDesignDocument.IsShowingDetailTaggingParagraph)
            {
                response.AllowDelete = false;
                return response;
            }
            string confirmDelete = StringResourceUtility.GetString("Crossfire.DeleteContent.ConfirmDeleteTagged");
            if (theApp.Selection.Type == Word.WdSelectionType.wdSelectionIP &&
                shiftTableType == ShiftTableType.CursorCell)
            {
                // A repeated key still inside a counted run is allowed without the boundary checks
                // below.
                if (CheckRepeatingKey(keyCode, lastKeyPressed))
                {
                    response.AllowDelete = true;
                    return response;
                }
                // Deleting the last character of markup is turned into writing a space over it;
                // when that replacement succeeds the delete itself is refused, so the markup keeps
                // its length.
                if (wordDesignDocument.IsCursorAtLastCharacterInMarkup())
                {
                    response.AllowDelete = !wordDesignDocument.ReplaceCharacterPreceedingCoursor(" ");
                    return response;
                }
                // The single ampersand evaluates both sides, so
                // IsCursorAtOneCharacterBeforeEndMarkup runs even when the key is not Delete.
                if (keyCode == (int)Win32.VirtualKey.VK_DELETE &
                    wordDesignDocument.IsCursorAtOneCharacterBeforeEndMarkup(theApp.Selection.Range))
                {
                    // The character before the end of the markup becomes a space and Word's own
                    // delete is refused.
                    wordDesignDocument.ReplaceTextAtLocation(theApp.Selection.Range, " ");
                    response.AllowDelete = false;
                    return response;
                }
                if (wordDesignDocument.IsCursorAtBeginningOfMarkup())
                {
                    if (keyCode == (int)Win32.VirtualKey.VK_BACK)
                    {
                        // Backspace at the start of markup removes the content in front of the
                        // tagged region; a successful removal refuses Word's delete, and the run
                        // counters are reset.
                        response.AllowDelete = !wordDesignDocument.RemoveContentBeforeTaggedRegion(theApp.Selection.Range);
                        ResetCounter();
                        return response;
                    }
                    // Any other key at the start of markup is let through.
                    response.AllowDelete = true;
                    return response;
                }
            }
            else
            {
                // CursorCell here means the caller did not decide, so the type is read from the
                // Word selection; any other value from the caller is kept.
                response.ShiftTableType = shiftTableType == ShiftTableType.CursorCell
                                              ? this.GetSelectionShiftTableType()
                                              : shiftTableType;
                // Deleting rows that include a hidden header row is refused with a message and no
                // orphan scan.
                if (response.ShiftTableType == ShiftTableType.TableRowsDelete && wordDesignDocument.DoesSelectionIncludeHiddenHeaderRow())
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.TableCannotRemoveHeaderRow"));
                    response.AllowDelete = false;
                    return response;
                }
                if (response.ShiftTableType == ShiftTableType.TableDelete)
                {
                    // Widens the selection to the whole parent table so the markup and orphan
                    // checks cover everything the deletion will remove.
                    wordDesignDocument.SelectParentTable(wordDesignDocument.GetCurrentLocation());
                }

                bool containsMarkup = wordDesignDocument.DoesSelectionContainMarkup();
                bool spansMarkup = wordDesignDocument.DoesSelectionSpanMarkup();

                // The orphan list is returned to the caller whether or not a prompt follows.
                response.OrphanedItems = wordDesignDocument.GetAllMarkupThatWillBeOrphanedInSelection(DocumentDataManager.TheMgr.GetContentSections(GetDocumentContainerIdentity()), null);

                // The prompt is only needed when markup is involved and at least one orphan is
                // query-backed, as judged by HaveValidMarkup.
                if ((containsMarkup || spansMarkup) && this.HaveValidMarkup(response.OrphanedItems))
                {
                    // Example: declined at 10:00:00; a new delete at 10:00:02 gives 09:59:59,
                    // which is not later, so the delete is refused silently; at 10:00:04 it gives
                    // 10:00:01 and the prompt shows again.
                    if (DateTime.Now.AddSeconds(-3.0) > this.lastDialogResponse)
                    {
                        if (ApplicationMessageBox.Show(confirmDelete, MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            // Only a decline restarts the three-second window; answering Yes
                            // leaves the timestamp and AllowDelete unchanged.
                            this.lastDialogResponse = DateTime.Now;
                            wordDesignDocument.ClearKeyboardBuffer();
                            response.AllowDelete = false;
                            return response;
                        }
                    }
                    else
                    {
                        response.AllowDelete = false;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Returns true while a held Backspace or Delete is still inside the run counted from the
        /// last markup lookup. Trace: after a reset the counter is -1, the first press makes it -2,
        /// so a new count N is fetched and false is returned; the next presses give N-1, N-2 and so
        /// on and return true until the counter reaches zero, when a new count is fetched.
        /// </summary>
        private bool CheckRepeatingKey(int keyCode, int lastKeyPressed)
        {
            var wordDesignDocument = GetWordDesignDocument();
            Word.Range selectionRange;
            // Also supplies the selection range the FindNextMarkup calls measure from.
            bool userWithinRange = wordDesignDocument.IsUserWithinRange(out selectionRange, keyCode, lastKeyPressed == keyCode);
            // Leaving the range or switching keys starts a new run.
            if (!userWithinRange || lastKeyPressed != keyCode)
                ResetCounter();
            bool ignoreProtectionError = false;
            switch (keyCode)
            {
                case (int)Win32.VirtualKey.VK_BACK:
                    nextLeftTag--;
                    if (nextLeftTag <= 0)
                        nextLeftTag = wordDesignDocument.FindNextMarkupOnLeft(selectionRange);
                    else
                        ignoreProtectionError = true;
                    break;

                case (int)Win32.VirtualKey.VK_DELETE:
                    nextRightTag--;
                    if (nextRightTag <= 0)
                        nextRightTag = wordDesignDocument.FindNextMarkupOnRight(selectionRange);
                    else
                        ignoreProtectionError = true;
                    break;
            }
            // Markers are moved after every call, for either key, using both counters.
            wordDesignDocument.RepositionBeginEndMarkers(keyCode == (int)Win32.VirtualKey.VK_BACK, nextLeftTag, nextRightTag);
            return ignoreProtectionError;
        }

        private void ResetCounter()
        {
            // -1 makes the next decrement land at -2, so the following press always fetches a new
            // count.
            nextLeftTag = -1;
            nextRightTag = -1;
        }

        /// <summary>
        /// True when at least one orphan has a MyNuggetFolioCache whose IsQueryNFC is true; a null
        /// or empty list, or a null first entry, gives false straight away.
        /// </summary>
        private bool HaveValidMarkup(List<OrphanedItem> orphanedItems)
        {
            if (orphanedItems == null || orphanedItems.Count == 0 || orphanedItems[0] == null)
            {
                return false;
            }

            var newOrphanedItems = orphanedItems.Where(a => a.MyNuggetFolioCache != null && a.MyNuggetFolioCache.IsQueryNFC()).ToList();

            return !(newOrphanedItems == null || newOrphanedItems.Count == 0 || newOrphanedItems[0] == null);
        }

        /// <summary>
        /// Checks if the content can be cut
        /// </summary>
        /// <returns>True if content can be cut, else false</returns>
        public bool PerformPreCutValidations()
        {
            // These delegates call the active wrapper directly, so they need an open document.
            return GetWordDesignDocument().PerformPreCutValidations();
        }

		/// <summary>
		/// Pastes the content SDT after the cut operation
		/// </summary>
		/// <param name="oContentSections">List of all content sections</param>
		/// <param name="affectedContentSections">List of Affected Content sections</param>
		/// <param name="orphanedItems">List of orphaned items</param>
		/// <returns>True, if the content is pasted, else false</returns>
		public bool PerformPasteAfterCut(List<ContentSection> oContentSections, out List<ContentSection> affectedContentSections, out List<OrphanedItem> orphanedItems)
        {
            return GetWordDesignDocument().PerformPasteAfterCut(oContentSections, out affectedContentSections, out orphanedItems);
        }

		/// <summary>
		///  Pastes the content SDT after the copy operation
		/// </summary>
		/// <param name="orphanedItems">List of orphaned items</param>
		/// <returns>True, if the content is pasted, else false</returns>
		public bool PerformPasteAfterCopy(out List<OrphanedItem> orphanedItems)
        {
            // The copy paste is tied to the active document's identity.
            return GetWordDesignDocument().PerformPasteAfterCopy(GetDocumentContainerIdentity(), out orphanedItems);
        }

        #region Bookmark Methods

        /// <summary>
        /// Checks if the user is overwriting the bookMark text and sets the bookmark accordingly
        /// </summary>
        /// <param name="arg">The KeyPress data</param>
        public void AdjustingBookmark(KeyEventArgs arg)
        {
            // Lets the wrapper decide whether the key press overwrites bookmark text and adjust
            // the bookmark for it.
            var wordDesignDocument = GetWordDesignDocument();
            wordDesignDocument.CheckIfUserOverwritingBookmark(arg);
        }

        # region Modified D-5392
        /// <summary>
        /// To Check if any section is selected and any content is changed
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="dialogResultYes"></param>
        /// <returns>True for selected section and changed content false for else</returns>
        public bool CheckingSectionSelectionWithEditing(int keyValue, out bool dialogResultYes)
        {
            // Returns true when a whole section is selected and the key would type or delete text,
            // after asking the user; dialogResultYes reports the answer. The list covers letters,
            // top-row and number-pad digits, number-pad operators, Backspace, Delete, Enter, Tab,
            // Space and the punctuation keys; other keys return false.
            dialogResultYes = false;
            if (!this.EntireSectionSelected)
            {
                return false;
            }
            else if (keyValue >= 65 & keyValue <= 90 || keyValue >= 96 & keyValue <= 105 ||
                keyValue == 8 || keyValue == 46 || keyValue == 13 || keyValue == 110 || keyValue == 106 || keyValue == 226 ||
                keyValue == 221 || keyValue == 188 || keyValue == 189 || keyValue == 219 || keyValue == 190 || keyValue == 220 ||
                keyValue == 187 || keyValue == 191 || keyValue == 222 || keyValue == 186 || keyValue == 192 || keyValue == 32 ||
                keyValue == 109 || keyValue == 9 || keyValue == 111 || keyValue == 107 || (keyValue >= 48 && keyValue <= 57))
            {
                // The assignment inside the condition stores the answer; Yes also clears the
                // whole-section flag so the next key is not asked about again, while No keeps it
                // set.
                if (dialogResultYes = ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.Warnings.SectionDeletion"), MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    this.EntireSectionSelected = false;
                }
                return true;
            }
            return false;
        }
        # endregion

        #endregion

        /// <summary>
        /// Check to see if you can edit selected content
        /// </summary>
        /// <param name="args">KeyEventArgs</param>
        /// <param name="orphanedItems">List of OrphanedItems</param>
        /// <returns>True, if user can edit else false</returns>
        public bool ConfirmContentEdit(KeyEventArgs args, out List<OrphanedItem> orphanedItems)
        {
            // Returns true when Word may type the key itself; false means the key was refused or
            // already written here. orphanedItems is only filled for a range selection.
            orphanedItems = new List<OrphanedItem>();
            var wordDesignDocument = GetWordDesignDocument();
            if (wordDesignDocument.IsSelectionPartOfLockedSection() || wordDesignDocument.IsShowingDetailTaggingParagraph)
            {
                return false;
            }
            // Without Shift letters come back in upper case; for example KeyCode A maps to 'A' and
            // is lowered to 'a' below.
            uint ch = Win32.MapVirtualKey(args.KeyCode, Win32.MAPVK_VK_TO_CHAR);
            char c = (char)ch;

            // If has value, then we are dealing with a letter
            if (char.IsLetter(c))
            {
                if (!args.Shift)
                {
                    // Convert to lower if not shifted
                    c = char.ToLower(c);
                }
            }
            else if (args.Shift)
            {
                // Must be shifted number
                c = Win32.GetKeyPressedChar(ch, true);
            }

            string confirmEdit = StringResourceUtility.GetString("Crossfire.DeleteContent.ConfirmEditTagged");

            if (theApp.Selection.Type == Word.WdSelectionType.wdSelectionIP)
            {
                // Typing at the end of markup is appended into the tagged region here; success
                // returns false so Word does not insert the character again.
                if (wordDesignDocument.IsCursorAtEndOfMarkup())
                {
                    return !wordDesignDocument.AppendContentToTaggedRegion(theApp.Selection.Range, c.ToString());
                }
            }
            else
            {
                // Same reset as in ConfirmDeleteSelectedContent, for a range selection.
                wordDesignDocument.currentgoodTypingPos = 0;
                bool containsMarkup = wordDesignDocument.DoesSelectionContainMarkup();
                bool spansmarkup = false;
                bool containNotMarkup = false;
                bool leaveNonmarkupalone = false;
                // The three flags are filled by ref from the wrapper's bookmark checks.
                wordDesignDocument.GetSelectionBookMarkProperties(ref spansmarkup, ref containNotMarkup, ref leaveNonmarkupalone);
                orphanedItems = wordDesignDocument.GetAllMarkupThatWillBeOrphanedInSelection(DocumentDataManager.TheMgr.GetContentSections(GetDocumentContainerIdentity()), null);
                // When the selection holds text outside markup, the typed character is written
                // here and the method returns false whatever the user answers.
                if (containNotMarkup || leaveNonmarkupalone)
                {
                    bool allowEdit = true;
                    if (containsMarkup)
                    {
                        if (ApplicationMessageBox.Show(confirmEdit, MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            allowEdit = false;
                        }
                    }

                    if (allowEdit)
                    {
                        if (spansmarkup)
                        {
                            // A selection that spans markup is replaced directly, with events and
                            // screen updating left as they are.
                            wordDesignDocument.SetSelectionValue(c.ToString());
                        }
                        else
                        {
                            bool origIgnoreEvents = false;
                            bool origScreenUpdating = false;
                            SetIgnoreEvents(true, out origIgnoreEvents);
                            // Screen updating is only switched off when it was on, so the restore
                            // below only runs in that case and origScreenUpdating is only read
                            // then.
                            var wasScreenUpdating = theApp.ScreenUpdating;
                            if (wasScreenUpdating)
                                SetScreenUpdating(false, out origScreenUpdating);
                            try
                            {
                                // Writes the character with the second argument set, while events
                                // and redraw are held off.
                                wordDesignDocument.SetSelectionValue(c.ToString(), true);
                            }
                            finally
                            {
                                SetIgnoreEvents(origIgnoreEvents, out origIgnoreEvents);
                                if (wasScreenUpdating)
                                    SetScreenUpdating(origScreenUpdating, out origScreenUpdating);
                            }
                        }
                    }
                    return false;
                }
                else if (containsMarkup && ApplicationMessageBox.Show(confirmEdit, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

		public void ClearReviewHighlighting()
		{
            bool savedIgnoreEvents;
            // Seeded with the current value so that, if ClearReviewHighlighting throws before the
            // next call, the finally block writes back the same value.
            bool savedScreenUpdating = theApp.ScreenUpdating;
            SetIgnoreEvents(true, out savedIgnoreEvents);

            try
            {
                GetWordDesignDocument().ClearReviewHighlighting();
                // Forces redraw on so the cleared highlighting is painted, then the finally block
                // puts back the setting the caller had.
                SetScreenUpdating(true, out savedScreenUpdating);
                // make sure highlighting renders before we leave
                Application.DoEvents();
            }
            finally
            {
                SetIgnoreEvents(savedIgnoreEvents, out savedIgnoreEvents);
                SetScreenUpdating(savedScreenUpdating, out savedScreenUpdating);
            }
		}

		/// <summary>
		/// Applys highlights to the regions passed in. Also returns 
		/// whether the highlighting was successfully or not. If 
		/// highlighting is not successful, it was done for a subset
		/// of the regions.
        /// If an empty list of regions are passed in, returns a NoHighlightingNeeded
		/// </summary>
		/// <param name="regions">Regions to apply highlighting in.</param>
		/// <returns>Whether the highlighting was not completed for given regions.</returns>
		public HighlightStage ApplyReviewHighlighting(List<TemplateRegion> regions)
		{
			// An empty list needs no work and skips the event and screen changes; the list must
			// not be null.
			if (regions.Count == 0)
			{
				return HighlightStage.NoHighlightingNeeded;
			}

			bool origIgnoreEvents;
            bool origScreenUpdating = false;

			SetIgnoreEvents(true, out origIgnoreEvents);
		    var wasScreenUpdating = theApp.ScreenUpdating;
            var result = HighlightStage.HighlightStageCompleted;

            // Only switched off when it was on, so the finally block only restores in that case.
            if (wasScreenUpdating)
		        SetScreenUpdating(false, out origScreenUpdating);

            try
            {
                // The result reports whether every region was highlighted or only some.
                result = GetWordDesignDocument().ApplyReviewHighlighting(regions);
            }
            finally
            {
                SetIgnoreEvents(origIgnoreEvents, out origIgnoreEvents);
                if (wasScreenUpdating)
                    SetScreenUpdating(origScreenUpdating, out origScreenUpdating);
            }

            return result;
		}


		/// <summary>
		/// Unlike ApplyReviewHighlighting, this switches screen updating off unconditionally and
		/// restores the saved value afterwards.
		/// </summary>
		public void HideReviewHighlighting()
		{
			bool origIgnoreEvents;
            bool origScreenUpdating;

			SetIgnoreEvents(true, out origIgnoreEvents);
			SetScreenUpdating(false, out origScreenUpdating);

			try
			{
				GetWordDesignDocument().HideReviewHighlighting();
			}
			finally
			{
				SetIgnoreEvents(origIgnoreEvents, out origIgnoreEvents);
				SetScreenUpdating(origScreenUpdating, out origScreenUpdating);
			}
		}

		/// <summary>
		/// Same event and screen handling as HideReviewHighlighting.
		/// </summary>
		public void RestoreReviewHighlighting()
		{
			bool origIgnoreEvents;
            bool origScreenUpdating;

			SetIgnoreEvents(true, out origIgnoreEvents);
			SetScreenUpdating(false, out origScreenUpdating);

			try
			{
				GetWordDesignDocument().RestoreReviewHighlighting();
			}
			finally
			{
				SetIgnoreEvents(origIgnoreEvents, out origIgnoreEvents);
				SetScreenUpdating(origScreenUpdating, out origScreenUpdating);
			}
		}

        /// <summary>
        /// Closes the current active folio.
        /// </summary>
        public void CloseActiveDocument()
        {
            // Does nothing when no document is open.
            var docExt = GetWordDesignDocument();

            if (docExt == null)
                return;

            // Read before Close, because afterwards ActiveDocument names another document or none.
            var identity = theApp.ActiveDocument.GetDocumentContainerIdentity();

            docExt.Close();

            // Removes the highlight info of the closed document from the cache.
            if (identity != null)
            {
                // Dropping the entry keeps the cache from holding highlight state for a closed
                // document; a document without identity has no entry to remove.
                highlightInfoCache.Remove(identity);
            }
        }

        /// <summary>
        /// Gets a list of the SectionIDs of the parent sections of a detail table key.
        /// The parent sections will be the one that directly associated with records in the detail table
        /// and all sections that contain that section
        /// </summary>
        /// <param name="key">The table key of the detail table to look for</param>
        /// <returns>List of section ids</returns>
        public IEnumerable<string> GetParentSectionIds(List<ContentSection> oContentSections, DetailBlockKey key)
        {
            // Returns the directly associated section and every enclosing section, as computed by
            // the active wrapper.
            return GetWordDesignDocument().GetParentSectionIds(oContentSections, key);
        }


        /// <summary>
        /// Gets section ID for a particular detail block key
        /// </summary>
        /// <param name="key">DetailBlockKey</param>
        /// <returns>SectionId</returns>
        public string GetParentSectionId(DetailBlockKey key)
        {
            return GetWordDesignDocument().GetParentSectionId(key);
        }

        /// <summary>
        /// Gets section ID for a particular detail block key (by Section ID)
        /// </summary>
        /// <param name="key">Section ID</param>
        /// <returns>Section ID</returns>
        public string GetParentSectionId(Guid key)
        {
            return GetWordDesignDocument().GetParentSectionId(key);
        }

		/// <summary>
		/// The selection queries and title update below need an open document, since they call the
		/// wrapper without a null check.
		/// </summary>
		public bool DoesSelectionContainMarkup()
		{
			return GetWordDesignDocument().DoesSelectionContainMarkup();
		}

		public bool DoesSelectionSpanMarkup()
		{
			return GetWordDesignDocument().DoesSelectionSpanMarkup();
		}

		public void UpdateContentSectionTitle(Guid contentId, string newTitle)
		{
			GetWordDesignDocument().UpdateContentSectionTitle(contentId, newTitle);
		}

		public bool DocumentTrackChanges
		{
			get
			{
                var wordDesignDocument = GetWordDesignDocument();
                // Reads false with no document open, and the setter ignores the value in that
                // case.
                return wordDesignDocument?.DocumentTrackChanges ?? false;
			}
			set
			{
				var wordDesignDocument = GetWordDesignDocument();
				if (wordDesignDocument != null)
					wordDesignDocument.DocumentTrackChanges = value;
			}
		}

		/// <summary>
		/// The first call for an identity creates and stores a new DocumentHighlightInfo; later
		/// calls with an equal identity return that same instance. Lookup relies on the identity
		/// type's equality.
		/// </summary>
		private DocumentHighlightInfo GetOrCreateHighlightInfo(DocumentContainerIdentity containerIdentity)
		{
			DocumentHighlightInfo highlightInfo;
			if (highlightInfoCache.TryGetValue(containerIdentity, out highlightInfo))
			{
				return highlightInfo;
			}

			highlightInfo = new DocumentHighlightInfo();
			highlightInfoCache.Add(containerIdentity, highlightInfo);
			return highlightInfo;
		}

		/// <summary>
		/// Gets/Sets the revisions view of the active document.
		/// </summary>
		private Word.WdRevisionsView DocumentRevisionsView
		{
			get
			{
				// With no document open the getter reports the final view instead of touching
				// ActiveDocument.
				return theApp.Application.Documents.Count > 0 
					? theApp.Application.ActiveDocument.ActiveWindow.View.RevisionsView
					: Word.WdRevisionsView.wdRevisionsViewFinal;
			}
			set
			{
				// Protection is lifted around the write and put back in finally, so a failed write
				// still leaves a protected document protected.
				if (theApp.Application.Documents.Count > 0)
				{
                    var wordDesignDocument = GetWordDesignDocument();
                    var wasProtected = wordDesignDocument.IsProtected();

					try
					{
						if (wasProtected)
						{
							wordDesignDocument.Unprotect();
						}

						theApp.Application.ActiveDocument.ActiveWindow.View.RevisionsView = value;
					}
					finally
					{
						if (wasProtected)
						{
							wordDesignDocument.Protect();
						}
					}
				}
			}
		}

		//To Store the Original RevisionsMode(Original Track changes State) 
		private Word.WdRevisionsMode _OriginalRevisionsMode = Word.WdRevisionsMode.wdInLineRevisions;

		/// <summary>
		/// Gets/Sets the revisions mode of the active document.
		/// </summary>
		private Word.WdRevisionsMode DocumentRevisionsMode
		{
			get
			{
				// Defaults to inline revisions when no document is open.
				return theApp.Application.Documents.Count > 0 
					? theApp.Application.ActiveDocument.ActiveWindow.View.RevisionsMode 
					: Word.WdRevisionsMode.wdInLineRevisions;
			}
			set
			{
				// Same unprotect, write and reprotect order as DocumentRevisionsView.
				if (theApp.Application.Documents.Count > 0)
			    {
			        var wordDesignDocument = GetWordDesignDocument();
					var wasProtected = wordDesignDocument.IsProtected();
					try
					{
						if (wasProtected)
						{
							wordDesignDocument.Unprotect();
						}

                        theApp.Application.ActiveDocument.ActiveWindow.View.RevisionsMode = value;
					}
					finally
					{
						if (wasProtected)
						{
							wordDesignDocument.Protect();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether revisions and comments are shown in the active document.
		/// </summary>
		private bool DocumentShowRevisionsAndComments
		{
			// Unlike the two properties above, there is no document-count guard, so an active
			// document is required.
			get { return theApp.Application.ActiveDocument.ActiveWindow.View.ShowRevisionsAndComments; }
			set { theApp.Application.ActiveDocument.ActiveWindow.View.ShowRevisionsAndComments = value; }
		}

		//Get Original RevisionsView(Original Track changes State) 
		private Word.WdRevisionsView _OriginalRevisionsView;

		//To Store the Original Track changes State
		private bool _OriginaTrackChanges;

		//To Store the Original ShowRevisionsAndComments(Original Track changes State) 
		private bool _OriginalShowRevisionsAndComments;

        /// <summary>
        /// Hidden state of the XBRL section captured when print preview opens, and put back when
        /// TogglePrintPreview closes it.
        /// </summary>
        bool OriginalFontHiddenForPrint;

        /// <summary>
        /// Story type of the previous selection; CheckHeaderFooterEdit uses it to show the header
        /// and footer notice only on entering such a story.
        /// </summary>
        private Word.WdStoryType _lastStoryType = Word.WdStoryType.wdMainTextStory;
        /// <summary>
        /// Created by the public constructor and disposed in Dispose.
        /// </summary>
        private DocumentClosedMonitor monitor;

        public void NavigateToSection(ContentSection section)
		{
			// A null section clears the remembered section, so the next selection in any section
			// raises SelectedSectionChanged again, and focus goes back to the document.
			if (section == null)
			{
				lastSelectedSectionId = string.Empty;

				GetWordDesignDocument().SetFocus();
                return;
			}

			GetWordDesignDocument().NavigateToSection(section);
		}

        /// <summary>
        /// Protects the currently active document
        /// </summary>
        public void ProtectActiveDocument()
        {
            // IgnoreEvents is only reset when it was false before, so an outer caller that set it
            // keeps it set.
            var cachedIgnore = this.IgnoreEvents;
            this.IgnoreEvents = true;

            try
            {
                this.GetActiveDesignDocument().Protect();
            }
            finally
            {
                if (!cachedIgnore)
                    this.IgnoreEvents = false;
            }
        }

        /// <summary>
        /// Unprotects the currently active document
        /// </summary>
        public void UnprotectActiveDocument()
        {
            // Same save and restore of IgnoreEvents as ProtectActiveDocument.
            var cachedIgnore = this.IgnoreEvents;
            this.IgnoreEvents = true;

            try
            {
                this.GetActiveDesignDocument().Unprotect();
            }
            finally
            {
                if (!cachedIgnore)
                    this.IgnoreEvents = false;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
		private void theApp_WindowSelectionChange(Word.Selection Sel)
		{
			// Order matters: a pending drag ends here without further work; otherwise header and
			// footer handling comes first, then smart select or validation, the SelectionChanged
			// event, the whole-section check, and finally the region and section events for the
			// region read last.
			ExecuteAction(
					() =>
					{
                        if (IgnoreEvents)
                        {
                            return;
                        }

						// The first selection change after a metadata drag is taken as the drop
						// and skips the rest of the processing.
						if (IsDraggingMetaData == true)
						{
							this.OnDragDrop();
							return;
						}

                        CheckHeaderFooterEdit(Sel);

						var wordDesignDocument = GetWordDesignDocument();

						if (this.EnableSmartSelect)
						{
							wordDesignDocument.PerformSmartSelect();
						}
						else
						{
							wordDesignDocument.ValidateSelection();
						}

                        this.OnSelectionChange();

                        this.CheckEntireSectionSelection(Sel);

						TemplateRegion region = wordDesignDocument.GetActiveTemplateRegion();

						this.OnSelectedRegionChanged(region);

                        this.OnSelectedSectionChanged(region);
					});


        }

        /// <summary>
        /// Marks the selection as a whole section when it ends where its parent content control
        /// ends and has the same length, which also makes the starts equal. Example: control 100 to
        /// 150 with selection 100 to 150 counts, while 120 to 150 gives 30 against 50 and does not.
        /// </summary>
        private void CheckEntireSectionSelection(Microsoft.Office.Interop.Word.Selection Sel)
        {
            var range = Sel.Range;
            var parentSDT = range.ParentContentControl;
            // A selection outside any content control never counts as a whole section.
            if (parentSDT != null)
            {
                var selectionEnd = range.End;
                var selectionStart = range.Start;
                var sdtRange = parentSDT.Range;
                var sdtRangeEnd = sdtRange.End;
                var sdtRangeStart = sdtRange.Start;
                if (selectionEnd == sdtRangeEnd && Math.Abs(selectionEnd - selectionStart - (sdtRangeEnd - sdtRangeStart)) < 1)
                {
                    // cursor is at the end of the content control region.
                    // If the selected text is same as the section name - should not be considerred as section selected.
                    var text = Sel.Text;
                    // An empty selection text at the end of the control is a caret, not a
                    // selection.
                    if (string.IsNullOrEmpty(text))
                    {
                        this.EntireSectionSelected = false;
                        return;
                    }
                    if (string.Equals(parentSDT.Title, text))
                    {
                        this.EntireSectionSelected = false;
                        return;
                    }
                    this.EntireSectionSelected = true;
                }
                else
                {
                    this.EntireSectionSelected = false;
                }
            }
            else
            {
                this.EntireSectionSelected = false;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
		private void theApp_NewDocument(Word.Document doc)
		{
			// Raises NewDocument with the new document's full name.
			ExecuteAction(
					() => NewDocument?.Invoke(
											this,
											new Briterel.Crossfire.VSTOCommon.Interfaces.DocumentOperationEventArgs(doc.FullName)));
		}

        [System.Reflection.Obfuscation(Exclude = true)]
		private void theApp_DocumentOpen(Word.Document doc)
		{
			ExecuteAction(() => DocumentOpen?.Invoke(this, new Briterel.Crossfire.VSTOCommon.Interfaces.DocumentOperationEventArgs(doc.FullName)));
		}

        [System.Reflection.Obfuscation(Exclude = true)]
        private void theApp_DocumentBeforeSave(Word.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            ExecuteAction(
                    () =>
                    {
                        if (IgnoreEvents)
                            return;
                    });
        }

        /// <summary>
        /// In a protected document, moving into any header or footer story sends the view back to
        /// the main document; the notice only shows when the story type differs from the last one.
        /// _lastStoryType is updated whether or not the document is protected.
        /// </summary>
        private void CheckHeaderFooterEdit(Word.Selection Sel)
        {
            if (GetWordDesignDocument().IsProtected())
            {
                switch (Sel.StoryType)
                {
                    case Word.WdStoryType.wdEvenPagesHeaderStory:
                    case Word.WdStoryType.wdPrimaryHeaderStory:
                    case Word.WdStoryType.wdFirstPageHeaderStory:
                    case Word.WdStoryType.wdEvenPagesFooterStory:
                    case Word.WdStoryType.wdPrimaryFooterStory:
                    case Word.WdStoryType.wdFirstPageFooterStory:
                        if (Sel.StoryType != _lastStoryType)
                        {
                            ApplicationMessageBox.Show(
                                StringResourceUtility.GetString("Crossfire.Designer.HeaderFooterNotification.Message"),
                                StringResourceUtility.GetString("Crossfire.Designer.HeaderFooterNotification.Caption"));
                        }

                        // Done for every header and footer story, not only when the notice is
                        // shown.
                        Sel.Application.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekMainDocument;
                        break;
                }
            }

            _lastStoryType = Sel.StoryType;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void theApp_WindowBeforeRightClick(Word.Selection sel, ref bool cancel)
        {
            // A ref parameter cannot be captured by a lambda, so the value is copied in and
            // written back after the action runs.
            bool executeCancel = cancel;
            ExecuteAction(() =>
          {
              // An open tagging paragraph cancels the context menu; otherwise Word's incoming
              // cancel value is kept.
              if (GetWordDesignDocument().IsShowingDetailTaggingParagraph)
              {
                  executeCancel = true;
              }
          });

            cancel = executeCancel;
        }

        private void OnDragDrop()
        {
            // Cleared first so the following selection changes go through normal processing.
            IsDraggingMetaData = false;

            if (this.MetaDataDropped != null)
            {
                // The region passed is activeRegion, the last one reported, not one read at the
                // drop point.
                this.MetaDataDropped(this, new MetaDataDroppedArgs(activeRegion));
            }
        }

        private void OnSelectionChange()
        {
            // Args are only built, and the last-selection fields only updated, when
            // SelectionChanged has subscribers.
            if (this.SelectionChanged != null)
            {
                SelectionChangedArgs args = BuildSelectionChangedArgs();
                SelectionChanged(this, args);
            }
        }

        protected SelectionChangedArgs BuildSelectionChangedArgs()
        {
            // True only for exactly one table; a selection across two tables reports false.
            bool inTable = this.IsSelectionInTable();
            DocumentSelectionType type = DocumentSelectionType.TableCell;
            // A collapsed selection is reported as TableCell whether or not it is in a table; any
            // other selection type is Range.
            if (theApp.Selection.Type != Word.WdSelectionType.wdSelectionIP)
            {
                type = DocumentSelectionType.Range;
            }

            this.lastSelectionType = type;
            this.lastInTable = inTable;

            var result = new SelectionChangedArgs
                             {
                                 SelectionType = type,
                                 InTable = inTable,
                             };

            return result;
        }

        /// <summary>
        /// Raises the SelectedRegionChanged event if the region is different from the last.
        /// </summary>
        /// <param name="region">The active region.</param>
        /// <returns>Whether the region is different.</returns>
        private bool OnSelectedRegionChanged(TemplateRegion region)
        {
            // Once activeRegion becomes null, every later call raises the event.
            if (activeRegion == null || !activeRegion.Equals(region))
            {
                activeRegion = region;
                SelectedRegionChanged?.Invoke(this, new SelectedRegionChangedArgs(GetDocumentContainerIdentity(), region, VSTOController.TheMgr.GetActiveNoteTagger()));
                return true;
            }

            return false;
        }

        private void OnSelectedSectionChanged(TemplateRegion region)
        {
            // Only a selection with exactly one region that has a block key can name a section;
            // anything else leaves lastSelectedSectionId unchanged.
            if (region == null || region.MyRegions == null || region.MyRegions.Count != 1 || region.MyRegions[0].TheRegion.MyBlockKey == null)
            {
                return;
            }

            string currentSelectedSectionId = region.MyRegions[0].TheRegion.MyBlockKey.SectionId;

            if (currentSelectedSectionId != this.lastSelectedSectionId)
            {
                if (this.SelectedSectionChanged != null)
                {
                    SelectedSectionChangedArgs args = new SelectedSectionChangedArgs(region.MyRegions[0].TheRegion.MyBlockKey.SectionId);
                    this.SelectedSectionChanged(this, args);

                    // Focus goes back to the document window after the handlers run, and only when
                    // there are subscribers.
                    theApp.ActiveDocument.ActiveWindow.SetFocus();
                }

                // Recorded even without subscribers, so the event fires only on the next real
                // section change.
                this.lastSelectedSectionId = region.MyRegions[0].TheRegion.MyBlockKey.SectionId;
            }
        }

        #region Document level events
        private void OnDocumentAfterClose(object sender, DocumentAfterCloseEventArgs e)
        {
            // Runs the close forwarding through ExecuteAction so a failure is logged.
            ExecuteAction(() => this.OnDocumentClosed(sender, e));
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Logs any exception and rethrows it unchanged, so the caller, Word included, still sees
        /// the failure.
        /// </summary>
        private static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ElvaVio.Common.Logger.LogException(e, "Exception caught while raising event.");
                throw;
            }
        }

        #endregion


        /// <summary>
        /// Makes the XBRL-only section hidden while the print dialog is open, then restores its
        /// earlier state even if the dialog throws.
        /// </summary>
        public void ShowPrintDialog(Guid xbrlContentSectionId)
        {
            bool originalValueHidden = false;
            try
            {
                this.ToggleXbrlOnlyContentVisibility(true, xbrlContentSectionId, out originalValueHidden);
                Word.Dialog dlg = theApp.Dialogs[Word.WdWordDialog.wdDialogFilePrint];
                dlg.Show();
            }
            finally
            {
                this.ToggleXbrlOnlyContentVisibility(originalValueHidden, xbrlContentSectionId, out originalValueHidden);
            }
        }

        /// <summary>
        /// Opening hides the XBRL-only section and keeps its old state in
        /// OriginalFontHiddenForPrint; closing restores that state, but only when the preview is
        /// actually showing.
        /// </summary>
        public void TogglePrintPreview(bool showPrintPreview, Guid xbrlContentSectionId)
        {
            if (showPrintPreview)
            {
                this.ToggleXbrlOnlyContentVisibility(true, xbrlContentSectionId, out OriginalFontHiddenForPrint);

                theApp.Application.ActiveDocument.PrintPreview();
            }
            else if (IsPrintPreviewVisible())
            {
                theApp.Application.ActiveDocument.ClosePrintPreview();
                this.ToggleXbrlOnlyContentVisibility(OriginalFontHiddenForPrint, xbrlContentSectionId, out OriginalFontHiddenForPrint);
            }
        }

        #region private methods

        /// <summary>
        /// Sets the Hidden font of the first content control whose tag matches the section id,
        /// ignoring case, and reports through originalHidden whether it was fully hidden before.
        /// Protection and the control's content lock are lifted around the change and put back in
        /// finally; with no match, originalHidden stays false.
        /// </summary>
        private void ToggleXbrlOnlyContentVisibility(bool hide, Guid xbrlContentSectionId, out bool originalHidden)
        {
            bool docIsProtected = GetWordDesignDocument().IsProtected();
            bool originalLocked = false;
            originalHidden = false;
            Word.ContentControl affectedSDT = null;
            try
            {
                if (docIsProtected)
                {
                    GetWordDesignDocument().Unprotect();
                }

                // Documents without content controls skip the search, but protection is still
                // lifted and restored.
                if (theApp.ActiveDocument.Content.ContentControls != null
                    && theApp.ActiveDocument.Content.ContentControls.Count > 0)
                {
                    string strXbrlSectionId = WordDesignDocument.ConvertGuidToContentControlId(xbrlContentSectionId);
                    foreach (Word.ContentControl sdt in theApp.ActiveDocument.Content.ContentControls)
                    {
                        if (sdt.Tag.Equals(strXbrlSectionId, StringComparison.OrdinalIgnoreCase))
                        {
                            affectedSDT = sdt;
                            originalLocked = sdt.LockContents;
                            // Word reports -1 for a font property that is true across the whole
                            // range, so mixed hidden text counts as not hidden.
                            originalHidden = sdt.Range.Font.Hidden == -1;
                            if (originalLocked)
                            {
                                sdt.LockContents = false;
                            }

                            sdt.Range.Font.Hidden = hide ? -1 : 0;
                            // Only the first matching control is changed.
                            break;
                        }
                    }
                }
            }
            finally
            {
                // The lock is put back only when it was on before and a control was found.
                if (originalLocked && affectedSDT != null)
                {
                    affectedSDT.LockContents = true;
                }
                if (docIsProtected)
                {
                    GetWordDesignDocument().Protect();
                }
            }
        }

        private bool IsSelectionInTable()
        {
            // Exactly one table counts; zero or several do not.
            return theApp.Selection.Tables != null && theApp.Selection.Tables.Count == 1;
        }

        /// <summary>
        /// Whole-row selections map to row deletion. For a column selection, a range from the first
        /// cell of the first column to the last cell of the last column is built; when it matches
        /// the selection exactly the whole columns are deleted, otherwise a partial delete is
        /// reported. Anything else maps to CursorCell.
        /// </summary>
        protected ShiftTableType GetSelectionShiftTableType()
        {
            if (theApp.Selection.Type == Word.WdSelectionType.wdSelectionRow)
            {
                return ShiftTableType.TableRowsDelete;
            }

            if (theApp.Selection.Type == Word.WdSelectionType.wdSelectionColumn)
            {
                Word.Column startCol = theApp.Selection.Columns[1];
                Word.Column endCol = theApp.Selection.Columns[theApp.Selection.Columns.Count];
                object rangeStart = startCol.Cells[1].Range.Start;
                object rangeEnd = endCol.Cells[endCol.Cells.Count].Range.End;
                Word.Range range = ((Word._Document)theApp.ActiveDocument).Range(ref rangeStart, ref rangeEnd);

                // Example: columns 2 to 3 of a table selected fully give matching starts and ends
                // and TableColumnsDelete; selecting only some of their cells gives different
                // bounds and the mixed delete type.
                if (range.Start.Equals(theApp.Selection.Start) && range.End == theApp.Selection.End)
                {
                    return ShiftTableType.TableColumnsDelete;
                }

                return ShiftTableType.TableRowsOrColumnsOrCellsDelete;
            }

            return ShiftTableType.CursorCell;
        }

        /// <summary>
        /// Saves the revision view, mode, tracking and markup display, turns tracking off, performs
        /// the table insert or delete on the selection, and in the outer finally reapplies the
        /// detail table bookmark and restores each setting that changed. The early returns for
        /// inserts still pass through that finally.
        /// </summary>
        public void ProcessShiftTableType(ShiftTableType shiftTableType)
        {
            object oMissing = Type.Missing;

            // Backup Track Changes State Variables
            try
            {
                // The saved values live in fields, so the restore in finally compares against
                // them.
                this._OriginalRevisionsView = this.DocumentRevisionsView;
                this._OriginalRevisionsMode = this.DocumentRevisionsMode;
                this._OriginaTrackChanges = this.DocumentTrackChanges;
                this._OriginalShowRevisionsAndComments = this.DocumentShowRevisionsAndComments;

                // Disable the Track Changes
                DocumentTrackChanges = false;

                if (shiftTableType == ShiftTableType.TableRowsInsertAboveWord)
                {
                    theApp.Selection.InsertRowsAbove(ref oMissing);
                    return;
                }
                if (shiftTableType == ShiftTableType.TableRowsInsertBelowWord)
                {
                    theApp.Selection.InsertRowsBelow(ref oMissing);
                    return;
                }
                if (shiftTableType == ShiftTableType.TableColumnsInsertLeft)
                {
                    theApp.Selection.InsertColumns();
                    return;
                }
                if (shiftTableType == ShiftTableType.TableColumnsInsertRight)
                {
                    theApp.Selection.InsertColumnsRight();
                    return;
                }
                if (shiftTableType == ShiftTableType.TableRowsDelete)
                {
                    // Only deletes when the selection actually holds rows.
                    if (theApp.Selection.Rows != null && theApp.Selection.Rows.Count > 0)
                    {
                        theApp.Selection.Rows.Delete();
                    }
                }
                else if (shiftTableType == ShiftTableType.TableDelete)
                {
                    if (theApp.Selection.Tables != null && theApp.Selection.Tables.Count > 0)
                    {
                        // Every table in the selection is deleted, not only the first.
                        foreach (Word.Table tble in theApp.Selection.Tables)
                        {
                            tble.Delete();
                        }
                    }
                }
                else if (shiftTableType == ShiftTableType.TableColumnsDelete)
                {
                    // A duplicate keeps the original bounds after the Selection object changes.
                    Word.Range selectionRange = theApp.Selection.Range.Duplicate;

                    // Placeholder text put into an empty first cell before the columns are deleted
                    // and taken out again afterwards.
                    const string RemoveTempText = "HIDDEN_ROW";
                    Word.Range firstCellRange = null;
                    try
                    {
                        if (theApp.Selection.Columns != null && theApp.Selection.Columns.Count > 0)
                        {
                            firstCellRange = selectionRange.Tables.Count == 1 ? selectionRange.Tables[1].Cell(1, 1).Range : null;
                            if (firstCellRange != null)
                            {
                                // An empty Word cell reads as "\r\a"; trimming drops the "\r",
                                // leaving "\a", so the placeholder is only added to a cell with no
                                // text.
                                if (firstCellRange.Text == null)
                                {
                                    firstCellRange.Text = RemoveTempText;
                                }
                                else if (firstCellRange.Text.Trim().Equals("\a"))
                                {
                                    firstCellRange.Text = firstCellRange.Text + RemoveTempText;
                                }
                            }
                        }

                        // Reselects the saved range before deleting the columns.
                        theApp.Selection.SetRange(selectionRange.Start, selectionRange.End);
                        theApp.Selection.Columns.Delete();
                    }
                    finally
                    {
                        // fix first cell
                        selectionRange = theApp.Selection.Range.Duplicate;
                        // Looks at the first cell of the remaining table; if the placeholder is
                        // still there it is stripped and the caret goes to the start of the second
                        // cell of the first column, when that cell exists.
                        firstCellRange = selectionRange.Tables.Count == 1 ? selectionRange.Tables[1].Cell(1, 1).Range : null;

                        if (firstCellRange != null && firstCellRange.Text != null && firstCellRange.Text.Contains(RemoveTempText))
                        {
                            firstCellRange.Text = firstCellRange.Text.Replace(RemoveTempText, string.Empty);
                            if (selectionRange.Columns.Count > 0 && selectionRange.Columns[1].Cells.Count > 1)
                            {
                                var newSelectionRange = selectionRange.Columns[1].Cells[2].Range;
                                theApp.Selection.SetRange(newSelectionRange.Start, newSelectionRange.Start);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs for every branch, including early returns and failures, so the detail table
                // bookmark is reapplied to the first table of the current selection.
                DetailTable dt = this.GetActiveDesignDocument().GetDetailTableFromSelection();
                Word.Table wordTable = null;
                if (theApp.Selection.Tables != null && theApp.Selection.Tables.Count > 0)
                {
                    wordTable = theApp.Selection.Tables[1];
                }
                string errMsg = string.Empty;
                if (dt != null && wordTable != null)
                {
                    GetWordDesignDocument().TryReapplyWordBookmarkToTable(dt, wordTable, true, out errMsg);
                }

                // Restore Previous Track Changes State
                if (this.DocumentRevisionsView != this._OriginalRevisionsView)
                {
                    this.DocumentRevisionsView = this._OriginalRevisionsView;
                }
                if (this.DocumentRevisionsMode != this._OriginalRevisionsMode)
                {
                    this.DocumentRevisionsMode = this._OriginalRevisionsMode;
                }
                if (this.DocumentTrackChanges != this._OriginaTrackChanges)
                {
                    this.DocumentTrackChanges = this._OriginaTrackChanges;
                }
                if (this.DocumentShowRevisionsAndComments != this._OriginalShowRevisionsAndComments)
                {
                    this.DocumentShowRevisionsAndComments = this._OriginalShowRevisionsAndComments;
                }

                if (!string.IsNullOrEmpty(errMsg))
                {
                    // Thrown last, so the caller sees the bookmark error only after the revision
                    // settings are back.
                    throw new Exception(errMsg);
                }
            }
        }
        #endregion end private methods

        #region Lock or Unlock Note

        /// <summary>
        /// Updates the lock state of the content section on the document.
        /// </summary>
        /// <param name="item">The item to check lock status of.</param>
        public void UpdateContentSection(ILockableItem item)
        {
            // Revision settings are read before the try, so an active document is required before
            // anything changes.
            bool savedIgnoreEvents = false;
            bool savedScreenUpdating = false;
            bool origTrackChanges = DocumentTrackChanges;
            bool origShowRevisionsAndComments = DocumentShowRevisionsAndComments;
            Word.WdRevisionsView origView = DocumentRevisionsView;
            Word.WdRevisionsMode origMode = DocumentRevisionsMode;
            try
            {
                SetIgnoreEvents(true, out savedIgnoreEvents);
                SetScreenUpdating(false, out savedScreenUpdating);
                // Tracking is only turned off when it was on, so the lock change is not recorded
                // as a revision.
                if (origTrackChanges)
                {
                    DocumentTrackChanges = false;
                }
                GetWordDesignDocument().UpdateContentSectionLock(item);
            }
            finally
            {
                if (this.DocumentRevisionsView != origView)
                {
                    this.DocumentRevisionsView = origView;
                }
                if (this.DocumentRevisionsMode != origMode)
                {
                    this.DocumentRevisionsMode = origMode;
                }
                if (this.DocumentTrackChanges != origTrackChanges)
                {
                    this.DocumentTrackChanges = origTrackChanges;
                }
                if (this.DocumentShowRevisionsAndComments != origShowRevisionsAndComments)
                {
                    this.DocumentShowRevisionsAndComments = origShowRevisionsAndComments;
                }
                // Screen updating and events are put back in the reverse of the order they were
                // turned off, and every ribbon control is refreshed last.
                SetScreenUpdating(savedScreenUpdating, out savedScreenUpdating);
                SetIgnoreEvents(savedIgnoreEvents, out savedIgnoreEvents);
                VSTOController.TheMgr.InvalidateRibbonControl(string.Empty);
            }
        }

        

        #endregion


        /// <summary>
        /// Gets the identity of the active DocumentContainer
        /// </summary> 
        /// <returns>The identity associated with the active document container</returns>
        /// <remarks>Returns null if no document is loaded.</remarks>
        public DocumentContainerIdentity GetDocumentContainerIdentity()
        {
            // Returns null with no documents; otherwise the active document's identity, or null
            // when it has none.
            if (this.theApp.Documents.Count <= 0)
            {
                return null;
            }

            Word.Document activeDocument = theApp.ActiveDocument;

            return activeDocument?.GetDocumentContainerIdentity();
        }

        public virtual void Dispose()
        {
            // Detaches the Word event handlers first, then drops the cached highlight state and
            // disposes the close monitor.
            RemoveApplicationEventHandlers();
            highlightInfoCache.Clear();
            monitor.Dispose();
        }
    }
}
