using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ElvaVio.Common;
using ElvaVio.Common.Office;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;

using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.Data.Service.Contract;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.Managers;

using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word.Extensions;

using Briterel.Crossfire.DesignerControls;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Briterel.Crossfire.WordDesigner.Extensions;

using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    public partial class WordDesignDocument : IDesignDocument, INoteTagger
    {
        #region IDesignDocument Members

        #region Markup Methods
        /// <summary>
        /// Set triplet markup at the report design detail level
        /// </summary>
        /// <param name="nfc"></param>
        /// <param name="blockKey"></param>
        /// <param name="replaceExistingMarkup"></param>
        /// <returns></returns>
        public bool SetDetailLevelMarkup(DocumentNuggetFolioCache nfc, DetailBlockKey blockKey, Boolean replaceExistingMarkup)
        {
            // Null or empty block id returns false without touching the document, so callers can
            // treat false as "no markup set".
            if (blockKey == null || String.IsNullOrEmpty(blockKey.DetailBlockId))
            {
                return false;
            }

            // Only blocks already registered in DetailLevelBlocks can take markup; an unknown id
            // returns false instead of creating a block.
            if (MyNoteblockInfo.DetailLevelBlocks.ContainsKey(blockKey.DetailBlockId) == false)
            {
                return false;
            }

            var dtlBlock = MyNoteblockInfo.DetailLevelBlocks[blockKey.DetailBlockId];
            // Work on a copy so the caller's cache is never stored or changed by the block.
            var oneNfc = new DocumentNuggetFolioCache(nfc);

            var newMarkup = true;

            DocumentNuggetFolioCache existingNfc = null;

            if (dtlBlock.TryGetNuggetFolioCache(blockKey, out existingNfc))
            {
                // Markup counts as new when the block had no cache or only an empty one; the block
                // is looked up before its cache is replaced.
                newMarkup = existingNfc.IsEmpty();
                // Copy the stored cache so merging below does not change the instance the block
                // still holds until SetNuggetFolioCache runs.
                existingNfc = new DocumentNuggetFolioCache(existingNfc);

                // are we completely replacing the NFC or adding
                // a nugget to the existing one?
                if (!replaceExistingMarkup)
                {
                    // Merge mode: the copy of the existing cache becomes the result and the
                    // incoming nuggets are added to it.
                    oneNfc = existingNfc;
                    oneNfc.MergeNFC(nfc); // add to existing
                }
                else
                {
                    // Replace mode: the incoming copy takes the block's id so it stands in for the
                    // old cache under the same key; DetailBlockId must parse as a Guid or this
                    // throws.
                    oneNfc.Id = new Guid(blockKey.DetailBlockId); // replace existing
                }

            }

            //If there are formulas set directly in the text of the report for the normal markup,
            //we do not want to pull the definitions into the design,
            //because the values we are setting into the report are the definitions as well.
            //So therefore, we use the style of set directly into the sheet, so that no definitions come
            //into the design.  Only new definitions that could have been put in manually into the sheet 
            //would show up in the design.
            //But, for the new markup going into the sheet, we do want to set the definitions into the design,
            //but only for the new markup going in.  We do not want to overwrite existing markup definitions.
            //So, if there was no existing markup on this block, then we need to get the definitions appended
            //into the data set workspace.


            //First we set the NFC for the block

            dtlBlock.SetNuggetFolioCache(blockKey, oneNfc);

            //Second we get the definitions for the NFC for the block
            if (DocumentData.MyDesignTemplate != null)
            {
                // Fired only when a design template is loaded; with none, the cache is still set
                // and true is returned.
                OnMarkupChanged(blockKey);
            }
            return true;
        }

        #endregion Markup Methods

        #region Linking

        public void ShowLinkManager(
            string path,
            IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo,
            INoteTagger noteTagger)
        {
            // default(Color) is the empty color, passed with a null message to show the manager
            // with no message line.
            this.ShowLinkManager(path, linkedFolioDisplayInfo, noteTagger, null, default (Color));
        }

        public void ShowLinkManager(
            string path,
            IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo,
            INoteTagger noteTagger,
            string message,
            Color messageColor)
        {
            // All three arguments are checked before any dialog client is looked up, so a bad call
            // throws without opening anything.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("The path cannot be null or empty.", "path");
            }

            if (linkedFolioDisplayInfo == null)
            {
                throw new ArgumentNullException("linkedFolioDisplayInfo");
            }

            if (noteTagger == null)
            {
                throw new ArgumentNullException("noteTagger");
            }

            DialogsClient dialogsClient = this.GetCurrentDialogsClient();
            var model = new LinkManagerModel(this.GetDocumentContainerIdentity(), noteTagger);
            dialogsClient.ShowLinkManager(this.DocumentUpperWindow, model, linkedFolioDisplayInfo, path, message, messageColor);
        }

        public void CloseLinkManager()
        {
            DialogsClient dialogsClient = this.GetCurrentDialogsClient();
            dialogsClient.CloseLinkManager();
        }

        #endregion Linking

        #region Note Pad Methods

        /// <summary>
        /// Show the Non-VSTO (Silverlight) Detail Tagging Note Pad
        /// </summary>
        public void ShowDetailTaggingParagraph()
        {
            // We are going to start this process out by making sure we are not in screen updating mode
            //  we have to do this to prevent the screen to flicker while we are changing the idle time
            //  setting.
            var origScreenUpdating = ScreenUpdating;
            // Holds the ignore-events state from before this call so the finally block can put it
            // back as it was.
            bool fromInside = false;
            // This will tell us if the document has been saved before this process 
            var origDocumentSaved = theDocument.Saved;
            // Every exit below, including the early returns, runs the finally block, which
            // restores screen updating, events, the undo list and the saved flag.
            try
            {
                // turn off screen updating silently.
                ScreenUpdating = false;
                // Set the ignore events flag so that any change to the doc, undo list, workspace
                // we will not get interupted.
                this.SetIgnoreEvents(true, out fromInside);

                DialogsClient dialogsClient = this.GetCurrentDialogsClient();

                // Only one tagging pad is open per dialogs client; a second request returns and
                // leaves the open one alone.
                if (dialogsClient.TaggingParagraph != null)
                {
                    return;
                }

                var selection = theDocument.Application.Selection;

                // A bare caret selects no paragraphs, so the user is warned and nothing is opened.
                if (selection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionIP) //Insertion Point
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Detail.Paragraph"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

                // A column selection cuts across paragraphs, so it is refused as well.
                if (selection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionColumn) //Column Selection
                {
                    ApplicationMessageBox.Show(StringResourceUtility.GetString("Crossfire.Detail.ParagraphSelect"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

                WordParagraphNumbers wpn = new WordParagraphNumbers();
                wpn.ParseWordBlock(selection.Range, this);

                // Need to turn screen updating back on to refresh the ribbon ot the next time
                ScreenUpdating = true;

                // The form is shown modeless; its OK handler and the document-changed handler must
                // stay subscribed after this method returns.
                FormDetailTaggingParagraphs form = new FormDetailTaggingParagraphs(this, this.theDocument.Name, this.GetDocumentContainerIdentity());
                form.LoadNumberValues(wpn);
                form.OkClicked += paragraphControl_OkClicked;
                DocumentDataManager.TheMgr.DocumentChangedEvent += TheMgr_DocumentChangedEvent;
                // Parent section is read from the selection before the surface is locked down.
                form.ParentSectionId = this.GetParentSectionId(selection.Range);
                dialogsClient.TaggingParagraph = form;
                dialogsClient.TaggingParagraph.Show(DocumentUpperWindow);

                // Locking runs after the form is shown, and the state it saves is put back by
                // RestoreSurfaceLocksAfterLockDownSurfaceHasBeenUsed.
                LockDownSurface();
            }
            finally
            {
                ScreenUpdating = origScreenUpdating;
                this.SetIgnoreEvents(fromInside, out fromInside);
                // Clears the undo list so the protection changes made here cannot be undone by the
                // user.
                theDocument.UndoClear();

                // We should not have modified the document during this process
                // If we did we need to restore the saved state.
                if (theDocument.Saved != origDocumentSaved)
                {
                    theDocument.Saved = origDocumentSaved;
                }
            }
        }

        internal void LockDownSurface()
        {
            // Remember the protection state so RestoreSurfaceLocksAfterLockDownSurfaceHasBeenUsed
            // can return to it.
            _origDocumentLocked = IsProtected();
            Protect();

            // Controls with no tag are skipped because they could not be found again by tag when
            // restoring.
            foreach (ContentControl cc in vstoDocument.Content.ContentControls)
			{
			    // Only controls that are editable now are recorded, so the restore unlocks just
			    // what this method locked.
			    if (cc.LockContents == false && string.IsNullOrEmpty(cc.Tag) == false)
			    {
			        // The list is created lazily; null means nothing was locked, and a second call
			        // before a restore adds to the same list.
			        if (_unLockedControls == null) _unLockedControls = new List<string>();
                    _unLockedControls.Add(cc.Tag);
                    UpdateControlProtection(cc, true);
			    }
			}
        }

        internal void RestoreSurfaceLocksAfterLockDownSurfaceHasBeenUsed()
        {
            var origDocumentSaved = theDocument.Saved;
            try
            {
                // Protection is toggled only when it differs from the saved state, which avoids a
                // needless change to the document.
                if (_origDocumentLocked != IsProtected())
                {
                    if (_origDocumentLocked)
                        {
                            Protect();
                        }
                        else
                        {
                            Unprotect();
                        }
                }

                if (_unLockedControls != null && _unLockedControls.Count > 0)
                {
                    foreach (ContentControl cc in vstoDocument.Content.ContentControls)
                    {
                        // Matched by tag, so every control sharing a recorded tag is unlocked;
                        // those still unlocked are left alone.
                        if (_unLockedControls.Contains(cc.Tag) && cc.LockContents)
                        {
                            UpdateControlProtection(cc, false);
                        }
                    }
                }

                // Cleared so the next lockdown starts from an empty record.
                _unLockedControls = null;
            }
            finally
            {
                // We should not have modified the document during this process
                // If we did we need to restore the saved state.
                if (origDocumentSaved != theDocument.Saved)
                {
                    theDocument.Saved = origDocumentSaved;
                }
            }
        }

     
        /// <summary>
        /// Brings document protection and the parent section lock to the requested states and
        /// reports the states found before the change through the out values.
        /// </summary>
        internal void SetRangeProtectionState(Microsoft.Office.Interop.Word.Range range, bool protectDocument, bool lockSection
                                                , out bool documentProtected, out bool sectionLocked)
        {
            // Update worksheet protection to match the lock & presenter setting
            documentProtected = IsProtected();
            if (documentProtected.Equals(protectDocument) == false)
            {
                if (protectDocument)
                {
                    Protect();
                }
                else
                {
                    Unprotect();
                }
            }

            // With no parent section, sectionLocked stays false and no lock is changed.
            sectionLocked = false;
            ContentControl parentControl = GetParentSectionControl(range);
            if (parentControl != null)
            {
                sectionLocked = parentControl.LockContents;
            }

            if (parentControl != null && sectionLocked.Equals(lockSection) == false)
            {
                parentControl.LockContents = lockSection;
            }
        }

        /// <summary>
        /// Refreshes the open tagging pad with the markup of the first region's first block; with
        /// no pad or a null array nothing happens.
        /// </summary>
        protected void TheMgr_DocumentChangedEvent(TemplateRegion[] region)
        {
            DialogsClient dialogsClient = this.GetCurrentDialogsClient();
            if (dialogsClient.TaggingParagraph != null
                && region != null)
            {
                // Assumes the array and its first region each hold at least one entry; an empty
                // one would throw here.
                var nfc = GetParagraphLevelMarkup(region[0].MyRegions[0].BlockKey.DetailBlockId);
                dialogsClient.TaggingParagraph.RefreshSelectedRow(nfc);
            }
        }
        #endregion Note Pad Methods

        private DetailTableOperationResponse GetDetailTableFromSelection(bool createDetailTableIfItDoesNotExist)
        {
            return GetDetailTableFromRange(theDocument.Application.Selection.Range, createDetailTableIfItDoesNotExist);
        }

        /// <summary>
        /// Selects the first table at the start of the range; when the start is not in a table,
        /// Tables[1] throws.
        /// </summary>
        public void SelectParentTable(Microsoft.Office.Interop.Word.Range range)
        {
             Microsoft.Office.Interop.Word.Table table = null;
            Jalvono.MAX.Common.Data.DetailTable detailTable = null;
            DetailTableOperationResponse retVal = new DetailTableOperationResponse();
            retVal.Table = table;
            retVal.DetailTable = detailTable;

            // Work on a duplicate so collapsing does not move the caller's range or selection.
            Microsoft.Office.Interop.Word.Range work = range.Duplicate;
            work.Collapse(Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart);
            table = work.Tables[1];
            table.Range.Select();
        }

        /// <summary>
        /// Finds the table at the start of the range and its DetailTable, optionally tagging the
        /// table and registering a new DetailTable; Status is false on failure.
        /// </summary>
        private DetailTableOperationResponse GetDetailTableFromRange(Microsoft.Office.Interop.Word.Range range, bool createDetailTableIfItDoesNotExist)
        {
            Microsoft.Office.Interop.Word.Table table = null;
            Jalvono.MAX.Common.Data.DetailTable detailTable = null;
            DetailTableOperationResponse retVal = new DetailTableOperationResponse();
            retVal.Table = table;
            retVal.DetailTable = detailTable;

            try
            {
                Microsoft.Office.Interop.Word.Range work = range.Duplicate;
                // We have to ensure that our selection is completely in the table or not
                work.Collapse(Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart);

                // Exactly one table must contain the start point; zero means outside a table and
                // more than one means a nested table, and both are refused.
                if (work.Tables == null || work.Tables.Count != 1)
                {
                    retVal.Status = false;
                    return retVal;
                }

                table = work.Tables[1];
                string blockId = null;
                if (IsRangeTagged(table.Range))
                {
                    WordMarkupLink wml = GetParentMarkupLink(table.Range);
                    blockId = wml.MarkupId;
                }
                else if (createDetailTableIfItDoesNotExist)
                {
                    //Create a report object in the word object.
                    WordClientTable wct = new WordClientTable(null, theDocument.Application, this);
                    // The hidden first row gives the markup bookmark a place of its own ahead of
                    // the table body.
                    wct.AddHiddenTopRow(ref table);

                    //We need to add a bookmark to the hidden row (first row)
                    //this will signify that the next bit of table was a dynamic table. 
                    blockId = CreateMarkupLink(table.Range, false).DetailBlockId;
                }

                // A tagged table whose id has no registered block yields a null DetailTable unless
                // creation was asked for.
                if (blockId != null && MyNoteblockInfo.DetailLevelBlocks.ContainsKey(blockId))
                {
                    detailTable = MyNoteblockInfo.DetailLevelBlocks[blockId] as DetailTable;
                }

                // Creating a DetailTable here needs a blockId; a table that is untagged while
                // creation is off never reaches this branch with a null id.
                if ((detailTable == null) && createDetailTableIfItDoesNotExist)
                {
                    detailTable = new DetailTable();
                    detailTable.Id = new Guid(blockId);
                    // Registered under BlockId, which is expected to match the blockId string the
                    // markup link returned.
                    MyNoteblockInfo.DetailLevelBlocks[detailTable.BlockId] = detailTable;
                }
                retVal.Table = table;
                retVal.DetailTable = detailTable;
                retVal.Status = true;
            }
            catch (Exception ex)
            {
                // Any COM or parse error is logged and reported as Status false rather than thrown
                // to the ribbon.
                Logger.LogException(ex);
                retVal.Status = false;
            }

            return retVal;
        }

        public DetailTable GetDetailTableFromSelection()
        {
            return GetDetailTableFromSelection(false).DetailTable;
        }

        public void NavigateToSection(ContentSection section)
        {
            // Sections are found through the content control whose tag is built from the section's
            // RecId.
            string controlTag = ConvertGuidToContentControlId(section.RecId);

            try
            {
                // The provided control is not selectable since it has no range
                //  We need to loop through the controls in this document to get a selectable control.
                Word.ContentControl foundControl = GetContentSectionControl(controlTag);

                if (foundControl != null)
                {
                    Word.Range controlstartRange = foundControl.Range.Duplicate;
                    // Collapsing to the start moves the caret to the top of the section instead of
                    // selecting all of it.
                    controlstartRange.Collapse(Word.WdCollapseDirection.wdCollapseStart);
                    controlstartRange.Document.ActiveWindow.ScrollIntoView(controlstartRange, true);
                    controlstartRange.Select();
                    // Gives the document window focus back after the select, which may come from a
                    // pane or dialog.
                    theDocument.ActiveWindow.SetFocus();
                }
                else
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.NavigateToSection:  Attempt to navigate to content control failed.  Content control not found with Tag: " + controlTag);
                }
            }
            catch (Exception ex)
            {
                TraceUtility.WriteLineWarning("WordDesignDocument.NavigateToSection:  Attempt to navigate contentSection failed.  An exception was thrown: " + ex.Message);
            }
        }

        public void UpdateContentSectionLock(ILockableItem item)
        {
            // A whole document sets protection once and then applies the same lock to every
            // section control, identified by the tag prefix.
            if (item is ContentDocument)
            {
                ContentDocument document = item as ContentDocument;

                bool isProtected = UpdateDocumentProtection(document);

                foreach (Word.ContentControl control in theDocument.ContentControls)
                {
                    if (!String.IsNullOrEmpty(control.Tag) && control.Tag.Contains(CONTENT_SECTION_PREFIX))
                    {
                        UpdateControlProtection(control, isProtected);
                    }
                }

            }
            else
            {
                // Any item that is neither ContentContent nor ContentSection is ignored.
                ContentSection section = item as ContentSection;
                if (section == null)
                {
                    return;
                }

                string controlTag = ConvertGuidToContentControlId(section.RecId);
                try
                {
                    // The provided control is not selectable since it has no range
                    //  We need to loop through the controls in this document to get a selectable control.
                    Word.ContentControl foundControl = GetContentSectionControl(controlTag);

                    if (foundControl == null)
                    {
                        return;
                    }

                    // Lock state depends on the current session user, so the same section can be
                    // editable for one user and locked for another.
                    bool lockContent = section.IsLockedForEdit(SessionMgr.TheMgr.CurrentUser.UserName);

                    // Protection is updated only when SetControlLockStatus reports true.
                    if (SetControlLockStatus(foundControl, lockContent))
                    {
                        UpdateControlProtection(foundControl, lockContent);
                    }
                }
                catch (Exception)
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.UpdateContentSectionLock:  Attempt to update contentSection failed.  Section not found with Id: " + controlTag);
                }
            }
        }

        private bool UpdateDocumentProtection(ContentDocument document)
        {
            if (document == null)
            {
                return false;
            }

            // IsDocumentProtected always returns false as shown, so this path always unprotects
            // the document.
            bool isProtected = IsDocumentProtected(document);

            if (isProtected)
            {
                Protect();
            }
            else
            {
                Unprotect();
            }

            return isProtected;
        }

        private bool IsDocumentProtected(ContentDocument document)
        {
            bool isProtected = false;

            return isProtected;
        }

        protected void UpdateControlProtection(ContentControl control, bool lockContent)
        {
            var origDocumentSaved = theDocument.Saved;
            try
            {
                if (control != null)
                {
                    // The control lock is set first; editor rights below only matter while the
                    // document is protected.
                    control.LockContents = lockContent;

                    // There is no need for file protection, we just need editors so turn it off
                    if (theDocument.ProtectionType != WdProtectionType.wdNoProtection)
                    {
                        Editor controlEditor = null;
                        controlEditor = GetControlEditor(control);

                        if (lockContent)
                        {
                            RemoveEditor(controlEditor);
                        }
                        else
                        {
                            CreateEditorForSection(control, controlEditor);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Without protection, leftover editor permissions are removed so they
                            // do not apply later; COM failures here are logged and ignored.
                            if (control.Range.Editors.Count > 0)
                            {
                                control.Range.Editors.Item(WdEditorType.wdEditorEveryone).Delete();
                            }
                        }
                        catch (COMException comEx)
                        {
                            ElvaVio.Common.Logger.LogException(comEx);
                        }
                    }
                }
                else
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.UpdateControlProtection:  Attempt to update content control failed.  Content control not found.");
                }

                // Clears the undo list so lock and editor changes are not undoable.
                theDocument.UndoClear();
            }
            finally
            {
                // We should not have modified the document during this process
                // If we did we need to restore the saved state.
                if (origDocumentSaved != theDocument.Saved)
                {
                    theDocument.Saved = origDocumentSaved;
                }
            }
        }

        private Editor GetControlEditor(ContentControl control)
        {
            Editor controlEditor = null;

            try
            {
                if (control.Range.Editors.Count > 0)
                {
                    controlEditor = control.Range.Editors.Item(WdEditorType.wdEditorEveryone);
                    // Setting 0 turns off shading of editable ranges, which the editor permissions
                    // would otherwise show.
                    theDocument.ActiveWindow.View.ShadeEditableRanges = 0; //turns off sections with editors shading
                }
            }
            catch (COMException)
            {
                // Item throws a COMException when no everyone-editor exists, which is treated as
                // no editor.
                controlEditor = null;
            }

            return controlEditor;
        }

        private void CreateEditorForSection(ContentControl control, Editor controlEditor)
        {
            // An existing editor is kept, so this is a no-op on an already editable section.
            if (controlEditor == null)
            {
                //You can only have one editor in an overlapping range.
                //You have to remove any child sections before you can put the delete editor on the parent
                RemoveEditorsFromChildrenOfPassedInSection(control);

                controlEditor = control.Range.Editors.Add(WdEditorType.wdEditorEveryone);
                theDocument.ActiveWindow.View.ShadeEditableRanges = 0; //turns off sections with editors shading
            }
        }

        private void RemoveEditor(Editor controlEditor)
        {
            if (controlEditor != null)
            {
                try
                {
                    controlEditor.Delete();
                }
                catch (COMException comEx)
                {
                    ElvaVio.Common.Logger.LogException(comEx);
                }
            }
        }

        private void RemoveEditorsFromChildrenOfPassedInSection(ContentControl parentControl)
        {
            foreach (ContentControl candidateContentControl in theDocument.ContentControls)
            {
                if (IsCandidateContentControlChildOfParentContentControl(candidateContentControl, parentControl))
                {
                    try
                    {
                        if (candidateContentControl.Range.Editors.Count > 0)
                        {
                            candidateContentControl.Range.Editors.Item(WdEditorType.wdEditorEveryone).Delete();
                        }
                    }
                    catch (COMException comEx)
                    {
                        ElvaVio.Common.Logger.LogException(comEx);
                    }
                }
            }

            // Clears the undo list so removed child editors cannot be restored by undo.
            theDocument.UndoClear();
        }

        /// <summary>
        /// True when the candidate is a descendant at any depth, found by walking up its parents; a
        /// control is never its own child.
        /// </summary>
        private bool IsCandidateContentControlChildOfParentContentControl(ContentControl candidateContentControl
                                                                            , ContentControl parentContentControl)
        {
            if (candidateContentControl.ParentContentControl == null)
            {
                return false;
            }

            if (candidateContentControl.ID == parentContentControl.ID)
            {
                return false;
            }

            if (candidateContentControl.ParentContentControl.ID == parentContentControl.ID)
            {
                return true;
            }

            return IsCandidateContentControlChildOfParentContentControl(candidateContentControl.ParentContentControl, parentContentControl);

        }

        internal void UpdateContentSectionTitle(Guid contentId, string newTitle)
        {
            var control = GetContentSectionControl(ConvertGuidToContentControlId(contentId));
            if (control != null)
            {
                control.Title = newTitle;
            }
        }

        #region Helpers
        public ContentSection FindContentSection(List<ContentSection> lstContentSections, Guid id)
        {
            // Empty list returns null; a null list throws here.
            if (!(lstContentSections.Count > 0))
            {
                return null;
            }

            //This is a recursive method but we will do a depth first search since
            // I anticipate our typical section tree to be small

            foreach (ContentSection cs in lstContentSections)
            {
                if (cs.RecId == id)
                {
                    return cs;
                }

                if (cs.Children.Count > 0)
                {
                    var child = FindContentSection(cs.Children, id);
                    if (child != null)
                    {
                        return child;
                    }
                }

            }

            return null;
        }

        protected Word.ContentControl GetContentSectionControl(string controlId)
        {
            Word.ContentControl foundControl = null;
            // Linear scan returning the first match; duplicate tags resolve to the first in
            // document order.
            foreach (Word.ContentControl control in theDocument.ContentControls)
            {
                if (control.Tag != null && control.Tag.Equals(controlId))
                {
                    foundControl = control;
                    break;
                }
            }
            return foundControl;
        }

        /// <summary>
        /// Returns the nearest section control after the given control's end, or before its start,
        /// with strict comparisons; null when the id is missing or no neighbor exists.
        /// </summary>
        protected Word.ContentControl GetContentSectionControlImmediatelyBeforeOrAfterThePassedInControlId(string controlId, bool FindAfter)
        {
            Word.ContentControl originalControl = null;
            originalControl = GetContentSectionControl(controlId);

            if(originalControl == null)
                {
                    return null;
                }
            Word.ContentControl minimumgreaterNextControl = null;
            if (FindAfter)
            {
                int boundaryToSearchAfter = originalControl.Range.End;
                // The character count is the upper bound, so only controls starting before the
                // document end can match.
                int closestBookmarkBeforePosition = theDocument.Characters.Count;

                foreach (ContentControl candidateControl in theDocument.ContentControls)
                {
                    if (candidateControl.Range.Start > boundaryToSearchAfter && candidateControl.Range.Start < closestBookmarkBeforePosition)
                    {
                        minimumgreaterNextControl = candidateControl;
                        closestBookmarkBeforePosition = candidateControl.Range.Start;
                    }
                }
            }
            else
            {
                int boundaryToSearchForprevious = originalControl.Range.Start;
                // A start of -1 lets a control ending at position 0 still be found.
                int closestBookmarkAfterPosition = -1;

                foreach (ContentControl candidateControl in theDocument.ContentControls)
                {
                    if (candidateControl.Range.End < boundaryToSearchForprevious && candidateControl.Range.End > closestBookmarkAfterPosition)
                    {
                        minimumgreaterNextControl = candidateControl;
                        closestBookmarkAfterPosition = candidateControl.Range.End;
                    }
                }
            }
            

            return minimumgreaterNextControl;
        }

        public bool RemoveContentSection(Guid sectionId, bool withContent)
        {
            // Stays true even when the control is missing or removal throws; callers cannot learn
            // of failure from the result.
            bool removed = true;
            string id = ConvertGuidToContentControlId(sectionId);
            try
            {
                // The provided control is not selectable since it has no range
                //  We need to loop through the controls in this document to get a selectable control.
                Word.ContentControl foundControl = GetContentSectionControl(id);

                if (foundControl != null)
                {
                    // Unlock the section
                    foundControl.LockContentControl = false;
                    foundControl.LockContents = false;

                    Word.ContentControls controls = foundControl.Range.ContentControls;

                    foreach (ContentControl control in controls)
                    {
                        // make sure the control is in the range of the content control. Also, get rid of the headers --
                        //   we don't want the heas here, so delete every ssection that is not a header.
                        if ((control.Range.InRange(foundControl.Range)) && !String.IsNullOrEmpty(control.Tag) && (control.Tag.Contains(CONTENT_SECTION_PREFIX) == true))
                        {
                            //Need to make sure the parent is unlocked, so we can remove the child control.
                            if (control.ParentContentControl != null)
                            {
                                control.ParentContentControl.LockContentControl = false;
                                control.ParentContentControl.LockContents = false;
                            }

                            RemoveControl(control, withContent);
                        }
                    }
                    RemoveControl(foundControl, withContent);
                }
                else
                {
                    TraceUtility.WriteLineWarning("WordDesignDocument.RemoveContentSection:  Attempt to remove content control failed.  Content control not found with Tag: " + id);
                }
            }
            catch (Exception)
            {
                TraceUtility.WriteLineWarning("WordDesignDocument.RemoveContentSection:  Attempt to remove contentSection failed.  Section not found with Id: " + sectionId.ToString());
            }
            finally
            {
                // Runs on every path so the removal cannot be undone.
                theDocument.UndoClear();
            }

            return removed;
        }

        /// <summary>
        /// With content, markup inside is removed before the control is deleted; without it, only
        /// the wrapper goes and the text stays.
        /// </summary>
        private void RemoveControl(ContentControl control, bool withContent)
        {
            if (control == null)
            {
                return;
            }

            if (withContent==true)
            {
                //REMOVE MARKUP
                RemoveMarkupInSelectedSection(control);
            }

            control.LockContentControl = false;
            control.LockContents = false;

            control.Delete(withContent);
        }

        public string GetParentSectionIdFromSelectedRegion()
        {
            return GetParentSectionId(theDocument.Application.Selection.Range);
        }
        public bool IsValidWordLocation(Guid id)
        {
            var blockId = ConvertGuidToBookmarkId(id);
            Bookmark bookmark = GetBookmark(blockId);

            // A location is valid only while its bookmark still exists in the document.
            return (bookmark != null) ? true : false;
        }
        public string GetParentSectionId(Guid blockId)
        {
            var strBlockId = ConvertGuidToBookmarkId(blockId);
            Bookmark bookmark = GetBookmark(strBlockId);

            if (bookmark != null)
            {
                return GetParentSectionId(bookmark.Range);
            }
            // An unknown block gives an empty string, unlike a block outside every section, which
            // gives the empty Guid string.
            return string.Empty;
        }

        /// <summary>
        /// Returns the parent section id; empty Guid text when the range holds no controls; empty
        /// string for a null range or when it has controls but none is a parent section.
        /// </summary>
        private string GetParentSectionId(Word.Range selectedRange)
        {
            string parentId = string.Empty;

            if (selectedRange == null)
            {
                return parentId;
            }

            // First we check to see if the selection has a parent
            //  this is signified by having a content control on the range
            Word.ContentControl parentControl = GetParentSectionControl(selectedRange);

            if (parentControl != null)
            {
                parentId = ConvertContentControlIdToGuid(parentControl.Tag).ToString();
            }
            else if (selectedRange.ContentControls == null || selectedRange.ContentControls.Count == 0)
            {
                var guid = Guid.Empty;
                parentId = guid.ToString();
            }
            return parentId;
        }

        internal string GetParentSectionId(DetailBlockKey key)
        {
            Word.Range range = GetRegionRange(key);
            return GetParentSectionId(range);
        }

        #region Interface_Implementations
        
        internal void SetTheDocument(Microsoft.Office.Interop.Word._Document doc)
        {
            theDocument = doc;
            if (theDocument != null)
            {
                // The VSTO wrapper is made whenever a document is set; a null document leaves the
                // old wrapper in place.
                vstoDocument = theDocument.GetVstoObject(Globals.Factory);
                vstoDocumentClosed = false;
            }
        }

        /// <summary>
        /// Distance from the range start to the nearest markup end, or from the nearest markup
        /// start to the range end; BUFFER_LENGTH when none lies in the range. Example: range
        /// 100..200, bookmark ending at 130 gives 30 for the first markup.
        /// </summary>
        public int FindRangeOfFirstOrLastMarkupInRange(Microsoft.Office.Interop.Word.Range range, bool firstMarkup)
        {
            int returnRange = BUFFER_LENGTH;

            // Markup bookmarks are hidden, so they must be shown to be listed; the old setting is
            // put back in finally.
            var showHidden = range.Bookmarks.ShowHidden;
            try
            {
                if (showHidden == false)
                {
                    range.Bookmarks.ShowHidden = true;
                }

                foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in range.Bookmarks)
                {
                    // Bookmarks whose names do not convert to a Guid are not markup and are
                    // skipped.
                    if (ConvertBookmarkIdToGuid(bookmark.Name) == Guid.Empty)
                    {
                        continue;
                    }
                    if (firstMarkup)
                    {
                        if (bookmark.End >= range.Start
                            && bookmark.End <= range.End)
                        {
                            if (returnRange > bookmark.End - range.Start)
                            {
                                returnRange = bookmark.End - range.Start;
                            }
                        }
                    }
                    else
                    {
                        if (bookmark.Start >= range.Start
                            && bookmark.Start <= range.End)
                        {
                            if (returnRange > range.End - bookmark.Start)
                            {
                                returnRange = range.End - bookmark.Start;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (showHidden == false)
                {
                    range.Bookmarks.ShowHidden = showHidden;
                }
            }

            return returnRange;
        }

        public bool DoesSelectionContainMarkup()
        {
            //if the selection is in an InsertionPoint, it can't contain markup...
            if (theDocument.Application.Selection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionIP)
            {
                return false;
            }

            var testRange = theDocument.Application.Selection.Range;

            var showHidden = testRange.Bookmarks.ShowHidden;
            try
            {
                if (showHidden == false)
                {
                    testRange.Bookmarks.ShowHidden = true;
                }

                //If a column, iterate each cell.
                if (theDocument.Application.Selection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionColumn)
                {
                    // Column selections are checked cell by cell because the selection range does
                    // not follow the column shape.
                    for (int c = 1; c <= theDocument.Application.Selection.Cells.Count; c++)
                    {
                        var currentRange = theDocument.Application.Selection.Cells[c].Range;
                        foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in testRange.Bookmarks)
                        {
                            //even a single found bookmark qualifies
                            if (bookmark.Range.InRange(currentRange) && ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in testRange.Bookmarks)
                    {
                        // Check that the bookmark range is wholly contained within the piece of text that we care about. Also
                        // check that the bookmark is not a sheet-level bookmark.
                        if (bookmark.Range.InRange(testRange)
                            && bookmark.Range.CompareTo(testRange) != 0
                            && ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty)
                        {
                            // Expand the range we are examining with bookmarks to the known good range with the bookmarks in it,
                            // and move our seek point to the start of said bookmark for easier processing
                            testRange = bookmark.Range;
                            return true;
                        }
                    }
                }
            }
            finally
            {
                if (showHidden == false)
                {
                    testRange.Bookmarks.ShowHidden = showHidden;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if the selection spans the entire text contained by a set of markup bookmarks.
        /// </summary>
        /// <returns>True if the selection spans the entire text contained by a set of markup bookmarks, false otherwise.</returns>
        /// <remarks>
        /// =SelectionStart >= bookmarkStart
        /// AND
        /// =SelectionEnd == bookmarkEnd
        /// </remarks>
        public bool DoesSelectionSpanMarkup()
        {
            // If the selection is in an insertion point, it can't contain markup...
            if (theDocument.Application.Selection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionIP)
            {
                return false;
            }

            var testRange = theDocument.Application.Selection.Range;

            var showHidden = testRange.Bookmarks.ShowHidden;
            try
            {
                if (showHidden == false)
                {
                    testRange.Bookmarks.ShowHidden = true;
                }

                foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in testRange.Bookmarks)
                {
                    // Check that the bookmark range is exactly the same as the piece of text that we care about. Also
                    // check that the bookmark is not a sheet-level bookmark.
                    if (bookmark.Range.CompareTo(testRange) == 0
                        && ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty)
                    {
                        // We found a markup bookmark with a range exactly the same as the selection,
                        // therefore we can stop
                        return true;
                    }
                }
            }
            finally
            {
                if (showHidden == false)
                {
                    testRange.Bookmarks.ShowHidden = showHidden;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets three flags for the selection: whole bookmark, tail of a bookmark, or inside a
        /// bookmark shorter than 15 characters; all false for a caret. Unlike the methods above,
        /// markup status is not checked, so any bookmark counts.
        /// </summary>
        public void GetSelectionBookMarkProperties(ref bool spansBookmark, ref bool EndingPartOfBookmark, ref bool innerPartofSmallbookmark)
        {
            spansBookmark = false;
            EndingPartOfBookmark = false;
            innerPartofSmallbookmark = false;

            // If the selection is in an insertion point, it can't contain markup...
            if (theDocument.Application.Selection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionIP)
            {
                return;
            }

            var testRange = theDocument.Application.Selection.Range;

            var showHidden = testRange.Bookmarks.ShowHidden;
            try
            {
                if (showHidden == false)
                {
                    testRange.Bookmarks.ShowHidden = true;
                }

                var startOfRange = testRange.Start;
                var endOfRange = testRange.End;
                foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in testRange.Bookmarks)
                {
                    var startOfBookmark = bookmark.Range.Start;
                    var endOfBookmark = bookmark.Range.End;
                    // The first bookmark ending at the selection end decides the result and stops
                    // the scan.
                    if (endOfBookmark == endOfRange)
                    {
                        if (startOfBookmark == startOfRange)
                        {
                            //Selection to end of bookmark is whole of bookmark
                            spansBookmark = true;
                            EndingPartOfBookmark = true;
                            return;
                        }
                        if (startOfRange > startOfBookmark)
                        {
                            //Selection to end of bookmark is within bookmark
                            spansBookmark = false;
                            EndingPartOfBookmark = true;
                            return;
                        }
                    }
                    //if the bookmark is small and our selection is inside it. 
                    //We also need to work on finding markup if there exists inside it.
                    if ((endOfBookmark-startOfBookmark) < 15 && startOfRange >= startOfBookmark && endOfRange < endOfBookmark)
                    {
                        innerPartofSmallbookmark = true;
                    }
                }
            }
            finally
            {
                if (showHidden == false)
                {
                    testRange.Bookmarks.ShowHidden = showHidden;
                }
            }
        }
        #endregion Interface_Implementations
        #endregion Helpers

        #endregion IDesignDocument Members
    }
}
