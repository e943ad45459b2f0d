using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Briterel.Crossfire.WordDesigner.Extensions;
using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Bookmark and section-control lookups, section locks, review highlighting, the document's
    /// events and the insertion of a converted (linked) table.
    /// </summary>
    public partial class WordDesignDocument
    {
        #region Bookmarks and section controls

        /// <summary>
        /// The bookmark of the given name, or null. Markup bookmarks are hidden (their names start
        /// with an underscore), so hidden bookmarks are shown for the lookup.
        /// </summary>
        internal Word.Bookmark GetBookmark(string bookmarkId)
        {
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!showHidden)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }

                return !string.IsNullOrEmpty(bookmarkId) && theDocument.Bookmarks.Exists(bookmarkId) ? theDocument.Bookmarks[bookmarkId] : null;
            }
            finally
            {
                if (!showHidden)
                {
                    theDocument.Bookmarks.ShowHidden = false;
                }
            }
        }

        /// <summary>
        /// The innermost section control (tag with the content section prefix) around the range, or
        /// null when the range lies in no section.
        /// </summary>
        internal Word.ContentControl GetParentSectionControl(Word.Range range)
        {
            if (range == null)
            {
                return null;
            }

            int start = range.Start;
            int end = range.End;
            return SectionControls()
                .Where(c => c.Range.Start - 1 <= start && end <= c.Range.End + 1)
                .OrderBy(c => c.Range.End - c.Range.Start)
                .FirstOrDefault();
        }

        /// <summary>
        /// True when the range covers the whole of its parent section control.
        /// </summary>
        internal bool IsRangeSpanningEntireContentControl(Word.Range range)
        {
            Word.ContentControl control = GetParentSectionControl(range);
            return control != null && IsRangeSpanning(range, control);
        }

        /// <summary>
        /// The outermost section control that the range covers entirely, or null.
        /// </summary>
        internal Word.ContentControl GetSpanningContentControl(Word.Range range)
        {
            return SectionControls()
                .Where(c => IsRangeSpanning(range, c))
                .OrderByDescending(c => c.Range.End - c.Range.Start)
                .FirstOrDefault();
        }

        private IEnumerable<Word.ContentControl> SectionControls()
        {
            return theDocument.ContentControls.Cast<Word.ContentControl>()
                .Where(c => c.Tag != null && c.Tag.StartsWith(CONTENT_SECTION_PREFIX, StringComparison.Ordinal));
        }

        private static bool IsRangeSpanning(Word.Range range, Word.ContentControl control)
        {
            Word.Range controlRange = control.Range;
            return range.Start <= controlRange.Start && range.End >= controlRange.End;
        }

        /// <summary>
        /// Deletes the markup bookmarks inside a section control that stand for the whole section
        /// (level-1 tags), since the control itself now carries the section's markup.
        /// </summary>
        private void CleanUpNestedL1Bookmarks(Word.ContentControl control)
        {
            foreach (Word.Bookmark bookmark in control.Range.Bookmarks.Cast<Word.Bookmark>().ToList())
            {
                if (ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty && new WordMarkupLink(bookmark, control).BookmarkRepresentsL1Tag())
                {
                    bookmark.Delete();
                }
            }
        }

        #endregion

        #region Sections and locks

        /// <summary>
        /// The document's top window, which its task pane belongs to.
        /// </summary>
        public object TopWindow
        {
            get { return theDocument.ActiveWindow; }
        }

        /// <summary>
        /// Turns protection on: only the sections with an editor (the unlocked ones) stay editable.
        /// </summary>
        public void Protect()
        {
            if (theDocument != null && theDocument.ProtectionType == Word.WdProtectionType.wdNoProtection)
            {
                bool oldSaveState = theDocument.Saved;
                theDocument.Protect(Word.WdProtectionType.wdAllowOnlyReading, true);
                theDocument.ActiveWindow.View.ShadeEditableRanges = 0;
                if (oldSaveState)
                {
                    theDocument.Saved = true;
                }
            }
        }

        /// <summary>
        /// Records a section control's lock state; returns whether it changed.
        /// </summary>
        private bool SetControlLockStatus(Word.ContentControl control, bool lockContent)
        {
            bool current;
            if (controlLockStatuses.TryGetValue(control.ID, out current) && current == lockContent)
            {
                return false;
            }

            controlLockStatuses[control.ID] = lockContent;
            return true;
        }

        /// <summary>
        /// Is the selection in a locked section (or across sections)? The section's name and id
        /// are handed back.
        /// </summary>
        public bool IsSelectionPartOfLockedSection(out string sectionName, out string sectionId)
        {
            sectionName = string.Empty;
            sectionId = string.Empty;
            Word.ContentControl control = GetParentSectionControl(theDocument.Application.Selection.Range);
            if (control != null)
            {
                sectionName = control.Title;
                sectionId = ConvertContentControlIdToGuid(control.Tag).ToString();
            }

            if (CurrentSelectionSpansMultipleSections())
            {
                return true;
            }

            bool locked;
            return control != null && controlLockStatuses.TryGetValue(control.ID, out locked) && locked;
        }

        /// <summary>
        /// Is the selection in a section that another user has checked out? That user's email and
        /// name are handed back.
        /// </summary>
        private bool IsSelectionPartOfCheckedOutSection(List<ContentSection> oContentSections, out string checkedOutUserEmailAddress, out string checkedOutUserName)
        {
            checkedOutUserEmailAddress = string.Empty;
            checkedOutUserName = string.Empty;
            string sectionId = GetCurrentSelectionSectionId(oContentSections);
            Guid id;
            ContentSection section = Guid.TryParse(sectionId, out id) && id != Guid.Empty ? FindContentSection(oContentSections, id) : null;
            if (section == null || !section.IsLockedForEditByOtherUser(SessionMgr.TheMgr.CurrentUser.UserName))
            {
                return false;
            }

            checkedOutUserEmailAddress = section.CurrentActivityInfo.UserEmail;
            checkedOutUserName = section.CurrentActivityInfo.UserName;
            return true;
        }

        public string GetCurrentSelectionSectionId(List<ContentSection> oContentSections)
        {
            return GetParentSectionId(theDocument.Application.Selection.Range);
        }

        public string GetCurrentSelectionSectionName(List<ContentSection> oContentSections)
        {
            Guid id;
            ContentSection section = Guid.TryParse(GetCurrentSelectionSectionId(oContentSections), out id) && id != Guid.Empty
                ? FindContentSection(oContentSections, id)
                : null;
            return section?.Name ?? string.Empty;
        }

        /// <summary>
        /// Takes a section out of its parent's children and clears its parent id; the parent is
        /// handed back as the changed section.
        /// </summary>
        private void RemoveContentSectionAsAChild(List<ContentSection> oContentSections, ContentSection section, out List<ContentSection> removedChild)
        {
            removedChild = new List<ContentSection>();
            Guid parentId;
            ContentSection parent = Guid.TryParse(section.ParentId, out parentId) ? FindContentSection(oContentSections, parentId) : null;
            if (parent?.Children != null)
            {
                parent.Children.RemoveAll(child => child.RecId == section.RecId);
                removedChild.Add(parent);
            }

            section.ParentId = string.Empty;
        }

        /// <summary>
        /// Takes out the section controls around the given blocks (content controls slow automation
        /// down); each leaves a bookmark and an entry to put it back with ReApplyContentControl.
        /// </summary>
        public void RemoveContentControlsForPerformance(List<string> blockIds, out List<ReApplyContentControlInfo> removedCCs)
        {
            removedCCs = new List<ReApplyContentControlInfo>();
            foreach (string blockId in blockIds)
            {
                Word.Bookmark bookmark = GetBookmark(ConvertGuidStringToBookmarkId(blockId));
                if (bookmark == null || GetParentSectionControl(bookmark.Range) == null)
                {
                    continue;
                }

                bool origDocumentProtection = false;
                string tag = null;
                string title = null;
                bool hasLockStatus = false;
                Word.Bookmark tempBookMark = null;
                Word.Range range = bookmark.Range;
                RemoveContentControl(ref origDocumentProtection, ref tag, ref title, ref hasLockStatus, ref tempBookMark, ref range);
                removedCCs.Add(new ReApplyContentControlInfo
                {
                    BookMarkToConvertToContentControl = tag,
                    ContentName = title,
                    HasContentLockStatus = hasLockStatus
                });
            }
        }

        /// <summary>
        /// Takes out the section control around a table; the protection state is null when there
        /// was no control to take out.
        /// </summary>
        private void RemoveContentControl(out bool? origDocumentProtection, out string bookMarkToConvertToContentControl,
            out string contentName, out bool hasContentLockStatus, out Word.Bookmark tempBookMark, ref Word.Table table)
        {
            bool protection = false;
            bookMarkToConvertToContentControl = null;
            contentName = null;
            hasContentLockStatus = false;
            tempBookMark = null;
            RemoveContentControl(ref protection, ref bookMarkToConvertToContentControl, ref contentName, ref hasContentLockStatus, ref tempBookMark, ref table);
            origDocumentProtection = protection;
        }

        /// <summary>
        /// Puts back a section control taken out by RemoveContentControl; nothing when none was.
        /// </summary>
        private void ReApplyContentControl(Word.Bookmark tempBookMark, string bookMarkToConvertToContentControl, string contentName, bool hasContentLockStatus, bool? origDocumentProtection)
        {
            if (origDocumentProtection.HasValue && tempBookMark != null)
            {
                ReApplyContentControl(tempBookMark, bookMarkToConvertToContentControl, contentName, hasContentLockStatus, origDocumentProtection.Value);
            }
        }

        private void CreateEditorForSection(Word.ContentControl control)
        {
            CreateEditorForSection(control, GetControlEditor(control));
        }

        #endregion

        #region Editing helpers

        /// <summary>
        /// Sets the current selection to the value, keeping the style around it.
        /// </summary>
        internal void SetSelectionValue(string value)
        {
            SetSelectionValue(value, false);
        }

        /// <summary>
        /// Replaces the character before the cursor and leaves the cursor after it.
        /// </summary>
        internal bool ReplaceCharacterPreceedingCoursor(string newValue)
        {
            return ReplaceCharacterPreceedingCoursor(newValue, false);
        }

        /// <summary>
        /// The markup link of the table: a markup bookmark, within the search range, whose range
        /// starts the table (the bookmark of the hidden top row or of the whole table).
        /// </summary>
        protected WordMarkupLink GetTableMarkupLink(Word.Table table, Word.Range searchRange)
        {
            Word.Range tableRange = table.Range;
            foreach (Word.Bookmark bookmark in searchRange.Bookmarks)
            {
                Word.Range bookmarkRange = bookmark.Range;
                if (ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty
                    && bookmarkRange.Start <= tableRange.Start && bookmarkRange.End >= tableRange.Start
                    && bookmarkRange.End <= tableRange.End)
                {
                    return new WordMarkupLink(bookmark, GetParentSectionControl(bookmarkRange));
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts the converted document (the linked Excel range written as a Word table) at the
        /// publish selection; the callers tag the new table.
        /// </summary>
        private bool ApplyConvertedDocToCurrentDoc(ExcelLinkWordPublish pub)
        {
            try
            {
                string flatOpc;
                using (WordprocessingDocument converted = WordprocessingDocument.Open(pub.NewFileName, false))
                {
                    flatOpc = converted.ToFlatOpcString();
                }

                Word.Range insertRange = pub.Selection.Range;
                insertRange.InsertXML(flatOpc);
                if (insertRange.Tables.Count == 0)
                {
                    return false;
                }

                pub.NewTable = insertRange.Tables[1];
                return true;
            }
            catch (IOException e)
            {
                pub.ErrorMessage = e.Message;
                return false;
            }
        }

        #endregion

        #region Review highlighting

        public void ClearReviewHighlighting()
        {
            ClearReviewHighlighting(true);
        }

        /// <summary>
        /// Takes the review highlighting off: each highlighted range gets its original colour back
        /// (restoreOriginalFromCache), or no highlight.
        /// </summary>
        public void ClearReviewHighlighting(bool restoreOriginalFromCache)
        {
            foreach (HighlightingCacheInfo info in highlightInfo.RangeStyleCacheOriginal.Concat(highlightInfo.RangeStyleCacheTemp))
            {
                info.AlternateRange.HighlightColorIndex = restoreOriginalFromCache
                    ? info.RangeStyle.DynamicHighlightOrigColors.FirstOrDefault()
                    : Word.WdColorIndex.wdNoHighlight;
            }

            highlightInfo.RangeStyleCacheOriginal.Clear();
            highlightInfo.RangeStyleCacheTemp.Clear();
            highlightInfo.RangeStyleCacheUnmodifiedOriginal.Clear();
            CurrentHighlightTypes = Jalvono.MAX.Crossfire.Data.Document.HighlightTypes.None;
        }

        /// <summary>
        /// Highlights the ranges of the regions' blocks, remembering each one's original colour.
        /// </summary>
        public HighlightStage ApplyReviewHighlighting(List<TemplateRegion> regions)
        {
            HighlightStage stage = HighlightStage.HighlightStageCompleted;
            foreach (SelectionInfo selection in regions.Where(r => r.MyRegions != null).SelectMany(r => r.MyRegions))
            {
                DetailBlockKey blockKey = selection.TheRegion.MyBlockKey == null ? null : new DetailBlockKey(selection.TheRegion.MyBlockKey);
                Word.Range range = blockKey == null ? null : GetRegionRange(blockKey);
                if (range == null)
                {
                    stage = HighlightStage.HighlightStageApplyingHighlighting;
                    continue;
                }

                var info = new HighlightingCacheInfo { DetailBlockKey = blockKey, RangeStyle = new RangeStyle(range.HighlightColorIndex), AlternateRange = range };
                highlightInfo.RangeStyleCacheOriginal.Add(info);
                highlightInfo.RangeStyleCacheUnmodifiedOriginal.Add(info);
                range.HighlightColorIndex = HIGHLIGHT_ON;
            }

            return stage;
        }

        /// <summary>
        /// Takes the highlighting off for a while (printing), keeping it to be restored.
        /// </summary>
        public void HideReviewHighlighting()
        {
            foreach (HighlightingCacheInfo info in highlightInfo.RangeStyleCacheOriginal)
            {
                info.AlternateRange.HighlightColorIndex = info.RangeStyle.DynamicHighlightOrigColors.FirstOrDefault();
                highlightInfo.RangeStyleCacheTemp.Add(info);
            }

            highlightInfo.RangeStyleCacheOriginal.Clear();
        }

        public void RestoreReviewHighlighting()
        {
            foreach (HighlightingCacheInfo info in highlightInfo.RangeStyleCacheTemp)
            {
                info.AlternateRange.HighlightColorIndex = HIGHLIGHT_ON;
                highlightInfo.RangeStyleCacheOriginal.Add(info);
            }

            highlightInfo.RangeStyleCacheTemp.Clear();
        }

        #endregion

        #region Document events

        private void WireupDocumentEvents()
        {
            vstoDocument.CloseEvent += DocumentCloseEvent;
            vstoDocument.ContentControlAfterAdd += vstoDocument_ContentControlAfterAdd;
        }

        private void UnwireDocumentEvents()
        {
            vstoDocument.CloseEvent -= DocumentCloseEvent;
            vstoDocument.ContentControlAfterAdd -= vstoDocument_ContentControlAfterAdd;
        }

        #endregion
    }
}
