/*
 * Maps Word ranges and selections onto the tagging model, in which markup is held as bookmarks and
 * section content controls whose names and tags convert to Guids, and registered blocks are looked
 * up in MyNoteblockInfo.DetailLevelBlocks. GetParentMarkupLink decides which bookmark or section
 * control owns a range, and the smart-select and selection-validation paths use it to widen or
 * correct the user's selection. The table helpers convert between cell ranges and CellAddress
 * values while allowing for merged cells, and ApplyTableTaggingData uses them to re-create missing
 * cell bookmarks from the model. Most bookmark scans switch Bookmarks.ShowHidden on and restore it
 * in a finally block, and editing paths finish with UndoClear so tagging edits do not fill the
 * undo buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Crossfire.Managers;
using Briterel.Crossfire.WordDesigner.Extensions;
using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary> Represents MAX Document with an implementation for MAX4Word</summary>
    public partial class WordDesignDocument : Briterel.Crossfire.VSTOCommon.Interfaces.IDesignDocument, Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces.INoteTagger
    {
        #region Utility methods
        /// <summary>
        /// Resolves a range inside a table to a CellAddress. A range over several cells is accepted
        /// only when they share one row, and then gets a whole-row address; cells in different rows
        /// give CellAddress.Empty. A single-cell range is found by walking the cells in order, and
        /// the merge flags choose between Word's plain indexes and the
        /// TaggingRowIndex/TaggingColumnIndex extensions.
        /// </summary>
        protected CellAddress GetRangeCellAddressMergedCells(Word.Range range, Word.Table table, bool hasVerticallyMergedCells, bool hasHorizontallyMergedCells)
        {
            // The walk starts at the top-left cell and follows Cell.Next, which returns null after
            // the last cell and ends the loop.
            Word.Cell textBoxCell = table.Cell(1, 1);

            //Try to handle ranges that cover more than one cell
            if (range.Cells.Count > 1)
            {
                // Compares the first and last cells of the range. Cells (2,1) to (2,3) share row 2
                // and give a row address, while (2,1) to (3,1) give Empty.
                return range.Cells[1].RowIndex == range.Cells[range.Cells.Count].RowIndex
                    ? GetRangeRowAddress(range, table, hasVerticallyMergedCells, hasHorizontallyMergedCells)
                    : CellAddress.Empty;
            }

            while (textBoxCell != null)
            {
                if (range.InRange(textBoxCell.Range))
                {
                    // When both kinds of merge are present, both coordinates come from the tagging
                    // index extensions.
                    if (hasHorizontallyMergedCells && hasVerticallyMergedCells)
                    {
                        return new CellAddress(textBoxCell.TaggingRowIndex(), textBoxCell.TaggingColumnIndex());
                    }
                    // A horizontal merge only changes the column when this row holds fewer cells
                    // than the table has columns. A range that covers only part of the cell keeps
                    // the plain column index.
                    if (hasHorizontallyMergedCells && textBoxCell.Row.Cells.Count != table.Columns.Count && !IsRangePartialTableCell(range))
                    {
                        return new CellAddress(textBoxCell.RowIndex, textBoxCell.TaggingColumnIndex());
                    }
                    // Likewise, a vertical merge only changes the row when this cell's column
                    // holds fewer cells than the table has rows.
                    if (hasVerticallyMergedCells && textBoxCell.Column.Cells.Count != table.Rows.Count)
                    {
                        return new CellAddress(textBoxCell.TaggingRowIndex(), textBoxCell.ColumnIndex);
                    }
                    // Row 1 is reported as row 0, so cell (1,3) gives (0,3) and cell (4,2) gives
                    // (4,2); GetTableRange maps row 0 back to row 1.
                    return textBoxCell.RowIndex == 1
                        ? new CellAddress(0, textBoxCell.ColumnIndex)
                        : new CellAddress(textBoxCell.RowIndex, textBoxCell.ColumnIndex);
                }
                textBoxCell = textBoxCell.Next;
            }
            // No cell contained the range, for example when it lies outside the table.
            return CellAddress.Empty;
        }

        /// <summary>
        /// Returns a whole-row address with column 0 when the range starts and ends on row
        /// boundaries, and Empty otherwise. GetTableRange treats column 0 as "return the row
        /// range".
        /// </summary>
        protected CellAddress GetRangeRowAddress(Word.Range range, Word.Table table, bool hasVerticallyMergedCells, bool hasHorizontallyMergedCells)
        {
            var startRowCell = range.Cells[1];                  // Get the first cell in the range
            var endRowCell = range.Cells[range.Cells.Count];    // Get the last cell in the range

            var startPreviousRow = startRowCell.Previous;     // Get the cell before the first cell
            var endNextRow = endRowCell.Next;     // Get the cell after the last cell

            // The range starts on a boundary when there is no earlier cell, or when the earlier
            // cell sits in the previous row. For cells (3,1) to (3,4), the previous cell is (2,4),
            // so the check passes; if the range started at (3,2), the previous cell (3,1) would
            // fail it.
            bool atOrbeforeVerticalMergeEnd = startPreviousRow == null || startPreviousRow.RowIndex == startRowCell.RowIndex - 1;
            // The same test is applied at the end: the cell after the last one must be absent or
            // in the next row.
            bool atOrAfterVerticalMergeEnd = endNextRow == null || endNextRow.RowIndex == endRowCell.RowIndex + 1;

            // The range starts and ends on row boundaries
            if (atOrbeforeVerticalMergeEnd && atOrAfterVerticalMergeEnd)
            {
                // With vertical merging, the row comes from TaggingRowIndex when horizontal
                // merging is also present or when the first cell's column is short of the table's
                // row count. Otherwise Word's RowIndex is used.
                if (hasVerticallyMergedCells && (hasHorizontallyMergedCells || startRowCell.Column.Cells.Count != table.Rows.Count))
                {
                    return new CellAddress(startRowCell.TaggingRowIndex(), 0);
                }
                return new CellAddress(startRowCell.RowIndex, 0);
            }
            return CellAddress.Empty;
        }

        /// <summary>
        /// Chooses the markup that owns a range. The section control wins only when it is
        /// registered and the enclosing tagging bookmark is missing or extends past the section's
        /// bounds. Otherwise the bookmark wins, and its link also carries the section control. The
        /// result is null when neither yields a link.
        /// </summary>
        internal WordMarkupLink GetParentMarkupLink(Word.Range range)
        {
            WordMarkupLink parentMarkupLink = null;

            // Get the parent bookmark control.
            Word.Bookmark bookmark = GetParentTaggingBookmark(range);

            // Get the parent Section control.
            var sectionControl = GetParentSectionControl(range);
            if (sectionControl != null)
            {
                Word.Range sectionRange = sectionControl.Range;
                // Example: a section spanning [100,200] with a bookmark spanning [90,150] fails
                // the bound check, so the section control is tried first.
                if (bookmark == null || bookmark.Start < sectionRange.Start || bookmark.End > sectionRange.End)
                {
                    // The bookmark is not in the Section control (empty Section control case), or overlaps the Section control
                    parentMarkupLink = new WordMarkupLink(sectionControl);
                    // Make sure the Section control is tagged
                    if (!MyNoteblockInfo.DetailLevelBlocks.ContainsKey(parentMarkupLink.MarkupId))
                    {
                        // An unregistered section control is dropped here, which lets the bookmark
                        // branch below supply the link.
                        parentMarkupLink = null;
                    }
                }
            }
            if (parentMarkupLink == null && bookmark != null)
            {
                parentMarkupLink = new WordMarkupLink(bookmark, sectionControl);
            }
            return parentMarkupLink;
        }

        /// <summary>
        /// Finds the tightest tagging bookmark that fully encloses the range, so hidden bookmarks
        /// must be visible during the scan. A candidate replaces the current choice unless it
        /// encloses it. For a range [25,30] with bookmarks [10,50] and [20,40], the result is
        /// [20,40] in either enumeration order. The previous ShowHidden value is restored on every
        /// exit, including the early null return.
        /// </summary>
        protected Word.Bookmark GetParentTaggingBookmark(Word.Range range)
        {
            bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }

                Word.Bookmarks bms = range.Bookmarks;
                int rangeStart = range.Start;
                int rangeEnd = range.End;
                
                if (bms == null || bms.Count == 0) { return null; }

                Word.Bookmark parent = null;
                int currStart = -1;
                int currEnd = -1;

                foreach (Word.Bookmark bm in bms)
                {
                    if (bm == null) { continue; }
                    int bmStart = bm.Start;
                    int bmEnd = bm.End;
                    Word.Range bmRange = bm.Range;
                    // Check if the bookmark contains the provided range
                    // and that it is not a bookmark of the empty table cell/section
                    Guid markupId = ConvertBookmarkIdToGuid(bm.Name);

                    // Bookmarks whose names do not convert to a Guid, or that do not cover the
                    // whole range, are skipped.
                    if (markupId == Guid.Empty || !(bmStart <= rangeStart &&
                        bmEnd >= rangeEnd)) continue;
                    // A markup id that is not registered is still accepted if it belongs to a cell
                    // of a registered table. That requires the bookmark to sit inside a table
                    // without being the whole table, the table's markup link to be registered as a
                    // DetailTable, and that table to hold a nugget folio cache for the id.
                    if (!MyNoteblockInfo.DetailLevelBlocks.ContainsKey(markupId.ToString()))
                    {
                        // Maybe it's a deleted nugget in a table. 
                        if (!IsRangeInTable(bmRange) || IsTableRange(bmRange))
                            continue;
                        // See if it's a deleted cell
                        WordMarkupLink pml = GetTableMarkupLink(range.Tables[1]);

                        if (pml == null || 
                            !MyNoteblockInfo.DetailLevelBlocks.ContainsKey(pml.MarkupId))
                            continue;

                        var table = MyNoteblockInfo.DetailLevelBlocks[pml.MarkupId] as DetailTable;
                        DocumentNuggetFolioCache nfc;
                        if (table == null || !table.TryGetNuggetFolioCache(markupId.ToString(), out nfc))
                            continue;
                    }

                    // The collection may spit out bookmarks in order,
                    // but just in case prevent the start counter from decreasing
                    if (parent != null && bmStart <= currStart && bmEnd >= currEnd) continue;
                    // The line above skips a candidate that encloses the current choice, so at
                    // this point the candidate is narrower and becomes the new choice.
                    parent = bm;
                    currStart = bmStart;
                    currEnd = bmEnd;
                }

                return parent;
            }
            finally
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = tempBookmarksFilterValue;
                }
            }
        }

        /// <summary>
        /// Looks up the table's markup link across the whole document range, with hidden bookmarks
        /// shown. ShowHidden is switched back off only if it was off on entry.
        /// </summary>
        protected WordMarkupLink GetTableMarkupLink(Word.Table table)
        {
            bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
            if (!tempBookmarksFilterValue)
            {
                theDocument.Bookmarks.ShowHidden = true;
            }
            try
            {
                return GetTableMarkupLink(table, theDocument.Range());
            }
            finally
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = false;
                }
            }
        }

        /// <summary>
        /// Expands a non-empty selection to a sensible element. Tagged markup is tried first
        /// through GetParentMarkupLink. If that gives nothing, an untagged element is tried and
        /// then clamped to its section control. A tagged result is selected without clamping, and
        /// nothing changes when both attempts return null.
        /// </summary>
        internal void PerformSmartSelect()
        {
            var dc = GetCurrentDialogsClient();
            // Smart select is skipped while the paragraph tagging dialog is open, so the selection
            // does not shift under the dialog.
            if (dc.IsShowingTaggingParagraph)
            {
                // No smart select when the parargraph editor dialog is open
                return;
            }

            if (theDocument.Application.Selection.Type == Word.WdSelectionType.wdSelectionIP)
            {
                // No smart select for an insertion point
                return;
            }

            Word.Range selRange = theDocument.Application.Selection.Range;
            Word.Range smartRange = GetTaggedSmartSelectRange(selRange);
            if (smartRange == null)
            {
                smartRange = GetUntaggedSmartSelectRange(selRange);
                if (smartRange != null)
                {
                    smartRange = ValidateSectionControlRange(smartRange);
                }
            }

            if (smartRange == null)
            {
                return;
            }

            smartRange.Select();
        }

        /// <summary>
        /// Corrects a non-empty selection so that it lines up with tagging targets. A selection
        /// that already matches its parent markup range is left alone. Inside a section control, a
        /// selection that spans an entire content control is replaced either by the markup range or
        /// by the whole section range.
        /// </summary>
        internal void ValidateSelection()
        {
            if (theDocument.Application.Selection.Type == Word.WdSelectionType.wdSelectionIP)
            {
                // No validate selection for an insertion point
                return;
            }

            Word.Range selRange = theDocument.Application.Selection.Range;

            // Does the detail markup validation first
            WordMarkupLink pml = GetParentMarkupLink(selRange);
            if (pml != null)
            {
                // A zero result from CompareTo is treated as a match with the markup range.
                if (selRange.CompareTo(pml.Range) == 0)
                {
                    // The selection matches the target range for detail markup.
                    return;
                }
            }

            // Does the section control validation last, which is still necessary if the detail markup is adjacent to the selection
            Word.ContentControl sectCtrl = GetParentSectionControl(selRange);
            Word.Range selected = sectCtrl == null ? null : sectCtrl.Range;
            if (sectCtrl != null && selRange.CompareTo(selected) != 0)
            {
                // The control's Tag is converted to a Guid string so it can be compared with the
                // value GetParentSectionId returns.
                string sectCtrlId = ConvertContentControlIdToGuid(sectCtrl.Tag).ToString();
                if (IsRangeSpanningEntireContentControl(selRange))
                {
                    // The markup range is preferred only when it also spans an entire content
                    // control and belongs to the same section.
                    if (pml != null && IsRangeSpanningEntireContentControl(pml.Range)
                        && GetParentSectionId(pml.Range) == sectCtrlId)
                    {
                        // The convert to markup option doesn't make sense if there is already detail markup in the section control

                        pml.Range.Select();
                        return;
                    }
                    // The selection doesn't match the target range for a section control.
                    selected.Select();
                }
            }
        }

        /// <summary>
        /// Keeps a range within its section control. A range that is not inside a Word content
        /// control but lies within a section control, and that spills past that section's bounds,
        /// is replaced by the entire section range rather than cut to the overlap. Example: with a
        /// section at [100,200], a range [150,220] becomes [100,200]. In every other case a
        /// duplicate of the input is returned, so callers can change the result without moving the
        /// original range.
        /// </summary>
        internal Word.Range ValidateSectionControlRange(Word.Range range)
        {
            if (range.ParentContentControl == null)
            {
                // This is not a Word ContentControl (it's a Section control) 
                Word.ContentControl sectionCtrl = GetParentSectionControl(range);
                if (sectionCtrl != null)
                {

                    // Check the selection doesn't spill outside of the Section control.
                    Word.Range sectionRange = sectionCtrl.Range;
                    if (range.Start < sectionRange.Start || range.End > sectionRange.End)
                    {
                        return sectionCtrl.Range;
                    }
                }
            }
            return range.Duplicate;
        }

        // static version for when we already have the parent
        internal static Word.Range ValidateSectionControlRange(Word.Range range, Word.ContentControl parentCtrl)
        {
            // Applies the same clamp with a parent control the caller already has. A null
            // parentCtrl simply yields a duplicate.
            if (range.ParentContentControl == null && parentCtrl != null)
            {
                // Check the selection doesn't spill outside of the Section control.
                Word.Range sectionRange = parentCtrl.Range;
                if (range.Start < sectionRange.Start || range.End > sectionRange.End)
                {
                    return parentCtrl.Range;
                }
            }
            return range.Duplicate;
        }

        /// <summary>
        /// Picks one untagged strategy in this priority: table, paragraph, spanning content
        /// control, then multi-element. Only the first matching test runs, so a null from the table
        /// strategy is not retried as a paragraph.
        /// </summary>
        private Word.Range GetUntaggedSmartSelectRange(Word.Range selRange)
        {
            Word.Range smartRange = null;
            // The ranages are not overlapped with control ranges    
            if (IsRangeInTable(selRange))
            {
                smartRange = GetSmartSelectTableRange(selRange);
            }
            else if (IsRangeInParagraph(selRange))
            {
                smartRange = GetSmartSelectParagraphRange(selRange);
            }
            else if (IsRangeSpanningEntireContentControl(selRange))
            {
                smartRange = GetSmartSelectParentContentControlRange(selRange);
            }
            else
            {
                smartRange = GetSmartSelectMultiElementRange(selRange);
            }

            return smartRange;
        }

        /// <summary>
        /// Returns null when the whole table is already selected. For a single cell, the whole cell
        /// is chosen when at least half of its text is selected, for example 5 of 10 characters
        /// gives 0.5. Several cells in one row give that row, and cells across rows give the whole
        /// table.
        /// </summary>
        private Word.Range GetSmartSelectTableRange(Word.Range selRange)
        {
            if (!IsRangeInTable(selRange))
            {
                return null;
            }
            if (IsTableRange(selRange))
            {
                return null;
            }
            if (selRange.Cells.Count == 1)
            {
                // The cell is a candidate for smart select based on how much of the cell is selected
                Word.Range cellRange = selRange.Cells[1].Range;
                double selRangeTextLength =
                    String.IsNullOrEmpty(selRange.Text) ? 0 : selRange.Text.Length;
                double cellRangeTextLength =
                    String.IsNullOrEmpty(cellRange.Text) ? 0 : cellRange.Text.Length;
                double percentSelected = selRangeTextLength/cellRangeTextLength;
                return percentSelected >= .5 ? cellRange : null;
            }

            return selRange.Rows.Count == 1 ? selRange.Rows[1].Range : selRange.Tables[1].Range;
        }

        /// <summary>
        /// Returns null when the selection already is the paragraph. Otherwise the whole first
        /// paragraph is chosen when at least half of its text is selected; for example, 3 of 10
        /// characters gives 0.3 and returns null.
        /// </summary>
        private Word.Range GetSmartSelectParagraphRange(Word.Range selRange)
        {
            if (!IsRangeInParagraph(selRange))
            {
                return null;
            }
            if (IsParagraphRange(selRange))
            {
                return null;
            }

            // The paragraph is a candidate for smart select based on how much of the paragraph is selected
            Word.Range paraRange = selRange.Paragraphs[1].Range;
            double selRangeTextLength =
                String.IsNullOrEmpty(selRange.Text) ? 0 : selRange.Text.Length;
            double paraRangeTextLength =
                String.IsNullOrEmpty(paraRange.Text) ? 0 : paraRange.Text.Length;
            double percentSelected = selRangeTextLength / paraRangeTextLength;
            return percentSelected >= .5 ? paraRange : null;
        }

        /// <summary>
        /// Builds a new range from the section control's start and end, so the result is
        /// independent of the control's own Range object.
        /// </summary>
        private Word.Range GetSmartSelectParentContentControlRange(Word.Range selRange)
        {
            Word.ContentControl parentCtrl = GetParentSectionControl(selRange);
            if (parentCtrl == null)
            {
                return null;
            }
            return theDocument.Range(parentCtrl.Range.Start, parentCtrl.Range.End);
        }

        /// <summary>
        /// Builds the smallest range that covers every paragraph and table touched by the
        /// selection. It returns that range only if the selection fits inside it.
        /// </summary>
        private Word.Range GetSmartSelectMultiElementRange(Word.Range selRange)
        {
            int start = -1;
            int end = -1;
            foreach (Word.Paragraph para in selRange.Paragraphs)
            {
                if (start == -1 || start > para.Range.Start)
                {
                    start = para.Range.Start;
                }
                if (end == -1 || end < para.Range.End - 1)
                {
                    // Paragraph ends are taken one character early, dropping the paragraph mark.
                    // Paragraphs [0,20] and [20,45] give start 0 and end 44.
                    end = para.Range.End - 1;
                }
                // Strip the control character at the end to make sure the calculation is right inside a content control
            }
            // If the selection ends exactly one past that end, its last character is trimmed so
            // that the InRange test below can succeed against the shortened bound.
            if (selRange.End - end == 1)
            {
                selRange.MoveEnd(Word.WdUnits.wdCharacter, -1);
            }
            foreach (Word.Table table in selRange.Tables)
            {
                if (start == -1 || start > table.Range.Start)
                {
                    start = table.Range.Start;
                }
                // Table ends are used as they stand, so a table that reaches past the paragraphs
                // extends the end of the range.
                if (end == -1 || end < table.Range.End)
                {
                    end = table.Range.End;
                }
            }
            Word.Range multiElemRange = theDocument.Range(start, end);
            return selRange.InRange(multiElemRange) ? multiElemRange : null;
        }

        /// <summary>
        /// Selects the parent markup range when the selection holds at least half of its text; for
        /// example, 12 of 20 characters gives 0.6. It returns null when there is no parent markup
        /// or too little is selected.
        /// </summary>
        private Word.Range GetTaggedSmartSelectRange(Word.Range selRange)
        {
            WordMarkupLink pml = GetParentMarkupLink(selRange);
            if (pml == null)
            {
                return null;
            }

            Word.Range pmlRange = pml.Range;
            double selRangeTextLength =
                String.IsNullOrEmpty(selRange.Text) ? 0 : selRange.Text.Length;
            double pmlRangeTextLength =
                String.IsNullOrEmpty(pmlRange.Text) ? 0 : pmlRange.Text.Length;
            double percentSelected = selRangeTextLength / pmlRangeTextLength;
            return percentSelected >= .5 ? pmlRange : null;
        }

        /// <summary>
        /// The cleanup runs only when the tagging paragraph dialog really closes. If
        /// CloseTaggingParagraph returns false, the surface locks, the DocumentChangedEvent handler
        /// and activeDetailRegion stay as they are.
        /// </summary>
        public void CloseDetailParagraphControl()
        {
            // Close the dialog
            if (GetCurrentDialogsClient().CloseTaggingParagraph())
            {
                RestoreSurfaceLocksAfterLockDownSurfaceHasBeenUsed();
            }
            else
            {
                return;
            }

            // Remove the event handler
            DocumentDataManager.TheMgr.DocumentChangedEvent -= TheMgr_DocumentChangedEvent;
            // Remove the active detail region
            activeDetailRegion = null;
            // Collapse the selection to make sure smart select won't start with the same selection.
            theDocument.Application.Selection.Collapse();
            // Prevent the editor's paragraph tagging operation from taking up undo buffer space
            theDocument.UndoClear();
        }

        /// <summary>
        /// Apply nugget information to a table's cells
        /// </summary>
        protected void ApplyTableTaggingData(WordClientTable wct)
        {
            // Brings a table's cell bookmarks in line with its model. The steps are: collect the
            // Guids of row and cell bookmarks already in the Word table, index the model's nugget
            // folio caches by id, re-key or remove duplicates, make sure the table itself is
            // tagged, then tag each model cell that has no bookmark yet. A null table is ignored.
            if (wct == null) { return; }
            bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }
                var existingCellNoteBlocks = new List<Guid>();

                //Find nuggets in the table
                foreach (Word.Bookmark bm in wct.WordTable.Range.Bookmarks)
                {
                    if (bm.Range.InRange(wct.WordTable.Range))
                    {
                        // Only row or cell bookmarks count; a bookmark covering the whole table is
                        // not added to the list.
                        if (IsRowRange(bm.Range) || IsCellRange(bm.Range))
                        {
                            existingCellNoteBlocks.Add(ConvertBookmarkIdToGuid(bm.Name));
                        }
                    }
                }

                var modelCellNoteBlocks = new Dictionary<Guid, DocumentNuggetFolioCache>();
                var oldGuidNfcs = new List<DocumentNuggetFolioCache>();

                //Determine which nuggets exist in the model
                foreach (DocumentNuggetFolioCache nfc in wct.TheTable.AllNFCs)
                {
                    if (nfc == null) continue;
                    // The first cache seen keeps its id, and later caches with the same id are set
                    // aside for re-keying.
                    if (!modelCellNoteBlocks.ContainsKey(nfc.Id))
                    {
                        modelCellNoteBlocks.Add(nfc.Id, nfc);
                    }
                    else
                    {
                        //Duplicate id, it gets a new one below
                        oldGuidNfcs.Add(nfc);
                    }
                }

                foreach (var nfc in oldGuidNfcs)
                {
                    // A duplicate whose cell still resolves gets a fresh Guid and is tagged like
                    // any other missing cell. One whose cell no longer exists is removed from the
                    // model.
                    Word.Range range = GetTableRange(wct.WordTable.Range, new CellAddress(nfc.Row, nfc.Column));

                    if (range != null)
                    {
                        nfc.Id = Guid.NewGuid();
                        modelCellNoteBlocks.Add(nfc.Id, nfc);
                    }
                    else
                    {
                        wct.TheTable.TryRemoveNuggetFolioCache(nfc.Row, nfc.Column);
                    }
                }

                //We need to add all the existing ranges in the model that aren't currently in the table to record checkouts
                var restoreCellNoteBlocks = modelCellNoteBlocks.Keys.Except(existingCellNoteBlocks).ToList();
                // The table-level markup is created before the cell markup.
                if (!IsRangeTagged(wct.WordTable.Range))
                {
                    CreateMarkupLink(wct.WordTable.Range, wct.TheTable.Id, false);
                }
                //Tag the table controls
                foreach (Guid currentGuid in restoreCellNoteBlocks)
                {
                    DocumentNuggetFolioCache nfc = modelCellNoteBlocks[currentGuid];
                    // Cells whose address no longer resolves to a range are skipped without
                    // tagging.
                    Word.Range range = GetTableRange(wct.WordTable.Range, new CellAddress(nfc.Row, nfc.Column));

                    //tag the cell
                    if (range != null)
                    {
                        CreateMarkupLink(range, nfc.Id, false);
                    }
                }
            }
            finally
            {
                // UndoClear sits in the finally block, so it runs even when tagging throws.
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = tempBookmarksFilterValue;
                }

                //Prevent the editor's cell tagging operation from taking up undo buffer space
                theDocument.UndoClear();
            }
        }

        /// <summary>
        /// Resolves a detail block key to a range by converting its block id to a bookmark name,
        /// then locating the cell within that bookmark's range. Document-change events are
        /// suppressed during the lookup and restored to their previous state afterwards. Returns
        /// null when the bookmark is missing.
        /// </summary>
        protected Word.Range GetTableRange(DetailBlockKey blockKey)
        {
            var currentIgnoreDesignDocumentChange = new bool();
            SetIgnoreEvents(true, out currentIgnoreDesignDocumentChange);
            try
            {
                string targetBookmarkId = ConvertGuidToBookmarkId(new Guid(blockKey.DetailBlockId));
                Word.Bookmark bookmark = GetBookmark(targetBookmarkId);
                if (bookmark == null) { return null; }
                return GetTableRange(bookmark.Range, blockKey.DetailCellAddress);
            }
            finally
            {
                SetIgnoreEvents(currentIgnoreDesignDocumentChange, out currentIgnoreDesignDocumentChange);
            }
        }

        /// <summary>
        /// Maps a CellAddress to a range inside a table. An empty address, or one equal to
        /// TableCellAddress, returns the table range. Row 0 is read as row 1, and column 0 returns
        /// the whole row. A protected document is unprotected for the lookup and protected again in
        /// finally. A row index past the end of the table is logged and returns null.
        /// </summary>
        protected Word.Range GetTableRange(Word.Range tableRange, CellAddress cellAddress)
        {
            if (cellAddress.IsEmpty || cellAddress.Equals(TableCellAddress)) { return tableRange; }
            var isProtected = IsProtected();
            try
            {
                if (isProtected)
                {
                    Unprotect();
                }
                int requestedRow = cellAddress.Row == 0 ? 1 : cellAddress.Row;
                Word.Table table = tableRange.Tables[1];
                Word.Rows rows = table.Rows;
                if (requestedRow > rows.Count)
                {
                    var tableLink = GetParentMarkupLink(tableRange);
                    Logger.WriteInformation("WordDesignDocument.GetTableRange: Can not get the range, the row index is outside the bounds of the table.  Table {0}, Row {1}", tableLink != null ? tableLink.MarkupId : null, requestedRow);
                    return null;
                }
                Word.Row row = rows[requestedRow];

                if (cellAddress.Column == 0)
                {
                    return row != null ? row.Range : null;
                }

                Word.Cells cells = row.Cells;
                int numberOfCells = cells.Count;

                // No merged cells, return the cell range
                if (numberOfCells == table.Columns.Count)
                {
                    // With no merges in this row, the column maps straight to a cell; a column
                    // past the end returns null.
                    if (cellAddress.Column > numberOfCells)
                    {
                        return null;
                    }
                    return cells[cellAddress.Column].Range;
                }

                // There are merged cells, see if our requested column falls into the middle of a merged cell
                int prevColIndex = 0;
                // With merges, the scan runs right to left from the requested column, or from the
                // last cell if the row is shorter. It returns the first cell whose previous cell
                // reports a tagging column index below the requested column. Example: asking for
                // column 4 in a row of 3 cells starts at cell 3. If cell 2 reports index 2, cell 3
                // is returned; if it reports 4, the scan checks cell 2 against cell 1. Reaching
                // cell 1 returns it directly.
                int lookupStart = cellAddress.Column > numberOfCells ? numberOfCells : cellAddress.Column;
                for (int i = lookupStart; i > 0; i--)
                {
                    Word.Cell cell = cells[i];
                    if (i == 1)
                    {
                        return cell.Range;
                    }

                    Word.Cell prevCell = cell.Previous;
                    prevColIndex = prevCell.TaggingColumnIndex();
                    if (prevColIndex < cellAddress.Column)
                    {
                        return cell.Range;
                    }
                }
                return null;
            }
            finally
            {
                if (isProtected)
                {
                    Protect();
                }
            }
        }

        /// <summary>
        /// Keeps the exact-match rule when small bookmarks are handled.
        /// </summary>
        protected void SetRangeValue(Word.Range range, string value, bool moveCursor)
        {
            SetRangeValue(range, value, moveCursor, false);
        }

        /// <summary>
        /// Writes text into a range in one of three ways. A cell range ending in Word's end-of-cell
        /// mark has everything before the mark replaced. Longer text is replaced by inserting after
        /// it and then deleting the old text, which keeps any small bookmark tied to the range.
        /// Empty or one-character text is replaced through the cursor. Each path ends with
        /// UndoClear.
        /// </summary>
        protected void SetRangeValue(Word.Range range, string value, bool moveCursor, bool endingOrInsidesmallbookmark)
        {
            if (range.Text != null && range.Text.EndsWith("\a"))
            {
                // If the cell ends with a null cell move the range insertion point end to before the end of the cell
                Word.Range setRange = range.Duplicate;
                // Excluding the end-of-cell mark keeps the cell structure intact while the rest of
                // the text is replaced.
                setRange.MoveEnd(Word.WdUnits.wdCharacter, -1);

                // Change text
                setRange.Text = value;

                // Collapse the range to the end of the replaced text
                setRange.Collapse(Word.WdCollapseDirection.wdCollapseEnd);

                // Move the insertation to the end of the replaced text
                if (moveCursor)
                {
                    setRange.Select();
                }
            }
            else if (range.Text != null && range.Text.Length > 1)
            {
                bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
                try
                {
                    if (!tempBookmarksFilterValue)
                    {
                        theDocument.Bookmarks.ShowHidden = true;
                    }

                    // Clear the citation text
                    Word.Range newSelection = range.Duplicate;
                    Word.Bookmark smallBookmark = null;
                    // Searches for a small bookmark. With endingOrInsidesmallbookmark, it is the
                    // first bookmark that ends where the range ends and starts at or before the
                    // range start. Without it, the bookmark must match the range exactly. Other
                    // bookmarks are ignored.
                    if (range.Bookmarks != null && range.Bookmarks.Count > 0)
                    {
                        int startPos = range.Start;
                        int endPos = range.End;
                        // see if there's a small bookmark
                        foreach (Word.Bookmark bm in range.Bookmarks)
                        {
                            Word.Range bmRange = bm.Range;
                            int bmStart = bmRange.Start;
                            int bmEnd = bmRange.End;
                            if (endingOrInsidesmallbookmark)
                            {
                                if (bmEnd != endPos || startPos < bmStart)
                                {
                                    continue;
                                }
                                smallBookmark = bm;
                                break;
                            }

                            if (bmEnd != endPos || startPos != bmStart)
                            {
                                // something else, ignore
                                // see the comment below about small bookmarks
                                continue;
                            }
                            smallBookmark = bm;
                            break;
                        }
                    }

                    // InsertAfter widens newSelection to take in the new text, so its end marks
                    // where the small bookmark must now end.
                    newSelection.InsertAfter(value);
                    if (smallBookmark != null)
                    {
                        // modifying the insert with this will move the end of the small bookmark after our inserted text, 
                        // putting it outside of the cell. Lets make sure that doesn't happen
                        smallBookmark.End = newSelection.End;
                    }

                    if (endingOrInsidesmallbookmark)
                    {
                        // With the flag set, the old text is cleared by setting Text to an empty
                        // string instead of calling Delete.
                        range.Text = "";
                    }
                    else
                    {
                        // delete what's left (w/o deleting any bookmarks)
                        range.Delete();
                    }

                    // Collapse the range to the end of the replaced text
                    newSelection.Collapse(Word.WdCollapseDirection.wdCollapseEnd);

                    // Position the cursor at the end of the replaced text
                    if (moveCursor)
                    {
                        newSelection.Select();
                    }
                }
                finally
                {
                    if (!tempBookmarksFilterValue)
                    {
                        theDocument.Bookmarks.ShowHidden = tempBookmarksFilterValue;
                    }
                }
            }
            else
            {
                // Empty or one-character text: the cursor is placed at the end of the range, and
                // the preceding character is replaced with the value.
                Word.Range dupTextBoxRange = range.Duplicate;
                dupTextBoxRange.Collapse(Word.WdCollapseDirection.wdCollapseEnd);
                dupTextBoxRange.Select();
                ReplaceCharacterPreceedingCoursor(value, false);
            }
            //Prevent the editor's cell operation from taking up undo buffer space
            theDocument.UndoClear();
        }

        /// <summary>
        /// Reports table coordinates for the current Word selection.
        /// </summary>
        public TableSelectionCoordinate GetTableSelectionCoordinates()
        {
            return GetTableSelectionCoordinates(theDocument.Application.Selection);
        }

        /// <summary>
        /// Fills the coordinates only when the selection is not at document position 0–0 and lies
        /// in exactly one table; otherwise an unfilled coordinate is returned. Exceptions are
        /// logged instead of thrown. End is derived from the first cell plus the counts: a start at
        /// (2,3) spanning 3 rows and 2 columns ends at (4,4).
        /// </summary>
        private TableSelectionCoordinate GetTableSelectionCoordinates(Word.Selection selection)
        {
            var retVal = new TableSelectionCoordinate();

            try
            {

                if (selection != null
                    && (selection.Start != 0 || selection.End != 0)
                    && selection.Range.Tables != null
                    && selection.Tables.Count == 1)
                {
                    retVal.RowCount = selection.Rows.Count;
                    retVal.ColumnCount = selection.Columns.Count;
                    retVal.CellCount = selection.Cells.Count;
                    retVal.Start = new CellAddress(selection.Cells[1].RowIndex, selection.Cells[1].ColumnIndex);
                    retVal.End = new CellAddress(selection.Cells[1].RowIndex + (retVal.RowCount - 1), selection.Cells[1].ColumnIndex + (retVal.ColumnCount - 1));

                    retVal.EntireTableRowCount = selection.Tables[1].Rows.Count;
                    retVal.EntireTableColumnCount = selection.Tables[1].Columns.Count;

                    // The cell total adds up each row's own cell count, so rows holding 4, 3 and 4
                    // cells give 11.
                    retVal.EntireTableCellCount = selection.Tables[1].Rows.Cast<Word.Row>().Sum(oRow => oRow.Cells.Count);
                }
            }

            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return retVal;
        }


        /// <summary>
        /// Word 2013 puts the cursor in the table in this scenario as if it is in the table, 
        /// but selection type is inparagraph
        /// </summary>
        protected bool HasTableAtEndOfRange(Word.Range range)
        {
            // Checks only the last table touched by the range; the result is true when the range
            // ends exactly where that table ends.
            if (range.Tables.Count == 0)
            {
                return false;
            }
            //Is range at the end of table?
            return range.End == range.Tables[range.Tables.Count].Range.End;
        }

        /// <summary>
        /// Collects tagging bookmarks from the selection, with hidden bookmarks shown. A column
        /// selection is scanned cell by cell, so only bookmarks that fit inside a single cell are
        /// gathered. Any other selection is scanned as one range. Section names are resolved
        /// against the supplied content sections.
        /// </summary>
        protected List<BookMarkSectionInformation> GetSelectedSectionAndBlockIds(List<ContentSection> contentSections)
        {
            bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
            var sectionAndBlockIds = new List<BookMarkSectionInformation>();
            try
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }

                if (theDocument.Application.Selection.Type == Word.WdSelectionType.wdSelectionColumn)
                {
                    for (int i = 1; i <= theDocument.Application.Selection.Cells.Count; i++)
                    {
                        Word.Range cellRange = theDocument.Application.Selection.Cells[i].Range;

                        foreach (Word.Bookmark bookmark in cellRange.Bookmarks)
                        {
                            GetSelectedSectionAndBlockIdsWork(bookmark, cellRange, sectionAndBlockIds, contentSections);
                        }
                    }
                }
                else
                {
                    Word.Range selectedRange = theDocument.Application.Selection.Range;

                    foreach (Word.Bookmark bookmark in selectedRange.Bookmarks)
                    {
                        GetSelectedSectionAndBlockIdsWork(bookmark, selectedRange, sectionAndBlockIds, contentSections);
                    }
                }
            }
            finally
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = tempBookmarksFilterValue;
                }
            }
            return sectionAndBlockIds;
        }

        /// <summary>
        /// Adds one entry for a bookmark that lies inside the given range and whose name converts
        /// to a non-empty Guid. The section name stays empty when the bookmark has no parent
        /// section or when FindContentSection cannot find it in the list.
        /// </summary>
        protected void GetSelectedSectionAndBlockIdsWork(
            Word.Bookmark bookmark, Word.Range selectedRange,
            List<BookMarkSectionInformation> sectionAndBlockIds, List<ContentSection> contentSections)
        {
            if (bookmark.Range.InRange(selectedRange))
            {
                // If it's a CrossFire bookmark (at the moment all the doc itself)
                Guid markupId = ConvertBookmarkIdToGuid(bookmark.Name);
                if (markupId != Guid.Empty)
                {
                    Word.Range bookmarkRange = theDocument.Range(bookmark.Start, bookmark.End);
                    {
                        string sectionId = GetParentSectionId(bookmarkRange);

                        string sectionName = string.Empty;
                        if (!string.IsNullOrEmpty(sectionId))
                        {
                            var dataSection = FindContentSection(contentSections, new Guid(sectionId));
                            if (dataSection != null)
                            {
                                sectionName = dataSection.Name;
                            }
                        }
                        var sbi = new BookMarkSectionInformation
                        {
                            BookmarkGuid = markupId.ToString(),
                            SectionName = sectionName,
                            BookMarkStartPos = bookmark.Start,
                            SectionId = sectionId
                        };
                        sectionAndBlockIds.Add(sbi);
                    }
                }
            }
        }

        /// <summary>
        /// Works like the list-based overload over a single range, except for the section name. The
        /// name comes from the title of the section control owning the whole selection, not from
        /// each bookmark, so every entry with a section id gets that same title.
        /// </summary>
        protected List<BookMarkSectionInformation> GetSelectedSectionAndBlockIds(Word.Range selectedRange)
        {
            bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }
                var sectionAndBlockIds = new List<BookMarkSectionInformation>();

                foreach (Word.Bookmark bookmark in selectedRange.Bookmarks)
                {
                    if (bookmark.Range.InRange(selectedRange))
                    {
                        // If it's a CrossFire bookmark (at the moment all the doc itself)
                        Guid markupId = ConvertBookmarkIdToGuid(bookmark.Name);
                        if (markupId != Guid.Empty)
                        {
                            Word.Range bookmarkRange = theDocument.Range(bookmark.Start, bookmark.End);
                            {
                                string sectionId = GetParentSectionId(bookmarkRange);

                                string sectionName = string.Empty;
                                if (!string.IsNullOrEmpty(sectionId))
                                {
                                    var baseMarkupLink = GetParentMarkupLink(selectedRange);
                                    if (baseMarkupLink != null && baseMarkupLink.SectionControl != null)
                                    {
                                        sectionName = baseMarkupLink.SectionControl.Title;
                                    }
                                }
                                var sbi = new BookMarkSectionInformation
                                {
                                    BookmarkGuid = markupId.ToString(),
                                    SectionName = sectionName,
                                    BookMarkStartPos = bookmark.Start,
                                    SectionId = sectionId
                                };
                                sectionAndBlockIds.Add(sbi);

                            }
                        }
                    }
                }
                return sectionAndBlockIds;
            }
            finally
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = tempBookmarksFilterValue;
                }
            }
        }

        /// <summary>
        /// Returns the section id first, followed by the markup ids GetOrderedMarkupIdsFromRange
        /// finds in the section control's range. Hidden bookmarks are shown during the scan, and
        /// ShowHidden is switched back off only if it was off on entry.
        /// </summary>
        protected List<string> GetOrderedMarkupIdsFromSection(
          string sectionID, bool includeOverlaps)
        {
            bool tempBookmarksFilterValue = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = true;
                }

                Word.ContentControl sectionControl = GetContentSectionControl(
                   ConvertGuidToContentControlId(new Guid(sectionID)));
                Word.Range sectionRange = sectionControl.Range;

                var entireSectionList = new List<string>();
                entireSectionList.Add(sectionID);
                entireSectionList.AddRange(
                   GetOrderedMarkupIdsFromRange(sectionRange, includeOverlaps));
                return entireSectionList;
            }
            finally
            {
                if (!tempBookmarksFilterValue)
                {
                    theDocument.Bookmarks.ShowHidden = false;
                }
            }
        }
        #endregion
    }
}
