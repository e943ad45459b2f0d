/*
 * Refreshes a linked Excel table inside the Word document, finds the document range behind a
 * region, and lists the markup that removing a selection would orphan. It also wraps automation
 * work in temporary Word setting changes and answers simple selection queries. Most methods read
 * or change MyNoteblockInfo.DetailLevelBlocks, keyed by block id, and act on theDocument through
 * Word interop. The table refresh and the optimization pair both change document or application
 * settings, then put them back in finally blocks. Each optimization call pushes one entry onto
 * optimizeAutomationInfoStack and its matching restore pops one, so the two calls must stay
 * paired.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.DesignerControls;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.VSTOCommon.Interfaces;


using Syncfusion.Windows.Forms.Tools;
using System.Xml.Serialization;
using s=Jalvono.MAX.Common.Utilities;
using ElvaVio.OfficeConnect.Common;
using Logger = ElvaVio.Common.Logger;
using SessionManager = Jalvono.MAX.Client.SessionManager;

using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
 
namespace Briterel.Crossfire.WordDesigner
{
    public partial class WordDesignDocument : IDesignDocument, INoteTagger
    {
        /// <summary>
        /// Returns true only when the published table was applied and TryReapplyWordBookmarkToTable
        /// succeeded. On success the new table is stored in DetailLevelBlocks under
        /// newDetailTable.BlockId. When oldDetailTable is null nothing is done and the result is
        /// false with errorInfo null. Any exception, including a cast failure when lui is not a
        /// LinkUpdateInfo, is logged and returned as false with its message in errorInfo.
        /// </summary>
        public bool DisplayRefreshedExcelLinkData
            (object lui, SourceExcelLinkDetail sourceExcelLinkDetail, DestinationWordLinkDetail destinationWordLink, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, DetailTable oldDetailTable, 
            ref DetailTable newDetailTable, out ErrorInfo errorInfo)
        {
            bool result = false;
            errorInfo = null;
            ExcelLinkWordPublish pub = null;
            //disp protection and track changes
            bool wasTrackingChanges = false;
            // Protection is read before any change so that the finally block re-protects only a
            // document that started protected. RemoveContentControl receives this flag by ref and
            // may change it.
            bool wasProtected = IsProtected();
            // The original ShowHidden value is kept so the finally block can switch hidden
            // bookmarks off again only if they started off.
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            string tableId = null;
            string tableSectionId = null;
            bool buttonIsLocked = false;
            Microsoft.Office.Interop.Word.Bookmark bookmark = null;
            try
            {
                // When oldDetailTable is null this block is skipped, so the document is left
                // untouched.
                if (oldDetailTable != null)
                {
                    if (wasProtected)
                    {
                        Unprotect();
                    }
                    // Track changes is read after unprotecting and switched off, so deleting the
                    // old table and inserting the new one are not recorded as revisions.
                    wasTrackingChanges = DocumentTrackChanges;

                    if (wasTrackingChanges)
                    {
                        DocumentTrackChanges = false;
                    }

                    // Hidden bookmarks are part of the Bookmarks collection only while ShowHidden
                    // is true, so it is turned on before the block bookmark is looked up.
                    if (!showHidden)
                        theDocument.Bookmarks.ShowHidden = true;

                    // MyBlockId must parse as a Guid. If it does not, the constructor throws a
                    // FormatException, which the catch below turns into errorInfo.
                    Guid myId = new Guid(destinationWordLink.MyBlockId);
                    string myBookmarkName = ConvertGuidToBookmarkId(myId);
                    Microsoft.Office.Interop.Word.Table oldTable = GetWordTableFromChild(myBookmarkName);
                    
                    //Valid bookmark but the Table doesn't exist, Eg: When the Block is a Cell
                    if (oldTable == null && GetBookmark(myBookmarkName) == null)
                    {
                        // The localized message reaches the caller through the catch block as
                        // errorInfo.ExceptionMsg.
                        throw new NullReferenceException(StringResourceUtility.GetString("Briterel.Crossfire.WordDesigner.WordDesignDocument.DisplayRefreshedExcelLinkData.BookmarkMissingMessage"));
                    }
                    
                    // The row alignment is saved before the old table is deleted so it can be
                    // copied onto the newly published table.
                    WdRowAlignment OldAlignment = oldTable.Rows.Alignment;

                    Microsoft.Office.Interop.Word.Range oldRange = oldTable.Range;
                    
                    //The table's content control must be preserved as well, save values
                    if (oldRange.ParentContentControl != null && VSTOController.TheMgr.IsOffice2010OrHigher)
                    {
                        // All arguments are passed by ref. When this sets bookmark, the finally
                        // block rebuilds the content control from the saved table id, section id,
                        // lock state and protection flag.
                        RemoveContentControl(ref wasProtected, ref tableId, ref tableSectionId, ref buttonIsLocked, ref bookmark, ref oldTable);
                    }
                    // Bookmarks that end at the old table's end are collected before deletion, so
                    // their end points can later be moved to the end of the new table.
                    List<string> OldBookmarkNames = GetTableEndingBookmarks(oldRange);

                    //select the table tag so we do not collide in bookmark collisions when we replace.
                    //we select area that we are going to replace with new publish so we need to 
                    //have aplce to put the new publish.
                    oldTable.Select();

                    // The new table should take on the keep with next and keep together attributes of the old table
                    int keepTogether = oldTable.Range.ParagraphFormat.KeepTogether;
                    // Both keep attributes are read here because the table, and its formatting
                    // with it, is about to be deleted.
                    int keepWithNext = oldTable.Range.ParagraphFormat.KeepWithNext;

                    //delete the old table and insert new table in its place.
                    //Table not publishing duplicate instead of replacing
                    Microsoft.Office.Interop.Word.Range newRange = oldTable.Range;
                    // The range is taken before Delete. Its text is then cleared and the range
                    // selected, so the publish step writes at that spot through the application
                    // Selection.
                    oldTable.Delete();
                    newRange.Text = string.Empty;
                    newRange.Select();

                    // ExcelLinkWordPublish works on the live Selection, so the Select call just
                    // before this sets where the new table lands.
                    Microsoft.Office.Interop.Word.Selection newSelection = this.theDocument.Application.Selection;

                    // The row and column id maps and the range name are passed on with the local
                    // Word file name read from the LinkUpdateInfo.
                    pub = new ExcelLinkWordPublish(newSelection, rowIds, colIds,
                        sourceExcelLinkDetail.MyRangeName, ((LinkUpdateInfo)lui).MyLocalWordFileName);
                    

                    // Bookmark rebinding and formatting are copied only when the converted content
                    // was applied. Otherwise result stays false, but the publish error check below
                    // still runs.
                    if (ApplyConvertedDocToCurrentDoc(pub))
                    {
                        string token;
                        // The method's return value comes from this rebinding of the block
                        // bookmark onto the new table.
                        result = TryReapplyWordBookmarkToTable(newDetailTable, pub.NewTable, false, out token);
                        if (result)
                        {
                            //update the dictionary with new table.
                            MyNoteblockInfo.DetailLevelBlocks[newDetailTable.BlockId] = newDetailTable;
                        }
                        
                        //reset the alignment to what is was with the old table
                        pub.NewTable.Rows.Alignment = OldAlignment;
                        //Row height needs adjustment since publish does not calculate row height correctly
                        pub.NewTable.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitWindow);

                        if (OldBookmarkNames != null && OldBookmarkNames.Count > 0)
                        {
                            // Each bookmark that ended at the old table is given the new table's
                            // end position.
                            ResetEndpointsOfBookmarks(pub.NewTable.Range.End, OldBookmarkNames);
                        }

                        pub.NewTable.Range.Select();
                        //The new table should take on the keep with next and keep together attributes of the old table
                        pub.NewTable.Range.ParagraphFormat.KeepWithNext = keepWithNext;
                        pub.NewTable.Range.ParagraphFormat.KeepTogether = keepTogether;
                    }

                    // A non-empty publish error is rethrown so the catch logs it and reports it.
                    // This also turns an earlier true result into false.
                    if (pub.ErrorMessage != string.Empty)
                        throw (new Exception(pub.ErrorMessage));
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, from a bad Guid to a publish error, ends here as
                // result false with errorInfo filled in.
                Logger.LogException(ex);
                result = false;
                errorInfo = new ErrorInfo();
                errorInfo.ExceptionMsg = ex.Message;
            }
            finally
            {
                // pub is non-null only once the old table has been deleted and the selection
                // moved. Collapsing then leaves an insertion point instead of the whole new table
                // selected.
                if (pub != null)
                {
                    Microsoft.Office.Interop.Word.Selection wds = theDocument.Application.Selection;
                    object missing = System.Type.Missing;
                    wds.Collapse(ref missing);
                }
                //to remove errors when converting
                theDocument.UndoClear();

                // bookmark is set only when RemoveContentControl ran, so the content control is
                // rebuilt only for tables that had one.
                if (bookmark != null)
                {
                    ReApplyContentControl(bookmark, tableId, tableSectionId, buttonIsLocked, wasProtected);
                }
                // wasTrackingChanges is true only if tracking was switched off above, so this sets
                // it back on.
                if (wasTrackingChanges)
                {
                    DocumentTrackChanges = wasTrackingChanges;
                }

                // Hidden bookmarks are switched off again only when they started off.
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = false;
                //Unprotect for the whole process and re-Protect after finishing
                if (wasProtected && !IsProtected())
                    Protect();
            }
            return result;
        }


        /// <summary>
        /// Does nothing when no document is attached.
        /// </summary>
        internal void SetFocus()
        {
            if (theDocument != null)
                theDocument.ActiveWindow.SetFocus();
        }

        /// <summary>
        /// Activate the region using a 'ScreenUpdating = false' pre-set
        /// </summary>
        /// <param name="blockKey"></param>
        public void ActivateRegion(DetailBlockKey blockKey)
        {
            // Screen updating is turned off only if it was on and turned back on only in that
            // case. A caller that already disabled it keeps it disabled.
            bool isScreenUpdating = ScreenUpdating;
            try
            {
                if (isScreenUpdating)
                {
                    ScreenUpdating = false;
                }

                // A null range, from an empty block id or a region that cannot be found, means
                // nothing is scrolled or selected.
                Microsoft.Office.Interop.Word.Range region = GetRegionRange(blockKey);

                if (region != null)
                {
                    Microsoft.Office.Interop.Word.Window activeWin = region.Document.ActiveWindow;
                    Microsoft.Office.Interop.Word.Range range = region;
                    object toStart = true;
                    // Passing true scrolls so that the start of the range is visible. The range is
                    // then selected and the Word window activated.
                    activeWin.ScrollIntoView(range, ref toStart);
                    region.Select();
                    theDocument.Application.Activate();
                }
            }
            finally
            {
                if (isScreenUpdating)
                {
                    ScreenUpdating = true;
                }
            }
        }

        /// <summary>
        /// The range is chosen in this order: null for an empty block id, the table range when a
        /// cell address is present, the paragraph bookmark, then the content-section control, and
        /// otherwise null. blockId must be a Guid string, because a FormatException is not caught
        /// here.
        /// </summary>
        protected Microsoft.Office.Interop.Word.Range GetRegionRange(DetailBlockKey blockKey)
        {
            string blockId = blockKey.DetailBlockId;
            //Blank Region Id, TOC
            if (string.IsNullOrEmpty(blockId))
            {
                return null;
            }

            //Table
            if (!blockKey.DetailCellAddress.IsEmpty)
            {
                return GetTableRange(blockKey);
            }
            //Paragraph
            string bookmarkId = ConvertGuidToBookmarkId(new Guid(blockId));
            // Paragraph regions are found first by the bookmark named from the block Guid.
            Microsoft.Office.Interop.Word.Bookmark bookmark = GetBookmark(bookmarkId);

            //this is a section in a new doc.
            if (bookmark == null)
            {
                //in some documents, such as cover pages, we do not any longer
                //use bookmarks for the content sections.  They are changed to
                //native Word Content Controls where the title of the content
                //control (and not the tag) is the section id and the tag is
                //a string that has the UID surry with the words "ContentSection"
                //separated by the standard delimiter (::)
                //varify this and get ref to range for activation.
                string contentControlId = ConvertGuidToContentControlId(new Guid(blockId));
                // When there is no bookmark, the same Guid is converted to a content-control id
                // and the content section is looked up by that id.
                Microsoft.Office.Interop.Word.ContentControl contentControl = GetContentSectionControl(contentControlId);
                if (contentControl == null)
                {
                    //this happens when nothing was selected, or
                    //when there is no theDocument open
                    return null;
                }

                return contentControl.Range;
            }
            else
            {
                return bookmark.Range;
            }
        }

        /// <summary>
        /// The array is only checked for being non-empty. The tagging dialog applies the markup on
        /// its own when it is showing.
        /// </summary>
        public void ApplyMarkupToActiveRegion(NuggetFolioCache[] nfcArray)
        {
            //test if tagging window is shown
            if (nfcArray == null || nfcArray.Length == 0)
            { 
                return;
            }
            
            DialogsClient dialog = GetCurrentDialogsClient();

            // Nothing is applied when the tagging paragraph is not showing, but the undo history
            // is still cleared below.
            if (dialog.IsShowingTaggingParagraph)
            {
                dialog.TaggingParagraph.ApplyMarkupToActiveRegion();
            }
            //this comes from an expansion, so the undo history should be cleared
            theDocument.UndoClear();
        }
        /// <summary>
        /// Returns null when the table id is not a block, when the block is not a DetailTable, or
        /// when the cell has no cache.
        /// </summary>
        public DocumentNuggetFolioCache GetCellLevelMarkup(string tableId, string cellId)
        {
            DocumentNuggetFolioCache cache = null;
            if (MyNoteblockInfo.DetailLevelBlocks.ContainsKey(tableId))
            {
                DetailTable dt = MyNoteblockInfo.DetailLevelBlocks[tableId] as DetailTable;
                if (dt != null)
                {
                    dt.TryGetNuggetFolioCache(cellId, out cache);
                }
            }
            return cache;
        }
        /// <summary>
        /// Create an OrphanedItem out of the given markup item 
        /// </summary>
        /// <param name="nfc">Markup item to orphan</param>
        /// <param name="blockId">Block Id for this markup item (will be a table or RowColumn item)</param>
        /// <param name="contentSections">List of Content Section from the Noteblock</param>
        /// <returns></returns>
        public OrphanedItem BuildOrphanedItem(DocumentNuggetFolioCache nfc, string blockId,
            List<ContentSection> contentSections)
        {
            // The item always carries the given cache. A section name is set only when the block's
            // parent section is found in contentSections.
            OrphanedItem item = new OrphanedItem();
            string containingSectionId = string.Empty;

            item.MyNuggetFolioCache = nfc;
            // blockId must be a Guid string. An empty parent section id skips the section lookup.
            string parentSectionId = GetParentSectionId(new Guid(blockId));
            if (parentSectionId != string.Empty)
            {
                ContentSection sec = contentSections.GetSectionById(new Guid(parentSectionId)); 
                if (sec != null)
                {
                    item.SectionName = sec.Name;
                    // SectionId in the key is the containing section. It stays empty
                    // when no section was found.
                    containingSectionId = parentSectionId;
                }
            }
            item.OrphanedDate = DateTime.Now;
            item.OrphaningUser = SessionManager.SessionMgr.TheMgr.CurrentUser.UserName;

            // When the markup has no bookmark, OriginalStartPosition keeps its default value.
            Microsoft.Office.Interop.Word.Bookmark bookmark = GetBookmark(ConvertGuidToBookmarkId(nfc.Id));
            if (bookmark != null)
            {
                item.OriginalStartPosition = bookmark.Start;
            }

            // The cell address comes from the cache's Row and Column. SectionId stays empty when
            // no containing section was found.
            DetailBlockKey detailBlockKey = new DetailBlockKey
            {
                NoteblockId = NoteblockInfo.Id,
                DetailBlockId = blockId,
                DetailCellAddress = new CellAddress(nfc.Row, nfc.Column),
                SectionId = containingSectionId
            };
            // Every region key built in this file uses the sheet name "Document".
            item.OriginalRegion = new RegionKey {SheetName = "Document", MyBlockKey = detailBlockKey};
            return item;
        }
        /// <summary>
        /// Figures out all the Markup (Tags and highlights) that will be orphaned if this section is removed
        /// </summary>
        /// <param name="oContentSections"></param>
        /// <param name="selectedRange">Can be null</param>
        /// <returns></returns>
        public List<OrphanedItem> GetAllMarkupThatWillBeOrphanedInSelection(List<ContentSection> oContentSections, Microsoft.Office.Interop.Word.Range selectedRange)
        {
            // When oContentSections is non-null the range is ignored and the sections decide which
            // bookmarks are scanned. alreadyAdded is a linear list that keeps a cache reached
            // through both a table and one of its cells from being listed twice.
            List<OrphanedItem> allToOrphan = new List<OrphanedItem>();
            //Discover orphaned nuggets affected by removal of charts/tables
            List<BookMarkSectionInformation> selectedSectionAndBlockIds = oContentSections != null
                ? GetSelectedSectionAndBlockIds(oContentSections)
                : GetSelectedSectionAndBlockIds(selectedRange);
            // Entries are compared with List.Contains, so duplicates are detected by the cache
            // type's Equals.
            List<DocumentNuggetFolioCache> alreadyAdded = new List<DocumentNuggetFolioCache>();
            foreach (BookMarkSectionInformation info in selectedSectionAndBlockIds)
            {
                // A bookmark id found as a key is a whole table or paragraph block. Any other id
                // is treated as a marked cell inside a table.
                if (this.MyNoteblockInfo.DetailLevelBlocks.ContainsKey(info.BookmarkGuid))
                {
                    //paragraph or table with the whole thing marked
                    DetailTable dt = MyNoteblockInfo.DetailLevelBlocks[info.BookmarkGuid] as DetailTable;
                    //Handle Tables differently than Paragraphs
                    if (dt != null)
                    {
                        //Table
                        if (!alreadyAdded.Contains(dt.MyNuggetFolioCache))
                        {
                            //Table level tag
                            OrphanedItem item = new OrphanedItem();
                            // The table-level item uses CellAddress.Empty, while the cell items
                            // below carry their own row and column.
                            item.MyNuggetFolioCache = dt.MyNuggetFolioCache;
                            item.SectionName = info.SectionName;
                            item.OrphanedDate = DateTime.Now;
                            item.OrphaningUser = SessionManager.SessionMgr.TheMgr.CurrentUser.UserName;
                            // The table-level item takes its position from the section bookmark
                            // information.
                            item.OriginalStartPosition = info.BookMarkStartPos;
                            DetailBlockKey detailBlockKey = new DetailBlockKey
                            {
                                NoteblockId = NoteblockInfo.Id,
                                DetailBlockId = dt.BlockId,
                                DetailCellAddress = CellAddress.Empty,
                                SectionId = info.SectionId
                            };
                            item.OriginalRegion = new RegionKey { SheetName = "Document", MyBlockKey = detailBlockKey };
                            allToOrphan.Add(item);
                            alreadyAdded.Add(dt.MyNuggetFolioCache);
                            //Cell tags
                            foreach (DocumentNuggetFolioCache nfc in dt.AllNFCs)
                            {
                                // Cell caches already listed, for example through an earlier
                                // bookmark of the same table, are skipped.
                                if (!alreadyAdded.Contains(nfc))
                                {
                                    OrphanedItem cellItem = new OrphanedItem();
                                    cellItem.MyNuggetFolioCache = nfc;
                                    cellItem.SectionName = info.SectionName;
                                    cellItem.OrphanedDate = DateTime.Now;
                                    cellItem.OrphaningUser = SessionManager.SessionMgr.TheMgr.CurrentUser.UserName;
                                    // A cell's position comes from its own bookmark when there is
                                    // one.
                                    Microsoft.Office.Interop.Word.Bookmark bookmark = GetBookmark(ConvertGuidToBookmarkId(nfc.Id));
                                    if (bookmark != null)
                                    {
                                        cellItem.OriginalStartPosition = bookmark.Start;
                                    }
                                    else
                                    {
                                        // Without a cell bookmark the position is one past the
                                        // table's start, so a table at 120 gives its cells 121.
                                        cellItem.OriginalStartPosition = info.BookMarkStartPos + 1;
                                    }

                                    DetailBlockKey bkKey = new DetailBlockKey
                                    {
                                        NoteblockId = NoteblockInfo.Id,
                                        DetailBlockId = dt.BlockId,
                                        DetailCellAddress = new CellAddress(nfc.Row, nfc.Column),
                                        SectionId = info.SectionId
                                    };
                                    cellItem.OriginalRegion = new RegionKey { SheetName = "Document", MyBlockKey = bkKey };

                                    allToOrphan.Add(cellItem);
                                    alreadyAdded.Add(nfc);
                                }
                            }
                        }
                    }
                    else
                    {
                        DocumentNuggetFolioCache nfc = null;
                        // The stored block value may be null, in which case nfc stays null and no
                        // item is added.
                        if (this.MyNoteblockInfo.DetailLevelBlocks[info.BookmarkGuid] != null)
                        {
                            nfc = this.MyNoteblockInfo.DetailLevelBlocks[info.BookmarkGuid].MyNuggetFolioCache;
                        }
                        // Paragraphs whose cache equals the type's default value, or whose cache
                        // is already listed, add nothing.
                        if (nfc != default(DocumentNuggetFolioCache) && !alreadyAdded.Contains(nfc))
                        {
                            //paragraph
                            OrphanedItem item = new OrphanedItem();
                            item.MyNuggetFolioCache = nfc;
                            item.SectionName = info.SectionName;
                            item.OriginalStartPosition = info.BookMarkStartPos;
                            item.OrphanedDate = DateTime.Now;
                            item.OrphaningUser = SessionManager.SessionMgr.TheMgr.CurrentUser.UserName;
                            // No cell address is set, so a paragraph key keeps DetailBlockKey's
                            // default cell address.
                            DetailBlockKey bkKey = new DetailBlockKey
                            {
                                NoteblockId = NoteblockInfo.Id,
                                DetailBlockId = info.BookmarkGuid,
                                SectionId = info.SectionId
                            };
                            item.OriginalRegion = new RegionKey { SheetName = "Document", MyBlockKey = bkKey };
                            allToOrphan.Add(item);
                            alreadyAdded.Add(nfc);
                        }
                    }
                }
                else
                {
                    //tables with a markedup cell
                    DetailTable table = GetDetailTableFromChild(info.BookmarkGuid);
                    // The containing table is found from the child bookmark id. A null result adds
                    // nothing for this bookmark.
                    if (table != null)
                    {
                        //find the cell that is marked up.
                        foreach (DocumentNuggetFolioCache nfc in table.AllNFCs)
                        {
                            //mark up is in this cell
                            if (info.BookmarkGuid == nfc.Id.ToString() && !alreadyAdded.Contains(nfc))
                            {
                                OrphanedItem cellItem = new OrphanedItem();
                                cellItem.MyNuggetFolioCache = nfc;
                                cellItem.SectionName = info.SectionName;
                                cellItem.OrphanedDate = DateTime.Now;
                                cellItem.OriginalStartPosition = info.BookMarkStartPos;
                                cellItem.OrphaningUser = SessionManager.SessionMgr.TheMgr.CurrentUser.UserName;

                                DetailBlockKey bkKey = new DetailBlockKey
                                {
                                    NoteblockId = NoteblockInfo.Id,
                                    DetailBlockId = table.BlockId,
                                    DetailCellAddress = new CellAddress(nfc.Row, nfc.Column),
                                    SectionId = info.SectionId
                                };
                                cellItem.OriginalRegion = new RegionKey { SheetName = "Document", MyBlockKey = bkKey };
                                allToOrphan.Add(cellItem);
                                alreadyAdded.Add(nfc);
                            }
                        }
                    }
                }
            }
            return allToOrphan;
        }
        /// <summary>
        /// Get the range of the content control holding the given content section, or of its
        /// bookmark when the section is kept as one; null when neither is found.
        /// </summary>
        /// <param name="myContentSection"></param>
        public Microsoft.Office.Interop.Word.Range GetRangeOfContentSection(ContentSection myContentSection)
        {
            // A null section returns null before any lookup.
            if (myContentSection == null)
            {
                return null;
            }
            // The content control is tried first. The bookmark named from the same RecId is the
            // fallback.
            Microsoft.Office.Interop.Word.ContentControl contentControl =
                GetContentSectionControl(ConvertGuidToContentControlId(myContentSection.RecId));
            if (contentControl == null)
            {
                // Sections in older documents are kept as bookmarks and not as content controls.
                Microsoft.Office.Interop.Word.Bookmark bookmark = GetBookmark(ConvertGuidToBookmarkId(myContentSection.RecId));
                return bookmark == null ? null : bookmark.Range;
            }
            return contentControl.Range;

        }
        public NoteblockInfo GetNoteblockInfo()
        {
            return MyNoteblockInfo;
        }
        /// <summary>
        /// Returns null when the id is not a block or the block is not a DetailParagraph.
        /// </summary>
        public DocumentNuggetFolioCache GetParagraphLevelMarkup(string blockId)
        {
            DetailParagraph dp = null;
            if (MyNoteblockInfo.DetailLevelBlocks.ContainsKey(blockId))
            {
                dp = MyNoteblockInfo.DetailLevelBlocks[blockId] as DetailParagraph;
            }
            if (dp == null)
            {
                return null;
            }
            return dp.MyNuggetFolioCache;
        }
        /// <summary>
        /// Get list of markup items from current range
        /// </summary>
        /// <returns></returns>
        public List<string> GetOrderedMarkupIds()
        {
            // Missing start and end give a range over the whole document body.
            Microsoft.Office.Interop.Word.Range myRange = theDocument.Range(Type.Missing, Type.Missing);
            return GetOrderedMarkupIdsFromRange(myRange, true);
        }
        /// <summary>
        /// Get list of markup items from the given section
        /// </summary>
        /// <param name="sectionID"></param>
        /// <returns></returns>
        public List<string> GetOrderedMarkupIdsFromSection(string sectionID)
        {
            // Forwards to the overload with the flag set to true.
            return GetOrderedMarkupIdsFromSection(sectionID, true);
        }

        /// <summary>
        /// Turn on optimizations that will greatly increase performance of automation 
        /// </summary>
        public void ExecuteWithAutomationPerformanceOptimization(Action action)
        {
            // A null action throws before any setting changes. The finally block makes sure each
            // TurnOn is matched by exactly one TurnOff, even when the action throws. Nested calls
            // are supported because only the outermost entry on the stack changes and restores
            // settings.
            if(action == null)
            {
                throw new ArgumentNullException("action");
            }
            TurnOnAutomationPerformanceOptimization();
            try
            {
                action.Invoke();
            }
            finally
            {
                TurnOffAutomationPerformanceOptimization();
            }
        }

        /// <summary>
        /// Turn on optimizations that will greatly increase performance of automation 
        /// </summary>
        private void TurnOnAutomationPerformanceOptimization()
        {
            // The lock covers both the stack and the Word settings, so concurrent callers cannot
            // interleave their captures and restores.
            lock(optimizeAutomationInfoSyncLock)
            {
                // Changing document settings can mark the document as modified. Saved is set back
                // to true afterwards when it was true before, so these toggles alone leave no
                // unsaved changes.
                var wasDocSaved = theDocument.Saved;
                try
                {
                    var oai = new OptimizeAutomationInfo();
                    // Only a caller with no active general entry records and turns off the
                    // settings. For example, the first call pushes an entry with this flag true,
                    // and a nested call then pushes one with it false that restores nothing.
                    if (!optimizeAutomationInfoStack.Any(w => w.GeneralPurposeOptimizationsActivated))
                    {
                        oai.GeneralPurposeOptimizationsActivated = true;
                        // Visible is recorded but not changed here. TurnOff still writes it back
                        // if it differs at restore time.
                        oai.ApplicationVisible = theDocument.Application.Visible;
                        oai.Pagination = theDocument.Application.Options.Pagination;

                        if (oai.Pagination)
                        {
                            theDocument.Application.Options.Pagination = false;
                        }

                        oai.ScreenUpdating = this.ScreenUpdating;
                        if (oai.ScreenUpdating)
                        {
                            this.ScreenUpdating = false;
                        }

                        oai.CheckLanguage = theDocument.Application.CheckLanguage;
                        if (oai.CheckLanguage)
                        {
                            theDocument.Application.CheckLanguage = false;
                        }

                        oai.AutoCorrectCapsLock = theDocument.Application.AutoCorrect.CorrectCapsLock;
                        if (oai.AutoCorrectCapsLock)
                        {
                            theDocument.Application.AutoCorrect.CorrectCapsLock = false;
                        }

                        oai.AutoCorrectDays = theDocument.Application.AutoCorrect.CorrectDays;
                        if (oai.AutoCorrectDays)
                        {
                            theDocument.Application.AutoCorrect.CorrectDays = false;
                        }

                        oai.AutoCorrectHangul = theDocument.Application.AutoCorrect.CorrectHangulAndAlphabet;
                        if (oai.AutoCorrectHangul)
                        {
                            theDocument.Application.AutoCorrect.CorrectHangulAndAlphabet = false;
                        }

                        oai.AutoCorrectInitialCaps = theDocument.Application.AutoCorrect.CorrectInitialCaps;
                        if (oai.AutoCorrectInitialCaps)
                        {
                            theDocument.Application.AutoCorrect.CorrectInitialCaps = false;
                        }

                        oai.AutoCorrectKeyboard = theDocument.Application.AutoCorrect.CorrectKeyboardSetting;
                        if (oai.AutoCorrectKeyboard)
                        {
                            theDocument.Application.AutoCorrect.CorrectKeyboardSetting = false;
                        }

                        oai.AutoCorrectSentanceCaps = theDocument.Application.AutoCorrect.CorrectSentenceCaps;
                        if (oai.AutoCorrectSentanceCaps)
                        {
                            theDocument.Application.AutoCorrect.CorrectSentenceCaps = false;
                        }

                        oai.AutoCorrectTableCells = theDocument.Application.AutoCorrect.CorrectTableCells;
                        if (oai.AutoCorrectTableCells)
                        {
                            theDocument.Application.AutoCorrect.CorrectTableCells = false;
                        }

                        // This setting works the other way round from the rest: hidden bookmarks
                        // are turned on, and the original false value is kept to switch them off
                        // later.
                        oai.BookmarksShowHidden = theDocument.Bookmarks.ShowHidden;
                        if (!oai.BookmarksShowHidden)
                        {
                            theDocument.Bookmarks.ShowHidden = true;
                        }

                        oai.CheckSpellingAsYouType = theDocument.Application.Options.CheckSpellingAsYouType;
                        if (oai.CheckSpellingAsYouType)
                        {
                            theDocument.Application.Options.CheckSpellingAsYouType = false;
                        }

                        oai.CheckGrammarAsYouType = theDocument.Application.Options.CheckGrammarAsYouType;
                        if (oai.CheckGrammarAsYouType)
                        {
                            theDocument.Application.Options.CheckGrammarAsYouType = false;
                        }
                    }

                    // Track changes has its own flag, so it is captured independently of the
                    // general optimizations and again only by the outermost caller.
                    if (!optimizeAutomationInfoStack.Any(w => w.TurnOffTrackChangesActivated))
                    {
                        oai.TurnOffTrackChangesActivated = true;
                        // The revisions view, mode and display are recorded even though only
                        // TrackRevisions is changed. TurnOff restores all four.
                        oai.RevisionsView = DocumentRevisionsView;
                        oai.RevisionsMode = DocumentRevisionsMode;
                        oai.ShowRevisionsAndComments = DocumentShowRevisionsAndComments;
                        oai.TrackRevisions = DocumentTrackChanges;

                        if (DocumentTrackChanges)
                        {
                            DocumentTrackChanges = false;
                        }
                    }

                    // An entry is pushed even when both flags are false, so every TurnOn gives
                    // exactly one entry for TurnOff to pop.
                    optimizeAutomationInfoStack.Push(oai);
                }
                catch(Exception e)
                {
                    // Errors are not rethrown. The handler makes Word visible, hides hidden
                    // bookmarks and logs, and the action still runs.
                    ProcessAutomationPerformanceOptimizationError(e);
                }
                finally
                {
                    if(wasDocSaved)
                    {
                        theDocument.Saved = wasDocSaved;
                    }
                }
            }
        }
        /// <summary>
        /// Turn off optimizations to restore document to normal editing mode
        /// </summary>
        private void TurnOffAutomationPerformanceOptimization()
        {
            // Uses the same lock as TurnOn, so a restore cannot overlap a capture.
            lock(optimizeAutomationInfoSyncLock)
            {
                // Same Saved handling as in TurnOn, so restoring settings does not leave the
                // document flagged as modified.
                var wasDocSaved = theDocument.Saved;
                try
                {
                    // The entry popped is the last one pushed. Nested entries have both flags
                    // false and change nothing, so only the outermost pop restores Word.
                    OptimizeAutomationInfo oai = optimizeAutomationInfoStack.Pop();
                    if (oai != null)
                    {
                        if (oai.GeneralPurposeOptimizationsActivated)
                        {
                            // Each setting is written only when it differs from the recorded
                            // value, which skips needless writes through interop.
                            if (ScreenUpdating != oai.ScreenUpdating)
                            {
                                ScreenUpdating = oai.ScreenUpdating;
                            }

                            if (theDocument.Application.Options.Pagination != oai.Pagination)
                            {
                                theDocument.Application.Options.Pagination = oai.Pagination;
                            }

                            if (theDocument.Application.CheckLanguage != oai.CheckLanguage)
                            {
                                theDocument.Application.CheckLanguage = oai.CheckLanguage;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectCapsLock != oai.AutoCorrectCapsLock)
                            {
                                theDocument.Application.AutoCorrect.CorrectCapsLock = oai.AutoCorrectCapsLock;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectDays != oai.AutoCorrectDays)
                            {
                                theDocument.Application.AutoCorrect.CorrectDays = oai.AutoCorrectDays;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectHangulAndAlphabet !=
                                oai.AutoCorrectHangul)
                            {
                                theDocument.Application.AutoCorrect.CorrectHangulAndAlphabet = oai.AutoCorrectHangul;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectInitialCaps != oai.AutoCorrectInitialCaps)
                            {
                                theDocument.Application.AutoCorrect.CorrectInitialCaps = oai.AutoCorrectInitialCaps;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectKeyboardSetting !=
                                oai.AutoCorrectKeyboard)
                            {
                                theDocument.Application.AutoCorrect.CorrectKeyboardSetting = oai.AutoCorrectKeyboard;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectSentenceCaps !=
                                oai.AutoCorrectSentanceCaps)
                            {
                                theDocument.Application.AutoCorrect.CorrectSentenceCaps = oai.AutoCorrectSentanceCaps;
                            }

                            if (theDocument.Application.AutoCorrect.CorrectTableCells != oai.AutoCorrectTableCells)
                            {
                                theDocument.Application.AutoCorrect.CorrectTableCells = oai.AutoCorrectTableCells;
                            }

                            // Visible is restored here even though TurnOn never changed it, so any
                            // change made during the action is undone.
                            if (theDocument.Application.Visible != oai.ApplicationVisible)
                            {
                                theDocument.Application.Visible = oai.ApplicationVisible;
                            }

                            // Hidden-bookmark display goes back to the value recorded by the
                            // outermost TurnOn.
                            if (theDocument.Bookmarks.ShowHidden != oai.BookmarksShowHidden)
                            {
                                theDocument.Bookmarks.ShowHidden = oai.BookmarksShowHidden;
                            }

                            if (theDocument.Application.Options.CheckSpellingAsYouType != oai.CheckSpellingAsYouType)
                            {
                                theDocument.Application.Options.CheckSpellingAsYouType = oai.CheckSpellingAsYouType;
                            }

                            if (theDocument.Application.Options.CheckGrammarAsYouType != oai.CheckGrammarAsYouType)
                            {
                                theDocument.Application.Options.CheckGrammarAsYouType = oai.CheckGrammarAsYouType;
                            }
                        }

                        // Revision view, mode and display are restored along with TrackRevisions,
                        // undoing any change made during the action.
                        if (oai.TurnOffTrackChangesActivated)
                        {
                            if (DocumentTrackChanges != oai.TrackRevisions)
                            {
                                DocumentTrackChanges = oai.TrackRevisions;
                            }

                            if (DocumentRevisionsView != oai.RevisionsView)
                            {
                                DocumentRevisionsView = oai.RevisionsView;
                            }

                            if (DocumentRevisionsMode != oai.RevisionsMode)
                            {
                                DocumentRevisionsMode = oai.RevisionsMode;
                            }

                            if (DocumentShowRevisionsAndComments != oai.ShowRevisionsAndComments)
                            {
                                DocumentShowRevisionsAndComments = oai.ShowRevisionsAndComments;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // Restore failures go to the same handler and are not rethrown, so the
                    // caller's finally block finishes normally.
                    ProcessAutomationPerformanceOptimizationError(e);
                }
                finally
                {
                    if(wasDocSaved)
                    {
                        theDocument.Saved = wasDocSaved;
                    }
                }
            }
        }
        /// <summary>
        /// Undo our auto performance optimizations when an exception
        /// has been detected
        /// </summary>
        /// <param name="exception"></param>
        private void ProcessAutomationPerformanceOptimizationError(Exception exception)
        {
            // The problem we want to solve here is what if we have encountered
            // and exception? In that case, our optimizations have not been
            // undone, and we want the document left in an apparent valid state
            if (!theDocument.Application.Visible)
            {
                // Word is forced visible whatever value was recorded, so an error never leaves the
                // application hidden.
                theDocument.Application.Visible = true;
            }

            if (theDocument.Bookmarks.ShowHidden)
            {
                // Hidden bookmarks are switched off whatever value was recorded, unlike the
                // recorded restore in TurnOff.
                theDocument.Bookmarks.ShowHidden = false;
            }

            Logger.LogException(exception);
        }
        public bool IsCursorInTable()
        {
            // Delegates to IsSelectionInTable.
            return IsSelectionInTable();
        }
        /// <summary>
        /// How to tell if some text is selected.
        /// Used for simple inplace replace.
        /// </summary>
        /// <returns>Boolean - true if any text is selected</returns>
        public bool IsTextSelected()
        {
            // Returns false for an insertion point or for a selection that is only whitespace,
            // such as "  \r". A null Text is treated as empty.
            bool returnValue = true;
            Microsoft.Office.Interop.Word.Selection theSel = theDocument.Application.Selection;

            if (theSel.Type == WdSelectionType.wdSelectionIP ||
                (theSel.Text ?? "").Trim() == string.Empty)
            {
                returnValue = false;
            }
            return returnValue;
        }
        /// <summary>
        /// Is the current selection a single point (just a mouse click in the document)rather than a block of highlighted text
        /// </summary>
        /// <returns></returns>
        public bool isSelectionASinglePoint()
        {
            // A selection whose start equals its end, such as a plain click, counts as a single
            // point. Any exception while reading the selection gives false.
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = theDocument.Application.Selection;
                if (sel.Start == sel.End)
                {
                    return true;
                }
                return false;

            }
            catch (System.Exception)
            {
                return false;
            }

        }

        public void RemoveMarkup(DetailBlockKey blockKey)
        {
            // Forwards with ignoreComments set to false.
            RemoveMarkup(blockKey, false);
        }
        /// <summary>
        /// Walk through the hierarchy, remove the markupId for the particular item
        /// </summary>
        /// <param name="blockKey"></param>
        /// <param name="ignoreComments">If true, do not remove comments or indicator comments and completely ignore active entities</param>
        public void RemoveMarkup(DetailBlockKey blockKey, bool ignoreComments)
        {
            // An unknown block id returns without change.
            if (!MyNoteblockInfo.DetailLevelBlocks.ContainsKey(blockKey.DetailBlockId))
            {
                return;
            }

            DetailBlock block = MyNoteblockInfo.DetailLevelBlocks[blockKey.DetailBlockId];

            DocumentNuggetFolioCache nfcCache = null;

            //This detail block does hold this markup
            //this should always be true, because otherwise we wouldn't have been called in the first place.
            if (block.TryGetNuggetFolioCache(blockKey, out nfcCache))
            {
                //See if this detail block still has some markup left
                if (!block.HasMarkup())
                {
                    //remove the whole thing if no more markup is left
                    MyNoteblockInfo.DetailLevelBlocks.Remove(blockKey.DetailBlockId);
                }
            }
        }

        /// <summary>
        /// Returns early for an unknown block id, the same as RemoveMarkup.
        /// </summary>
        internal void RemoveMarkupWithoutUpdatingContent(DetailBlockKey blockKey)
        {
            if (!MyNoteblockInfo.DetailLevelBlocks.ContainsKey(blockKey.DetailBlockId))
            {
                return;
            }

            DetailBlock block = MyNoteblockInfo.DetailLevelBlocks[blockKey.DetailBlockId];

            DocumentNuggetFolioCache nfcCache = null;

            // This detail block holds this markup
            // this should always be true, because otherwise we wouldn't have been called in the first place.
            if (block.TryGetNuggetFolioCache(blockKey, out nfcCache))
            {
                // The result of TryRemoveNuggetFolioCache is not checked. Once the cache is found,
                // the whole block is removed from DetailLevelBlocks whether or not other markup
                // remains on it.
                block.TryRemoveNuggetFolioCache(blockKey);
                MyNoteblockInfo.DetailLevelBlocks.Remove(blockKey.DetailBlockId);
            }
        }
    }
}
