using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using ElvaVio.Common;
using ElvaVio.Common.Office;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.DesignerControls;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Presenters;
using DocumentFormat.OpenXml.Wordprocessing;
using Briterel.Client.Win32Wrappers;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Briterel.Crossfire.WordDesigner.Extensions;
using Word = Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;
using Application = System.Windows.Forms.Application;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;


namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Controller for dealing with the Word documents.  This class implements IDesignDocument
    /// which is the edit-in-place interface.  Nothing outside of the VSTO should ever use this
    /// class directly.
    /// </summary>
    public partial class WordDesignDocument : IDesignDocument, INoteTagger
    {
        #region Content Controls


        /// <summary>
        /// Re-applied the section content controls to all same-named bookmarks
        /// that will still be part of the document.  (After a duplicate/paste,
        /// this method will ensure that the current document has consistent
        /// content control formatting
        /// </summary>
        public void ReApplyContentControl(List<ReApplyContentControlInfo> removedCCs)
        {
            //check the user's lock/protect
            bool origProtectDocument = this.IsProtected();

            //check bookmark.ShowHidden for users who have this set
            bool origShowHidden = this.theDocument.Bookmarks.ShowHidden;

            bool origDocTrackChanges = false;
            try
            {
                //unprotect the document
                if (origProtectDocument)
                {
                    this.Unprotect();
                }

                //disable track changes
                origDocTrackChanges = DocumentTrackChanges;
                // Track changes is turned off so that adding controls and deleting bookmarks are
                // not recorded as revisions.
                if (origDocTrackChanges)
                {
                    DocumentTrackChanges = false;
                }

                //enable bookmark.ShowHidden  
                if (!origShowHidden)
                {
                    // Hidden bookmarks are shown for the duration, so that the lookups by name in
                    // the loop can find them; the user's setting is put back in the finally block.
                    this.theDocument.Bookmarks.ShowHidden = true;
                }

                //for each removed Content Control, find the corresponding bookmark with the same ID (if any)
                //and convert it into a content control
                foreach (ReApplyContentControlInfo reapplyCC in removedCCs)
                {
                    Word.Bookmark tempBookMark = GetBookmark(reapplyCC.BookMarkToConvertToContentControl);
                    if (null != tempBookMark)
                    {
                        Word.Range convertRange = tempBookMark.Range.Duplicate;
                        // When the bookmarked range ends in a table, a hidden paragraph is added
                        // after it and the range is stretched to cover it before the content
                        // control is made around it.
                        if (HasTableAtEndOfRange(convertRange))
                        {
                            Word.Paragraph paragraph = convertRange.InsertHiddenParagraphAfter();
                            convertRange.End = paragraph.Range.End;
                        }
                        
                        ContentControl myControl = null;

                        bool toAdd = true;
                        ContentControl parent = convertRange.ParentContentControl;
                        // If the range already sits in a control with this tag, that control is
                        // reused instead of nesting a second one with the same tag.
                        if (parent != null && parent.Tag == reapplyCC.BookMarkToConvertToContentControl)
                        {
                            toAdd = false;
                        }

                        if (toAdd)
                        {
                            object theRange = convertRange;
                            myControl = theDocument.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref theRange);
                            myControl.Tag = reapplyCC.BookMarkToConvertToContentControl;
                            myControl.Title = reapplyCC.ContentName;
                        }
                        else
                        {
                            myControl = parent;
                        }

                        // The control is never left temporary and is locked against deletion while
                        // its contents stay editable.
                        myControl.Temporary = false;
                        myControl.LockContentControl = true;
                        myControl.LockContents = false;
                        if (reapplyCC.HasContentLockStatus)
                        {
                            // A control that carried a lock status before removal gets an entry
                            // again under its new control ID, starting unlocked; the old ID was
                            // removed from the map when the control was taken out.
                            controlLockStatuses[myControl.ID] = false;
                        }

                        // The bookmark is deleted only after the control exists on its range, so
                        // if conversion throws, the bookmark still marks the section.
                        tempBookMark.Delete();//the intent is to delete the bookmark if we are not somehow breaking the document. So, this needs to be done as a final pass after conversion has been completed. AB 16675

                        if (origProtectDocument)
                        {
                            // In a protected document each re-created section needs an editor
                            // entry so it stays editable once protection is applied again in the
                            // finally block.
                            CreateEditorForSection(myControl);
                        }

                    }
                }
            }
            finally
            {
                //re-enable bookmark.ShowHidden, to the way it originally was (disabled)
                if (!origShowHidden)
                {
                    this.theDocument.Bookmarks.ShowHidden = false;
                }

                //re-disable  track changes (so it's like the way it originally was (enabled)
                if (origDocTrackChanges)
                {
                    DocumentTrackChanges = origDocTrackChanges;
                }

                //clear the Undo stack since I can't undo the bookmark conversion
                theDocument.UndoClear();

                // Protect the document, again this method will restore the user's original track changes settings.
                if (origProtectDocument)
                {
                    // Protection comes back last, after track changes and hidden bookmarks have
                    // been restored.
                    Protect();
                }
            }
        }

        /// <summary>
        /// Converts one bookmark back into a section content control. The caller tells it whether
        /// the document was protected; it does not unprotect the document itself.
        /// </summary>
        private void ReApplyContentControl(Word.Bookmark tempBookMark, string bookMarkToConvertToContentControl, string contentName, bool hasContentLockStatus, bool origDocumentProtection)
        {
            bool origDocumentTrackChanges = false;
            try
            {
                //disable  track changes
                origDocumentTrackChanges = DocumentTrackChanges;
                if (origDocumentTrackChanges)
                {
                    DocumentTrackChanges = false;
                }

                Word.Range convertRange = tempBookMark.Range.Duplicate;
                if (HasTableAtEndOfRange(convertRange))
                {
                    Word.Paragraph paragraph = convertRange.InsertHiddenParagraphAfter();
                    convertRange.End = paragraph.Range.End;
                }
                
                ContentControl myControl = null;
                bool toAdd = true;
                ContentControl parent = convertRange.ParentContentControl;
                if (parent != null && parent.Tag == bookMarkToConvertToContentControl) 
                {
                    toAdd = false;
                }

                if (toAdd) 
                {
                    object theRange = convertRange;
                    myControl = theDocument.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref theRange);
                    myControl.Tag = bookMarkToConvertToContentControl;
                    myControl.Title = contentName;
                }
                else 
                {
                    myControl = parent;
                }

                myControl.Temporary = false;
                myControl.LockContentControl = true;
                myControl.LockContents = false;
                if (hasContentLockStatus) 
                {
                    controlLockStatuses[myControl.ID] = false;
                }

                tempBookMark.Delete();
                
                // Fix for AB 16875 - when Protected the controls have to be locked for all users not just the user who
                // used the content control conversion feature.  But we don't want this state change individually
                // because the synchronization of the state does not go all the way to the web.  So we will re-run the
                // apply protection command and make it run in totality
                if (origDocumentProtection)
                {
                    // When the document was protected, the editor is created for this control and
                    // protection is reapplied over the whole document, so the lock covers every
                    // user and not only the current one.
                    CreateEditorForSection(myControl);
                    Protect();
                }
                
            }
            finally
            {
                //re-enable track changes (if it was enabled, to begin with)
                if (origDocumentTrackChanges)
                {
                    DocumentTrackChanges = origDocumentTrackChanges;
                }

                //clear the Undo stack since I can't undo the Bookmarks addition & removal
                theDocument.UndoClear();
            }

        }

        /// <summary>
        /// Removes the specified content control from the document. Saves off all necessary information to get back a content control by the same name.
        /// </summary>
        /// <param name="origDocumentProtection">Stores whether the document was protected when this method was called.</param>
        /// <param name="bookMarkToConvertToContentControl">Stores the tag of the content control.</param>
        /// <param name="contentName">Stores the title of the content control.</param>
        /// <param name="hasContentLockStatus">Stores whether the content control was locked.</param>
        /// <param name="tempBookMark">Returns a new bookmark that was created to restore the graphics and translated nuggets with a later call of ReApplyContentControl.</param>
        /// <param name="table">The table that is contained within the content control.</param>
        private void RemoveContentControl(ref bool origDocumentProtection, ref string bookMarkToConvertToContentControl, 
            ref string contentName, ref bool hasContentLockStatus, ref Word.Bookmark tempBookMark, ref Word.Table table)
        {
            Word.Range range = table.Range;
            this.RemoveContentControl(ref origDocumentProtection, ref bookMarkToConvertToContentControl, ref contentName, ref hasContentLockStatus, ref tempBookMark, ref range);
        }

        /// <summary>
        /// Removes the specified content control from the document. Saves off all necessary information to get back a content control by the same name.
        /// </summary>
        /// <param name="origDocumentProtection">Stores whether the document was protected when this method was called.</param>
        /// <param name="bookMarkToConvertToContentControl">Stores the tag of the content control.</param>
        /// <param name="contentName">Stores the title of the content control.</param>
        /// <param name="hasContentLockStatus">Stores whether the content control was locked.</param>
        /// <param name="tempBookMark">Returns a new bookmark that was created to restore the graphics and translated nuggets with a later call of ReApplyContentControl.</param>
        /// <param name="range">The range that is contained within the content control.</param>
        private void RemoveContentControl(ref bool origDocumentProtection, ref string bookMarkToConvertToContentControl, 
            ref string contentName, ref bool hasContentLockStatus, ref Word.Bookmark tempBookMark, ref Word.Range range)
        {
            // Takes the section control around the range back out of the document and leaves a
            // bookmark with the control's tag as its name at the same spot, so the section can be
            // rebuilt later. Tag, title and lock status are handed back through the ref
            // parameters.
            bool origDocumentTrackChanges = false;

            try
            {
                string bookmarkId = string.Empty;
                string markupId = string.Empty;

                if (origDocumentProtection)
                {
                    // The document is unprotected here but is not protected again in this method;
                    // the caller has to restore protection.
                    this.Unprotect();    //The document must be unprotected before deleting a content control or an exception will be thrown!
                }
                
                //disable  track changes
                origDocumentTrackChanges = DocumentTrackChanges;
                if (origDocumentTrackChanges)
                {
                    DocumentTrackChanges = false;
                }

                //In Word, the tag of content control is seemingly the same as the bookmark name.
                //However, since the content control display name can be changed via the API,
                //we have to depend on the tag for unique identification.
                if (HasTableAtEndOfRange(range.ParentContentControl.Range))
                {
                    Word.Paragraph paragraph = range.ParentContentControl.Range.InsertHiddenParagraphAfter();
                    range.ParentContentControl.Range.End = paragraph.Range.End;
                }
                
                // Tag is read instead of Title because the title can be changed through the API,
                // while the tag identifies the section.
                bookMarkToConvertToContentControl = range.ParentContentControl.Tag;
                contentName = range.ParentContentControl.Title;
                bookmarkId = range.ParentContentControl.ID;
                markupId = range.ParentContentControl.Tag;

                // The tag is turned into a data id and looked up in the detail blocks; for a
                // section whose content has detail data, an orphaned item is built with the
                // section name, its start position, the current user and a region on the
                // "Document" sheet.
                string dataId = ConvertContentControlIdToGuid(markupId).ToString();
                if (MyNoteblockInfo.DetailLevelBlocks.ContainsKey(dataId))
                {
                    List<OrphanedItem> removedItems = new List<OrphanedItem>();
                    OrphanedItem orphanedItem = new OrphanedItem();
                    orphanedItem.SectionName = contentName;
                    orphanedItem.OriginalStartPosition = range.ParentContentControl.Range.Start;
                    orphanedItem.OrphanedDate = DateTime.Now;
                    orphanedItem.OrphaningUser = SessionMgr.TheMgr.CurrentUser.UserName;
                    DetailBlockKey key = new DetailBlockKey() { NoteblockId = NoteblockInfo.Id, DetailBlockId = dataId, SectionId = dataId };
                    orphanedItem.OriginalRegion = new RegionKey() { SheetName = "Document", MyBlockKey = key };
                    orphanedItem.MyNuggetFolioCache = MyNoteblockInfo.DetailLevelBlocks[key.DetailBlockId].MyNuggetFolioCache;
                    removedItems.Add(orphanedItem);
                }


                //Cache the controlLocks state, and remove it while the content control will be converted back to a bookmark
                if (controlLockStatuses.ContainsKey(bookmarkId))
                {
                    controlLockStatuses.Remove(bookmarkId);
                    hasContentLockStatus = true ;
                }

                // Save the location of the content control so when we re-create the bookmark we can put it in the same place.
                tempBookMark = theDocument.Bookmarks.Add(bookMarkToConvertToContentControl, range.ParentContentControl.Range);

                //Convert the content control back to a bookmark
                range.ParentContentControl.Temporary = false;   //Don't ever use temporary!  It doesn't delete properly thus it can cause weird problems.
                range.ParentContentControl.LockContentControl = false;
                range.ParentContentControl.LockContents = false;
                // Passing false keeps the section's contents in the document and removes only the
                // control wrapper.
                range.ParentContentControl.Delete(false); //false=don't delete contents  Using "true" removes the original restoration bookmark, although our system doesn't rely on Bookmarks owned by nuggets anyway...
                // If the range still reports a parent control after the delete, that control is
                // kept non-temporary.
                if (range.ParentContentControl != null)
                {
                    range.ParentContentControl.Temporary = false;
                }
            }
            finally
            {
                //re-enable track changes (if it was enabled, to begin with)
                if (origDocumentTrackChanges)
                {
                    DocumentTrackChanges = origDocumentTrackChanges;
                }

                //clear the Undo stack since I can't undo the content control delete.
                theDocument.UndoClear();
            }

        }

        /// <summary>
        /// Finds the word table that represents the block tied to the guid.
        /// </summary>
        /// <param name="bookmarkId"></param>
        /// <returns>The table, or null</returns>
        private Word.Table GetWordTableFromChild(string bookmarkId)
        {
            // Returns null unless the bookmark exists and its range holds exactly one table.
            Word.Bookmark tempBookMark = this.GetBookmark(bookmarkId);
            if (tempBookMark == null)
            {
                return null;
            }

            if (tempBookMark.Range.Tables == null || tempBookMark.Range.Tables.Count != 1)
            {
                return null;
            }

            Word.Table table = tempBookMark.Range.Tables[1];

            return table;
        }

        /// <summary>
        /// Used when refreshing a list, we need to find a detail table that maps to the excel list.
        /// If the table found for the given blockId is not tagged yet, then a link is created.
        /// </summary>
        /// <param name="blockId"></param>
        /// <returns></returns>
        private DetailTable GetDetailTableFromChild(string blockId)
        {
            // The block guid is changed into bookmark form for the lookup. An untagged table is
            // given a new markup link here, so calling this method can change the document.
            string bookmarkId = ConvertGuidToBookmarkId(new Guid(blockId));
            Word.Bookmark tempBookMark = this.GetBookmark(bookmarkId);
            if (tempBookMark == null)
            {
                return null;
            }

            if (tempBookMark.Range.Tables == null || tempBookMark.Range.Tables.Count != 1)
            {
                return null;
            }

            Word.Table table = tempBookMark.Range.Tables[1];
            DetailTable detailTable = null;

            string markupId = string.Empty;
            if (IsRangeTagged(table.Range))
            {
                WordMarkupLink tableMarkupLink = GetParentMarkupLink(table.Range);
                markupId = tableMarkupLink.MarkupId;
            }
            else
            {
                markupId = CreateMarkupLink(table.Range, false).DetailBlockId;
            }

            // A markup id with no detail block, or a block that is not a DetailTable, gives null.
            if (MyNoteblockInfo.DetailLevelBlocks.ContainsKey(markupId))
            {
                detailTable = MyNoteblockInfo.DetailLevelBlocks[markupId] as DetailTable;
                return detailTable;
            }

            return null;
        }

        /// <summary>
        /// Just updates the bookmark locations given the end position of the range containing the entire nugget.
        /// i.e. a content control that wraps a table and an import nugget bookmark will update all bookmarks around the nugget
        /// to the rangeEnd position
        /// </summary>
        /// <param name="rangeEnd"></param>
        /// <param name="tableEndingBookmarks"></param>
        private void ResetEndpointsOfBookmarks(int rangeEnd, List<string> tableEndingBookmarks)
        {
            // Every named bookmark that still exists has its end moved to rangeEnd; names that are
            // not found are skipped, and a null or empty list changes nothing.
            int end = rangeEnd;
            if (tableEndingBookmarks != null && tableEndingBookmarks.Count > 0)
            {
                foreach (string tableBookmark in tableEndingBookmarks)
                {
                    Word.Bookmark affectedBookmark = GetBookmark(tableBookmark);
                    if (affectedBookmark != null)
                    {
                        affectedBookmark.End = end;
                    }
                }
            }
        }

        /// <summary>
        /// A range is valid when neither end is inside a section control, or when both ends are
        /// inside controls with the same non-empty tag and the range lies within those controls. A
        /// range with one end inside a section and the other outside is invalid.
        /// </summary>
        private bool RangeIsValidForBookmarkCreation(Word.Range range)
        {
            if (range == null)
            {
                // Null is rejected with an exception instead of being reported as invalid.
                throw new Exception("range cannot be null");
            }

            Word.Range startRange = range.Duplicate;
            Word.Range endRange = range.Duplicate;
            object collapseDirection = Word.WdCollapseDirection.wdCollapseStart;
            startRange.Collapse(ref collapseDirection);

            collapseDirection = Word.WdCollapseDirection.wdCollapseEnd;
            endRange.Collapse(ref collapseDirection);

            Word.ContentControl parentControlOfStartRange = GetParentSectionControl(startRange);
            Word.ContentControl parentControlOfEndRange = GetParentSectionControl(endRange);
            bool isValid = false;

            if (parentControlOfStartRange == null && parentControlOfEndRange == null)
            {
                isValid = true;
            }
            else if (parentControlOfEndRange != null && parentControlOfStartRange != null &&
                     !string.IsNullOrEmpty(parentControlOfStartRange.Tag) &&
                     !string.IsNullOrEmpty(parentControlOfEndRange.Tag) &&
                     string.Equals(parentControlOfStartRange.Tag, parentControlOfEndRange.Tag) &&
                     range.Start >= parentControlOfStartRange.Range.Start && range.End <= parentControlOfEndRange.Range.End)
            {
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Counts how many controls directly under a control with the parent's tag start before the
        /// range; the count stops at the first one starting at or after the range start. A null
        /// parent gives 0.
        /// </summary>
        private int GetControlIndex(Word.Range range, ContentControl parentControl)
        {
            int index = 0;
            if (parentControl == null)
            {
                return index;
            }

            foreach (ContentControl cc in theDocument.ContentControls)
            {
                // Matching goes by tag, so a copied section that shares the tag has its children
                // counted too.
                if ((cc.ParentContentControl != null) && (cc.ParentContentControl.Tag != null) && (cc.ParentContentControl.Tag.Equals(parentControl.Tag)))
                {
                     if (cc.Range.Start >= range.Start)
                     {
                         break;
                     }
                     index++;
                }
            }
            
            return index;
        }

        #endregion

        #region Custom XML (including Meta dB)

        /// <summary>
        /// Delete the Crossfire meta-dB from the document.
        /// </summary>
        private void ClearCustomXML()
        {
            // Only the first custom XML part whose text contains the meta-dB namespace string is
            // deleted; any further matching parts stay.
            bool custPartFound = false;
            Office.CustomXMLPart customPart = null;

            foreach (Office.CustomXMLPart part in theDocument.CustomXMLParts)
            {
                if (part != null && part.XML != null && part.XML.Contains(DocumentDataWrapper.IdentifyingElement))
                {
                    // Found the part, save it off so we can delete it.
                    customPart = part;
                    custPartFound = true;
                    break;
                }
            }

            if (custPartFound)
            {
                try
                {                    
                    customPart.Delete();
                }                
                catch (Exception ex)
                {
                    // A failed delete is only logged, so SetCustomXML still adds the new part and
                    // the document can end up with two meta-dB parts.
                    Logger.LogException(ex);                    
                }
            }

        }

        /// <summary>
        /// Return the Crossfire XML meta-dB from the Word file
        /// </summary>
        /// <returns>The XML</returns>
        private string GetCustomXML()
        {
            foreach (Office.CustomXMLPart part in theDocument.CustomXMLParts)
            {
                // Parts with null or empty XML are skipped; null is returned when no part matches.
                string partXML = part != null ? part.XML : null;
                if (!string.IsNullOrEmpty(partXML) && partXML.Contains(DocumentDataWrapper.IdentifyingElement))
                {
                    // returned a crossfire meta-dB.
                    return part.XML;
                }
            }

            return null;
        }

        /// <summary>
        /// Write the passed in xmlData file into the current Word CustomXML.
        /// The xmlData string is the file path where the XML can be loaded from.
        /// </summary>
        /// <param name="xmlDataFilePath">File path</param>
        private void SetCustomXML(string xmlDataFilePath)
        {
            bool orgProtectDocument = IsProtected();
            try
            {
                if (orgProtectDocument)
                {
                    this.Unprotect();
                }

                // Delete the previous meta-dB
                ClearCustomXML();

                // The new part is added empty and then filled from the file, so the argument is a
                // file path and not XML text.
                Office.CustomXMLPart metaDataPart = theDocument.CustomXMLParts.Add(string.Empty, Type.Missing);
                metaDataPart.Load(xmlDataFilePath);     
            }
            finally
            {
                // Re-protect the document if needed.
                if (orgProtectDocument)
                {
                    // Protection is put back even when loading the file throws.
                    this.Protect();
                }
            }
        }

        #endregion

        #region Meta Data (INOTETAGGER)

        /// <summary>
        /// Associates the passed in NuggetFolioCache with the passed in selection range on the document level.
        /// If the selection range is in a table cell or any other place where more than one selected
        /// element would qualify as due to be part of the markup, this function will create a new Range
        /// (a bookmark) to associate with the NFC.
        /// </summary>
        /// <param name="range">Range the NFC is applied to</param>
        /// <param name="nfc">Data.NuggetFolioCache to apply to the selection</param>
        /// <param name="replaceMarkup">Result of the user replacing the associated markup</param>
        /// <param name="blockKey">BlockKey of the associated nugget</param>
        protected void ApplyMarkupToRange(Word.Range range, Jalvono.MAX.Common.Data.DocumentNuggetFolioCache nfc,
         bool replaceMarkup, out Jalvono.MAX.Common.Data.DetailBlockKey blockKey)
        {
            ApplyMarkupToRange( range, nfc, replaceMarkup, out blockKey, false);
        }
        protected void ApplyMarkupToRange(Word.Range range, Jalvono.MAX.Common.Data.DocumentNuggetFolioCache nfc,
         bool replaceMarkup, out Jalvono.MAX.Common.Data.DetailBlockKey blockKey, bool useNfcToFindRange)
        {
            // blockKey stays null if CreateMarkupLink throws; the exception is passed on after the
            // message is shown.
            blockKey = null;

            try
            {
                // Check to see if this selection is the same as an existing markup link.  If so, alter that markup link. Otherwise, create a new markup
                // link for this selection.
                bool isRangeTagged = false;
                if (useNfcToFindRange)
                {
                    // With useNfcToFindRange, a range that is not the link's own range still
                    // counts as tagged when the nfc id equals the link's markup id.
                    isRangeTagged = this.IsRangeTagged(range, nfc);
                }
                else
                {
                    isRangeTagged = this.IsRangeTagged(range);
                }

                if (!isRangeTagged)
                {
                    try
                    {
                        blockKey = this.CreateMarkupLink(range, verifyRangeIsValid: true);
                    }
                    catch
                    {
                        ApplicationMessageBox.Show(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.SelectionIsNotValidForTagging"));
                        throw;
                    }

                    //detailblock has to exist before attempting to set the detail level markup
                    bool isTable = false;
                    // The detail block has to be registered before SetDetailLevelMarkup runs. A
                    // range inside one table that is not a partial cell becomes a DetailTable
                    // addressed by the table cell address; anything else becomes a
                    // DetailParagraph.
                    if (!MyNoteblockInfo.DetailLevelBlocks.ContainsKey(blockKey.DetailBlockId))
                    {
                        DetailBlock detailBlock;   
                        if (this.IsRangeInTable(range) && !this.IsRangePartialTableCell(range)) 
                        {
                            detailBlock = new DetailTable();
                            detailBlock.Id = new Guid(blockKey.DetailBlockId);
                            isTable = true;
                        }
                        else
                        {
                            detailBlock = new DetailParagraph();
                            detailBlock.Id = new Guid(blockKey.DetailBlockId);
                        }

                        if (isTable)
                        {
                            blockKey.DetailCellAddress = TableCellAddress; //marking the entire table, b/c we are only marking one nugget within a detail table
                        }
                        MyNoteblockInfo.DetailLevelBlocks.Add(blockKey.DetailBlockId, detailBlock);
                    }

                    // For a table selection the nfc takes the table's markup id, so the data
                    // attaches to the table-level link and not to the cell.
                    if (this.IsRangeInTable(range) && !this.IsRangePartialTableCell(range))
                    {
                        WordMarkupLink tableMarkupLink = this.GetParentMarkupLink(range);
                        nfc.Id = new Guid(tableMarkupLink.MarkupId);
                    }
                }
                else
                {
                    blockKey = new DetailBlockKey();
                    blockKey.NoteblockId = Jalvono.MAX.Common.Data.Folio.NoteblockInfo.Id;

                    //set table keys
                    if (this.IsRangeInTable(range) && !this.IsRangePartialTableCell(range))
                    {
                        Word.Range tableRange = this.GetParentTableRange(range);
                        WordMarkupLink tableMarkupLink = this.GetParentMarkupLink(tableRange);
                        blockKey.DetailBlockId = tableMarkupLink.MarkupId;
                        blockKey.DetailCellAddress = GetRangeCellAddress(range);
                    }
                    else
                    {
                        WordMarkupLink myMarkupLink = this.GetParentMarkupLink(range);
                        // A bookmark link that stands for a section tag is moved over to the
                        // section control's id before its id is used, so the block key points at
                        // the section.
                        if (myMarkupLink.BookmarkRepresentsL1Tag())
                        {
                            myMarkupLink = ConvertNFCFromBookmarkIdToContentControlId(myMarkupLink, myMarkupLink.SectionControl);
                        }
                        blockKey.DetailBlockId = myMarkupLink.MarkupId;
                    }
                }
                //set section keys
                blockKey.SectionId = this.GetParentSectionId(range);

                this.SetDetailLevelMarkup(nfc, blockKey, replaceMarkup);
            }
            finally
            {
                // Bookmarks added while tagging cannot be undone, so the undo stack is cleared
                // even when tagging fails.
                theDocument.UndoClear();
            }
        }

        /// <summary>
        /// Creates a markup link on the document level for the given range.
        /// </summary>
        /// <param name="range">Range on which to create a markup link</param>
        /// <param name="verifyRangeIsValid">Indicates whether or not to verify the range is valid to 
        /// create a markup link for.</param>
        /// <returns>DetailBlockKey for the markup link created</returns>
        protected DetailBlockKey CreateMarkupLink(Word.Range range, bool verifyRangeIsValid)
        {
            Guid markupLinkGuid = Guid.NewGuid();
            return this.CreateMarkupLink(range, markupLinkGuid, verifyRangeIsValid);
        }

        /// <summary>
        /// Create bookmark tied to hidden text range start and end.
        /// </summary>
        /// <param name="range">The start and end range, this method assumes it is valid for bookmark creation.</param>
        /// <param name="id">If not provided, defaults to Guid.NewGuid.</param>
        /// <returns></returns>
        public Word.Bookmark CreateBookmark(Word.Range range, Guid? id = null)
        {
            // With no id given, a new guid is used; the bookmark name is derived from the guid, so
            // one guid can name only one bookmark.
            Guid uniqueId = id ?? Guid.NewGuid();
            string bookmarkId = ConvertGuidToBookmarkId(uniqueId);
            Word.Bookmark bookMark = theDocument.Bookmarks.Add(bookmarkId, range);

            // clear the Undo stack since I can't undo the Bookmarks addition & removal
            theDocument.UndoClear();

            return bookMark;
        }


        /// <summary>
        /// Creates a markup link on the document level for the given range with the provided Guid.
        /// </summary>
        /// <param name="range">Range on which to create a markup link</param>
        /// <param name="markupId"></param>
        /// <param name="verifyRangeIsValid">Indicates whether or not to verify the range is valid to create a markup link for.</param>
        /// <returns>DetailBlockKey for the markup link created</returns>
        protected DetailBlockKey CreateMarkupLink(Word.Range range, Guid markupId, bool verifyRangeIsValid)
        {
            //Ensure the range is valid to create a markup link for
            if (verifyRangeIsValid && !this.RangeIsValidForBookmarkCreation(range))
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(StringResourceUtility.
                  GetString("Briterel.Crossfire.WordDesigner.SelectionIsNotValidForTagging"));
                Logger.LogException(ex);
                throw ex;
            }

            //Set up the markup link
            WordDocumentData wdData = DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(this.GetDocumentContainerIdentity());
            DetailBlockKey markupLinkKey = new DetailBlockKey();
            markupLinkKey.NoteblockId = Jalvono.MAX.Common.Data.Folio.NoteblockInfo.Id;

            //whether or not to apply the specified markupLinkGuid to the markup link being created
            bool applyMarkupIdToNewMarkupLink = false;
            WordMarkupLink myMarkupLink = null;

            //set the detail block id (markup guid)
            //set section keys
            if (this.IsRangeInTable(range) && !this.IsTableRange(range) && !this.IsRangePartialTableCell(range))
            {
                //if the selected range is within a table, apply a markup link at the table level,  Otherwise, mark them seperately.
                Word.Range tableRange = this.GetParentTableRange(range);
                if (!IsRangeTagged(tableRange))
                {
                    // The recursive call passes the table range, which IsTableRange matches, so it
                    // takes the non-table branch and does not recurse again.
                    markupLinkKey = new DetailBlockKey(this.CreateMarkupLink(tableRange, verifyRangeIsValid));
                }
                else
                {
                    WordMarkupLink tableMarkupLink = this.GetParentMarkupLink(tableRange);
                    markupLinkKey.DetailBlockId = tableMarkupLink.MarkupId;
                }

                markupLinkKey.DetailCellAddress = GetRangeCellAddress(range);
            }
            else
            {
                myMarkupLink = this.GetParentMarkupLink(range);
                // If the existing parent link covers exactly this range, its id is reused instead
                // of the new guid.
                if (myMarkupLink != null && myMarkupLink.Range.CompareTo(range) == 0)
                {
                    //if this markup link is * exactly * the same as the owning range, use the markupId for the range to determine if
                    // the markup needs to be recreated or not
                    markupId = new Guid(myMarkupLink.MarkupId);
                    applyMarkupIdToNewMarkupLink = true;
                }
                markupLinkKey.DetailBlockId = markupId.ToString();
            }

            Word.ContentControl sectionControl = this.GetParentSectionControl(range);

            //if there is a section and it doesn't entirely select the section content control,
            //we can't actually link it to the section because clicking on it will select the whole
            //thing, not just the part the user references 
            if (sectionControl != null)
            {
                var sectionControlRange = sectionControl.Range;
                var validSectionRange = ValidateSectionControlRange(range);

                //AB 13617: the first condition fails when the validated range IS the section range, the second condition fails when validated range IS the NOT the section range
                if (validSectionRange.CompareTo(range) != 0 && validSectionRange.CompareTo(sectionControlRange) == 0 //if our bookmark range falls within the section content control,
                    || sectionControlRange.CompareTo(range) == 0)
                {
                    //We just want any old bookmark to connect the data.
                    //If somebody sets this back to being a bookmark it won't be found again.
                    //But that shouldn't be a problem since they should be using a section attach point.
                    markupLinkKey.DetailBlockId = ConvertContentControlIdToGuid(sectionControl.Tag).ToString();

                    // If an existing bookmark link on the same range could not be moved to the
                    // section id, the key keeps that bookmark's id so the existing nugget link is
                    // kept.
                    if (applyMarkupIdToNewMarkupLink && this.ConvertNFCFromBookmarkIdToContentControlId(myMarkupLink, sectionControl).IsBookmarkLink)
                    {
                        //the section id has coincided with an existing nugget link
                        //hitting this if statement indicates we want to preserve the existing nugget link, so
                        markupLinkKey.DetailBlockId = markupId.ToString();
                    }

                    //result is hitting the bookmark creation code
                }
                else
                {
                    //need to create a new bookmark, and store off the desired markupId.
                    this.CreateBookmark(range, markupId); 
                }
            }
            else
            {
                //need to create a new bookmark, and store off the desired markupId.
                this.CreateBookmark(range, markupId);
            }

            return markupLinkKey;
        }

        /// <summary>
        /// Determines if the passed in WordMarkupLink exactly covers the passed in selection Range.
        /// </summary>
        /// <param name="range">Selection range</param>
        /// <param name="markupLink">WordMarkupLink associated with the selection Range</param>
        /// <param name="nfc">Optional parameter.noteblock data ot verify that the markup applies to range</param>
        /// <returns>True if exact match, false otherwise</returns>
        public bool DoesMarkupLinkApplyToRangeExactly(Word.Range range, WordMarkupLink markupLink, Jalvono.MAX.Common.Data.DocumentNuggetFolioCache nfc)
        {
            if (markupLink == null)
            {
                return false;
            }

            // When the ranges differ, the link still applies if the nfc id matches the link, or if
            // the range equals the link's range widened to its section; a smaller selection inside
            // the section does not apply.
            if (range.CompareTo(markupLink.Range) != 0)
            {
                //if this range is not the "owning" range for the item, this range should be fully contained within
                //the section Range
                if (nfc == null || nfc.Id.ToString() != markupLink.MarkupId)
                {
                    var markuplinkSectionRange = this.ValidateSectionControlRange(markupLink.Range);
                    //the range (most often a small selection) is a subrange of the section, so bail
                    if (range.CompareTo(markuplinkSectionRange) != 0)
                    {
                        return false;//AB13375 
                    }
                }
            }

            return true;
        }
        #endregion

        #region Range Queries

        /// <summary>
        /// Determines whether or not the Document has a Markup link that applies to the selection range
        /// </summary>
        /// <returns>True if the markup ownes the selection range, meaning this range would create a new
        /// Markup link.  False otherwise.</returns>
        /// <remarks>Right now this function does not catch if the selection is inside a table cell with the 
        /// selection of just the text, but the markup link applies to the whole table.</remarks>
        protected bool IsRangeTagged(Word.Range range)
        {
            return this.IsRangeTagged(range, null);
        }
        /// <summary>
        /// Determines whether or not the Document has a Markup link that applies to the selection range
        /// and also exists in the DetailLevelBlocks.
        /// </summary>
        /// <param name="range">Selection range to check for a Markup link.</param>
        /// <param name="nfc">Optional parameter.noteblock data ot verify that the markup applies to range</param>
        /// <returns>True if the markup ownes the selection range, meaning this range would create a new
        /// Markup link.  False otherwise.</returns>
        protected bool IsRangeTagged(Word.Range range, Jalvono.MAX.Common.Data.DocumentNuggetFolioCache nfc)
        {
            //Get the parent markup link
            WordMarkupLink markupLink = this.GetParentMarkupLink(range);
            if (markupLink == null)
            {
                return false;
            }

            if (!DoesMarkupLinkApplyToRangeExactly(range, markupLink, nfc))
            {
                return false;
            }

            //check that we have a parent detail block that exists
            bool blockExists = true;
            // A whole-cell or in-table selection needs a detail block under the table's link; any
            // other range needs one under its own link's id.
            if (this.IsRangeInTable(range) && !IsRangePartialTableCell(range)) //we build a detailtable if the whole range is within a word table
            {
                //use cell containing the table, and find a detail table for this
                Word.Range tableRange = GetParentTableRange(range);
                WordMarkupLink tableMarkupLink = GetParentMarkupLink(tableRange);
                if (tableMarkupLink == null)
                {
                    blockExists = false;
                }
                else if (!this.MyNoteblockInfo.DetailLevelBlocks.ContainsKey(tableMarkupLink.MarkupId))
                {
                    blockExists = false;
                }
            }
            else if (!this.MyNoteblockInfo.DetailLevelBlocks.ContainsKey(markupLink.MarkupId)) //otherwise we have a detail parapgarph.
            {
                blockExists = false;
            }

            return blockExists;
        }

        /// <summary>
        /// Determines if the passed in Range is a vertical range
        /// </summary>
        /// <param name="range">Range to check</param>
        /// <returns>True if the range is a single vertical range.  False otherwise</returns>
        protected bool IsRowRange(Word.Range range)
        {
            // True only when the range is exactly the range of one row.
            if (range.Rows == null || range.Rows.Count != 1)
            {
                return false;
            }

            if (range.CompareTo(range.Rows[1].Range) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the passed in range is a cell range
        /// </summary>
        /// <param name="range">Range to check</param>
        /// <returns>True if the range is a single cell range. False otherwise</returns>
        protected bool IsCellRange(Word.Range range)
        {
            // True only when the range is exactly the range of one cell.
            if (range.Cells == null || range.Cells.Count != 1)
            {
                return false;
            }

            if (range.CompareTo(range.Cells[1].Range) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates whether the current selection is a linked range.
        /// </summary>
        /// <returns>True if it is, false otherwise.</returns>
        internal bool IsSelectionInLinkRange()
        {
            bool isSelectionInLinkRange = false;

            TemplateRegion activeTemplateRegion = this.GetActiveTemplateRegion();
            if (activeTemplateRegion != null && activeTemplateRegion.MyRegions != null
                && activeTemplateRegion.MyRegions.Count > 0)
            {
                //There should only be one region associated with the selection.
                DetailBlockKey markupUniqueId = activeTemplateRegion.MyRegions[0].TheRegion.MyBlockKey as DetailBlockKey;
                if (markupUniqueId != null && this.MyNoteblockInfo.DetailLevelBlocks.ContainsKey(markupUniqueId.DetailBlockId))
                {
                    DetailBlock detailBlock = this.MyNoteblockInfo.DetailLevelBlocks[markupUniqueId.DetailBlockId];
                    Jalvono.MAX.Common.Data.DocumentNuggetFolioCache myNuggetFolio = null;

                    if (detailBlock.TryGetNuggetFolioCache(markupUniqueId, out myNuggetFolio))
                    {
                        if (myNuggetFolio != null && !String.IsNullOrEmpty(myNuggetFolio.ExcelLinkId))
                        {
                            isSelectionInLinkRange = true;
                        }
                    }
                }
            }

            // Without a link on the selected region, a table holding the selection can still count
            // as linked through its own Excel link id.
            if (!isSelectionInLinkRange)
            {
                //IsActiveTemplateRegionInLinkRange didn't return true (or couldn't be used b/c there was no selection.)
                //Check if the selection is in a table.
                DetailTable myDetailTable = this.GetDetailTableFromSelection();
                if (myDetailTable != null && myDetailTable.MyNuggetFolioCache != null)
                {
                    isSelectionInLinkRange = (!String.IsNullOrEmpty(myDetailTable.MyNuggetFolioCache.ExcelLinkId));
                }
            }

            return isSelectionInLinkRange;
        }

        private WordMarkupLink ConvertNFCFromBookmarkIdToContentControlId(WordMarkupLink myMarkupLink, Word.ContentControl myContentControl)
        {
            bool stateEntry = this.theDocument.Bookmarks.ShowHidden;
            WordMarkupLink ret = myMarkupLink;
            try
            {
                // Nothing is changed unless a bookmark link and a control are both given.
                if (myMarkupLink == null || !myMarkupLink.IsBookmarkLink || myContentControl == null)
                {
                    //myMarkupLink is null, already a controlId (not a bookmark link), or SectionControl is null
                    return ret;
                }

                //set up newSectionId
                Guid newSectionId = ConvertContentControlIdToGuid(myContentControl.Tag);
                string newSectionIdString = newSectionId.ToString();

                // The move is refused when a block already exists under the section id, because
                // UpdateMetadataIds would then add a duplicate key.
                if (MyNoteblockInfo.DetailLevelBlocks.ContainsKey(newSectionIdString))
                {
                    TraceUtility.WriteLineWarning("Can't convert bookmark tag with ID {0} to section tag with ID {1} because " +
                        "there is already a detail block with the section id.", myMarkupLink.MarkupId, newSectionIdString);
                    return ret;
                }
                
                if (!stateEntry)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }
                // The detail block is moved to the new id before the bookmark is deleted; an
                // exception in any of these steps is logged and the original link is returned.
                Guid origBookmarkId = new Guid(myMarkupLink.MarkupId);
                //update all ids within noteblockInfo
                UpdateMetadataIds(origBookmarkId, newSectionId);
                ret = new WordMarkupLink(myContentControl);
                myMarkupLink.Bookmark.Delete();
                //clear any bookmarks that in the content control
                CleanUpNestedL1Bookmarks(myContentControl);

                return ret;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return ret;
            }
            finally
            {
                // The ShowHidden setting is restored on every path, including the early returns.
                if (stateEntry != theDocument.Bookmarks.ShowHidden)
                {
                    theDocument.Bookmarks.ShowHidden = stateEntry;
                }
            }
        }

        private void UpdateMetadataIds(Guid origId, Guid newId)
        {
            string origIdString = origId.ToString();
            string newIdString = newId.ToString();

            if (!MyNoteblockInfo.DetailLevelBlocks.ContainsKey(origIdString))
            {
                return;
            }

            // The block's own Id is changed along with its dictionary key so the two stay equal;
            // an unknown orig id leaves everything as it is.
            DetailBlock dB = MyNoteblockInfo.DetailLevelBlocks[origIdString];
            dB.Id = newId;
            MyNoteblockInfo.DetailLevelBlocks.Remove(origIdString);
            MyNoteblockInfo.DetailLevelBlocks.Add(newIdString, dB);
        }

        /// <summary>
        /// Indicates if this range is within a table.  
        /// </summary>
        /// <returns>True if the current selection is in a table, false if not.</returns>
        protected bool IsSelectionInTable()
        {
            return IsRangeInTable(theDocument.Application.Selection.Range);
        }

        /// <summary>
        /// Indicates if this range is within a table.  
        /// </summary>
        /// <returns>True if the current range is in a table, false if not.</returns>
        protected bool IsRangeInTable(Word.Range range)
        {
            //check if there is just a single table
            Word.Tables returnRange = range.Tables;
            // A range touching zero tables or several tables does not count as inside a table.
            if (returnRange.Count != 1)
            {
                return false;
            }

            //check if the ranges overlap            
            Word.Range parentRange = returnRange[1].Range;
            return range.InRange(parentRange);
        }

        /// <summary>
        /// Indicates if this range is a partial row. (or just partial cells in a row)
        /// </summary>
        /// <returns>True if the range is a partial table cell, false if not.</returns>
        protected bool IsRangePartialTableCell(Word.Range range)
        {
            // Empty ranges break the algorithm below so exit early
            if(range != null && range.Start == range.End)
            {
                return false;
            }

            // must be a single table
            if (range.Tables == null || range.Tables.Count != 1)
            {
                return false;
            }

            // must be a single table cell
            if (range.Cells == null || range.Cells.Count != 1)
            {
                return false;
            }

            //Check if this the Range is a complete row range - row ranges DO NOT satisfy the check above
            //To my knowledge there is no way to programmatically check if the Range is a row

            //get the Cell Range
            var cellRange = range.Cells[1].Range.Duplicate;

            //Let's compare the text, trim and remove carriage return and bell new line to
            //compare them properly (bell character is added at the end of the selection range)
            if (!string.IsNullOrEmpty(range.Text) && !string.IsNullOrEmpty(cellRange.Text) &&
                String.Compare(range.Text.Trim(), cellRange.Text.Trim().Replace("\r", string.Empty).Replace("\a", string.Empty),
                    true) == 0)
            {
                return false;
            }

            //get the Cell Range as start and end offset
            if (range.Start > cellRange.Start || range.End < cellRange.End)
            {
                //We're dealing with partial cell range for sure!
                return true;
            }

            //At this point, we cannot determine if it's a full Row so we'll have to rely
            //on the Caller to help us out :)
            //Additional information
            //So far, the only way to guarantee that it's a row selection is to
            //check the boundary points, and see if the selection contains a Cell boder (inner vertical border)
            //but at this point we don't know if the Range is a row or partial cell range:
            // Range.Start >= Cell.Range.Start &&
            // Range.End <= Cell.Range.End

            return false;
        }

        /// <summary>
        /// Indicates if this range is the same as the range of an entire table
        /// </summary>
        /// <returns>True if the range is the same as the range of an entire table, false if not.</returns>
        protected bool IsTableRange(Word.Range range)
        {
            Word.Range foundRange = this.GetParentTableRange(range);
            // GetParentTableRange gives null outside a table; in that case the comparison decides
            // the result.
            if (range.CompareTo(foundRange) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Indicates if this range is within a Paragraph.  
        /// </summary>
        /// <returns>True if the current paragraph is in a Paragraph, false if not.</returns>
        protected bool IsRangeInParagraph(Word.Range range)
        {
            return (range.Paragraphs != null && range.Paragraphs.Count == 1);
        }

        /// <summary>
        /// Indicates if this range is the same as the range of an entire Paragraph
        /// </summary>
        /// <returns>True if the range is the same as the range of an entire Paragraph, false if not.</returns>
        protected bool IsParagraphRange(Word.Range range)
        {
            Word.Range foundRange = GetParentParagraphRange(range);
            if (range.CompareTo(foundRange) == 0)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Range Retreival

        /// <summary>
        /// Given a range within a table, return the highest level parent Table object that owns the range
        /// </summary>
        /// <param name="range">Range to search for a parent Table for</param>
        /// <returns>Table parent object or null</returns>
        protected Word.Table GetParentTable(Word.Range range)
        {
            if (range == null)
            {
                return null;
            }

            Word.Tables returnRange = range.Tables;
            // Null is returned unless the range touches exactly one table.
            if (returnRange.Count != 1)
            {
                return null;
            }

            return returnRange[1];
        }

        /// <summary>
        /// Given a range within a table, return the highest level parent Table range that owns the range
        /// </summary>
        /// <param name="range">Range to search for a parent Table for</param>
        /// <returns>Table parent range or null</returns>
        protected Word.Range GetParentTableRange(Word.Range range)
        {
            Word.Table myTable = this.GetParentTable(range);
            if (myTable == null)
            {
                return null;
            }
            return myTable.Range;
        }

        /// <summary>
        /// Given a range within a table, return the highest level parent Paragraph object that owns the range
        /// </summary>
        /// <param name="range">Range to search for a parent Paragraph for</param>
        /// <returns>Paragraph parent object or null</returns>
        protected Word.Paragraph GetParentParagraph(Word.Range range)
        {
            if (range == null)
            {
                return null;
            }

            Word.Paragraphs returnRange = range.Paragraphs;
            // Null is returned unless the range lies in exactly one paragraph.
            if (returnRange == null || returnRange.Count != 1)
            {
                return null;
            }

            return returnRange[1];
        }

        /// <summary>
        /// Given a range within a Paragraph, return the highest level parent Paragraph that owns the range
        /// </summary>
        /// <param name="range">Range to search for a parent Paragraph for</param>
        /// <returns>Paragraph parent range or null</returns>
        protected Word.Range GetParentParagraphRange(Word.Range range)
        {
            Word.Paragraph myParagraph = this.GetParentParagraph(range);
            if (myParagraph == null)
            {
                return null;
            }
            return myParagraph.Range;
        }

        /// <summary>
        /// Gets the CellAddress for the passed in range.
        /// </summary>
        /// <param name="range">Range for which to get the CellAddress</param>
        /// <returns>CellAddress</returns>
        protected ElvaVio.OfficeConnect.Common.CellAddress GetRangeCellAddress(Word.Range range)
        {
            bool origIgnoreEvents = false ;
            // Event handling is suspended while the table is inspected, and the finally block
            // restores the previous flag rather than forcing it back on, so nested callers keep
            // their own setting.
            SetIgnoreEvents(true, out origIgnoreEvents); 
            
            try
            {
                Word.Table myTable = this.GetParentTable(range);
                if (myTable == null)
                {
                    // A range outside a table, or touching more than one table, yields the empty
                    // address rather than null.
                    return ElvaVio.OfficeConnect.Common.CellAddress.Empty;
                }

                //hasVertMerge checks whether the table contains cells that are merged vertically.
                bool hasVertMerge = WordExtensions.HasVerticallyMergedCells(myTable);
                //hasHorzMerge checks whether the table contains cells that are merged horizontally.
                bool hasHorzMerge = WordExtensions.HasHorizontallyMergedCells(myTable);
                // Only a table with no merged cells in either direction can use the plain row and
                // cell walk; any merge goes to the merged-cell lookup with flags saying which
                // kinds of merge exist.
                if (!hasHorzMerge && !hasVertMerge)
                {
                    //Base case (no merged cells)
                    return GetRangeCellAddressNoMergedCells(range, myTable);
                }
                else
                {
                    //Merged cells version.
                    return GetRangeCellAddressMergedCells(range, myTable, hasVertMerge, hasHorzMerge);
                }
            }
            finally
            {
                SetIgnoreEvents(origIgnoreEvents, out origIgnoreEvents);
            }
        }

        /// <summary>
        /// Gets the CellAddress for the passed in range and table which has no merged cells.
        /// </summary>
        /// <param name="range">Range</param>
        /// <param name="table">Table to find the cell in</param>
        /// <returns>CellAddress</returns>
        protected ElvaVio.OfficeConnect.Common.CellAddress GetRangeCellAddressNoMergedCells(Word.Range range, Word.Table table)
        {
            // Rows and cells are walked in document order and the first cell whose range contains
            // the selection wins.
            foreach (Word.Row myRow in table.Rows)
            {
                if (range.InRange(myRow.Range))
                {
                    foreach (Word.Cell myCell in myRow.Cells)
                    {
                        if (range.InRange(myCell.Range))
                        {
                            // Row index 1 is reported as 0 while every later row keeps its 1-based
                            // RowIndex, so row 1 and row 2 never collapse to the same value;
                            // column indices stay 1-based.
                            int row = myCell.RowIndex == 1 ? 0 : myCell.RowIndex ;
                            return new ElvaVio.OfficeConnect.Common.CellAddress(row, myCell.ColumnIndex);
                        }
                    }

                    // The range lies in this row but in none of its single cells, e.g. it spans
                    // several cells, so the address falls back to the row's Index with column 0.
                    return new ElvaVio.OfficeConnect.Common.CellAddress(myRow.Index, 0);
                }
            }

            // Reached when the range lies inside no single row, such as a selection spanning rows
            // or the whole table.
            return ElvaVio.OfficeConnect.Common.CellAddress.Empty;
        }
        #endregion
    }
}
