/*
 * Keeps Word content in step with linked Excel data through bookmarks whose names are derived from
 * GUIDs. Table cells are refreshed from a named range of an Aspose workbook, single cells or
 * selected text are tagged as links and given values, bookmark text is replaced while keeping its
 * currency or percent decoration, and a table's row, column and cell bookmarks are rebuilt from
 * its DetailTable. Most public methods follow one pattern: turn Bookmarks.ShowHidden on if it was
 * off, edit, then in a finally block restore it and call UndoClear so the automated edits leave
 * nothing on Word's undo list. UpdateBookMarkValue is the common write path used after a link is
 * created. The small types at the end hold ordering rules, per-character font state and settings
 * snapshots for these routines.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Crossfire.Data;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;
using System.Globalization;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters;
using ElvaVio.OfficeConnect.Common;
using WdRange = Microsoft.Office.Interop.Word.Range;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Word implementation of the design document.
    /// </summary>
    public partial class WordDesignDocument : IDesignDocument, INoteTagger
    {
        private static readonly CellAddress TableCellAddress = new CellAddress(-1, -1);
        private static readonly WdColorIndex HIGHLIGHT_ON = WdColorIndex.wdBrightGreen;
        protected static readonly string TABLE_STRIPE_COLOR_HEX_STRING = "CCEEFF";

        /// <summary>
        /// Start and end offsets of one markup identified by MarkupId, made sortable through
        /// CompareTo.
        /// </summary>
        protected struct MarkupInfo : IComparable<MarkupInfo>
        {
            public string MarkupId { get; set; }
            public int MarkupStart { get; set; }
            public int MarkupEnd { get; set; }

            #region IComparable<MarkupInfo> Members

            /// <summary>
            /// Orders by start ascending; for equal starts the markup with the larger end sorts
            /// first, so (5,10) precedes (5,8), and identical spans compare as 0.
            /// </summary>
            public int CompareTo(MarkupInfo other)
            {
                int result = MarkupStart.CompareTo(other.MarkupStart);
                if (result != 0)
                    return result;
                //Starts should never be equal, but if they are...
                if (MarkupEnd > other.MarkupEnd)
                    return -1;
                if (MarkupEnd < other.MarkupEnd)
                    return 1;

                // Full overlaps are ambiguous - just ignore.
                return 0;
            }

            #endregion
        }

        /// <summary>
        /// Plain record of a section's id, name, bookmark GUID and bookmark start position, with no
        /// behavior of its own.
        /// </summary>
        protected struct BookMarkSectionInformation
        {
            public string SectionId;
            public string SectionName;
            public string BookmarkGuid;
            public int BookMarkStartPos;
        }

        /// <summary>
        /// Field layout follows the Win32 MSG structure, with its point split into ptX and ptY.
        /// </summary>
        private struct MSG
        {
            public int hwnd;
            public int message;
            public int wParam;
            public int lParam;
            public int time;
            public int ptX;
            private int ptY;
        }

        /// <summary>
        /// Returns false without editing when no bookmark-based markup link is found just past
        /// range. Otherwise it deletes range widened one character to the left, moves the link's
        /// start to the deletion point and leaves an insertion point selected there.
        /// </summary>
        internal bool RemoveContentBeforeTaggedRegion(WdRange range)
        {
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                WdRange startRange = range.Duplicate;
                // The duplicate is moved by one character so the link is looked up just past range
                // rather than at range's own start.
                startRange.Move(WdUnits.wdCharacter, 1);
                WordMarkupLink taggingLink = GetParentMarkupLink(startRange);
                if (taggingLink == null || !taggingLink.IsBookmarkLink)
                    return false;

                // rangeBefore is the same object as range, not a copy, so moving its start back
                // one character widens range itself; the Delete below therefore also removes the
                // character before the original range.
                WdRange rangeBefore = range;
                rangeBefore.MoveStart(Unit: WdUnits.wdCharacter, Count: -1);

                range.Delete();
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = true;

                // After the delete, range is at the deletion point; moving the link's start there
                // keeps the link beginning where the removed content was. Hidden bookmarks were
                // made visible just before this step.
                taggingLink.Range.Start = range.Start;

                range.Collapse(WdCollapseDirection.wdCollapseStart);
                range.Select();
            }
            finally
            {
                // Puts ShowHidden back only when this method switched it on, and does so even if
                // an exception was thrown.
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = showHidden;
            }

            return true;
        }

        /// <summary>
        /// Sets the current selection to the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetSelectionValue(string value, bool endingOrInsidesmallbookmark)
        {
            // Asks SetRangeValue to move the cursor as part of the write; the bookmark flag is
            // passed on unchanged.
            WdRange selectionRange = theDocument.Application.Selection.Range;
            SetRangeValue(selectionRange, value, moveCursor: true, endingOrInsidesmallbookmark: endingOrInsidesmallbookmark);
        }
        /// <summary>
        /// Returns the unique parent section ids for a section control
        /// </summary>
        internal IEnumerable<string> GetParentSectionIds(List<ContentSection> oContentSections, DetailBlockKey key)
        {
            // Despite the name, the result holds section names, and at most one. The region found
            // for key is looked up, its parent section id is parsed as a GUID and resolved in
            // oContentSections. An empty list comes back when there is no region, no parent id or
            // no matching section; a parent id that is not GUID text makes new Guid throw.
            var ret = new List<string>();
            List<ContentSection> parentSections = new List<ContentSection>();
            var range = GetRegionRange(key);
            if (range != null)
            {
                string parentSecId = GetParentSectionId(range);
                if (!String.IsNullOrEmpty(parentSecId))
                {
                    var parentSec = oContentSections.GetSectionById(new Guid(parentSecId));
                    if (parentSec != null)
                        parentSections.Add(parentSec);
                    ret.AddRange((from t in parentSections orderby t.Name select t.Name).Distinct());
                }
            }
            return ret;
        }

        #region Helpers

        /// <summary>
        /// Adapter for callers that hold the workbook as object. The Word table is found through
        /// the bookmark id made from the detail table's folio cache id, and the detail table is
        /// assigned into DetailLevelBlocks under its BlockId before the table overload does the
        /// update.
        /// </summary>
        public bool TryUpdateTableWithAsposeExcelData(
            DetailTable detailTable, object asposeWb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage)
        {
            var wb = asposeWb as Aspose.Cells.Workbook;
            var Table = GetWordTableFromChild(ConvertGuidToBookmarkId(detailTable.MyNuggetFolioCache.Id));
            MyNoteblockInfo.DetailLevelBlocks[detailTable.BlockId] = detailTable;
            return TryUpdateTableWithAsposeExcelData(Table, wb, rangeName, rowIds, colIds, out errorMessage);
        }

        /// <summary>
        /// Copies values from the named range into the table body. The first Word row is skipped,
        /// each later row is matched to a sheet row through rowIds keyed by the row's tagging
        /// index, and each cell is matched to a sheet column through colIds. Dictionary values are
        /// offsets from the range's first row or column, so FirstRow 4 with rowIds[3] = "2" reads
        /// sheet row 6. It returns true or throws; errorMessage stays null.
        /// </summary>
        public bool TryUpdateTableWithAsposeExcelData(
            Table table, Workbook wb, string rangeName, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, out string errorMessage)
        {
            errorMessage = null;
            int prevMergedCellNumber = 0;

            var asposeRange = wb.Worksheets.GetRangeByName(rangeName);
            // Widths come from the first row whose cell count equals the table's column count,
            // that is, a row with one cell per column.
            float[] columnWidths = new float[table.Columns.Count];
            foreach (Microsoft.Office.Interop.Word.Row row in table.Rows)
            {
                if (row.Cells.Count == table.Columns.Count)
                {
                    for (int i = 1; i <= row.Cells.Count; i++)
                    {
                        var cell = row.Cells[i];
                        columnWidths[i - 1] = cell.Width;
                    }
                    break;
                }
            }
            // The exporter's state spans the whole table: FoundPercentageFormat is reset here and,
            // once a cell sets it, stays set for every later cell.
            var wordExporter = new WordExporter();
            wordExporter.SpacesToDecrement = new Dictionary<double, double>();
            wordExporter.FoundPercentageFormat = false;
            bool allowAutoFit = table.AllowAutoFit;
            bool? contentControlsProtected = null;
            string range = null;
            string containingBookmarkId = null;
            bool isParentMarkup = false;
            Bookmark bookmark = null;
            try
            {
                // A table inside a content control is taken out of it first; the out values record
                // what ReApplyContentControl needs in the finally block.
                if (table.Range.ParentContentControl != null)
                {
                    RemoveContentControl(out contentControlsProtected, out range, out containingBookmarkId, out isParentMarkup, out bookmark, ref table);
                }

                // Auto-fit stays off while text changes so column widths are not recalculated; the
                // saved setting is restored in finally.
                table.AllowAutoFit = false;
                foreach (Microsoft.Office.Interop.Word.Row r in table.Rows)
                {
                    if (r.IsFirst == false)
                    {
                        int rowTaggingIndex = r.TaggingIndex();
                        string rowIdString;
                        int excelRowIndex;
                        if (rowIds.TryGetValue(rowTaggingIndex, out rowIdString) && Int32.TryParse(rowIdString, out excelRowIndex))
                        {
                            int asposeRowIndex = asposeRange.FirstRow + excelRowIndex;
                            Aspose.Cells.Row asposeRow = asposeRange.Worksheet.Cells.GetRow(asposeRowIndex);
                            if (asposeRow != null)
                            {
                                int colIndex = 1;
                                prevMergedCellNumber = 0;
                                foreach (Microsoft.Office.Interop.Word.Cell wordCell in r.Cells)
                                {
                                    string colIdString;
                                    int excelColIndex;
                                    // colIndex counts Word cells from 1, and prevMergedCellNumber
                                    // adds the sheet columns covered by merged cells earlier in
                                    // the row, so the colIds key follows sheet columns rather than
                                    // Word cells.
                                    if (colIds.TryGetValue(colIndex + prevMergedCellNumber, out colIdString) && Int32.TryParse(colIdString, out excelColIndex))
                                    {
                                        int asposeColIndex = asposeRange.FirstColumn + excelColIndex;
                                        var asposeCell = asposeRange.Worksheet.Cells[asposeRowIndex, asposeColIndex];
                                        // A horizontally merged sheet cell spans ColumnCount
                                        // columns but is one Word cell; each extra column raises
                                        // the offset unless its width is 0. Example: a 3-column
                                        // merge with one zero-width column adds 2 - 1 = 1.
                                        if (asposeCell.GetMergedRange() != null && asposeCell.GetMergedRange().ColumnCount > 1)
                                        {
                                            prevMergedCellNumber += asposeCell.GetMergedRange().ColumnCount - 1;
                                            for (int i = 1; i < asposeCell.GetMergedRange().ColumnCount; i++)
                                            {
                                                if (asposeRange.Worksheet.Cells.GetColumnWidth(asposeColIndex + i) == 0)
                                                    prevMergedCellNumber--;
                                            }
                                        }

                                        if (asposeCell != null)
                                        {
                                            string newWord = string.Empty;
                                            // A cell whose built-in number format is 10 sets
                                            // FoundPercentageFormat, which then governs the
                                            // align-decimals branch for this and every later cell.
                                            if (asposeCell.GetStyle().Number == 10)
                                            {
                                                wordExporter.FoundPercentageFormat = true;
                                            }
                                            string currentValue;

                                            // Accounting layout is rebuilt only when the sheet
                                            // text holds the current culture's currency symbol,
                                            // its custom format starts with an underscore and the
                                            // Word cell already contains a non-breaking space; the
                                            // column's pixel width is passed to the exporter.
                                            if (asposeCell.StringValue != null && asposeCell.StringValue.Contains(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol) && asposeCell.GetStyle().Custom.StartsWith("_")
                                                && wordCell.Range.Text.Contains('\u00A0'))
                                            {
                                                double colWidth = asposeRange.Worksheet.Cells.GetColumnWidthPixel(asposeColIndex);
                                                newWord = wordExporter.ApplyAccountingFormat(asposeCell, colWidth);
                                            }
                                            else if (asposeCell.StringValue != null && asposeCell.GetStyle().Custom == wordExporter.AlignDecimalsRegex && wordExporter.FoundPercentageFormat
                                                && wordCell.Range.Text.Contains('\u00A0'))
                                            {
                                                // Align-decimals percentage cells get three trailing
                                                // non-breaking spaces, so "12.5%" becomes 8
                                                // characters.
                                                newWord = asposeCell.StringValue.PadRight(asposeCell.StringValue.Length + 3, '\u00A0');
                                            }
                                            else
                                            {
                                                newWord = asposeCell.StringValue != null ? asposeCell.StringValue : string.Empty;
                                            }
                                            currentValue = wordCell.Range.TextValue();
                                            if ((newWord != null) && !string.Equals(currentValue, (newWord.Trim().Replace("\r", "").Replace("\n", "").Replace("\u0007", ""))))
                                            {
                                                // we track superscripts as a list of fonts, so we can set them all back after.
                                                bool hasSuperscript = false;

                                                var fontsInfo = new List<FontInfo>();
                                                // Superscript levels are captured per character
                                                // before the text is replaced and are re-applied by
                                                // position afterwards.
                                                for (int i = 1; i <= wordCell.Range.Characters.Count; i++)
                                                {
                                                    int superscriptLevel = wordCell.Range.Characters[i].Font.Superscript;
                                                    fontsInfo.Add(new FontInfo() { Superscript = superscriptLevel });
                                                    if (superscriptLevel != 0)
                                                    {
                                                        hasSuperscript = true;
                                                    }
                                                }

                                                wordCell.Range.Text = newWord;
                                                if (hasSuperscript)
                                                {
                                                    // Re-application is by position: if the old text had
                                                    // 3 characters and the new one has 5, characters 1
                                                    // to 3 take the old levels and characters 4 and 5
                                                    // get 0.
                                                    for (int i = 1; i <= wordCell.Range.Characters.Count; i++)
                                                    {
                                                        if (i - 1 < fontsInfo.Count)
                                                        {
                                                            wordCell.Range.Characters[i].Font.Superscript = fontsInfo[i - 1].Superscript;
                                                        }
                                                        else
                                                        {
                                                            wordCell.Range.Characters[i].Font.Superscript = 0;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        colIndex++;
                                        // Clears the undo list after each mapped cell, so none of
                                        // these edits can be undone in Word.
                                        theDocument.UndoClear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                table.AllowAutoFit = allowAutoFit;
                theDocument.UndoClear();
                // Runs even when no content control was removed, with the out values still at
                // their initial null or false.
                ReApplyContentControl(bookmark, range, containingBookmarkId, isParentMarkup, contentControlsProtected);
            }
            return true;
        }

        /// <summary>
        /// Tags the current selection as a link to sourceRangeName and writes value into it. In a
        /// table the selection must be exactly one cell and tagging-paragraph mode is refused;
        /// cellId is the new folio cache's Id. Outside a table, a paragraph selection is accepted
        /// only in tagging-paragraph mode, and cellId is the DetailBlockId of the created block.
        /// Anything else throws ApplicationException.
        /// </summary>
        public bool TryCreateCellLevelLink(string value, string sourceRangeName, bool isFromTaggingParagraph, out string cellId)
        {
            bool showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = true;

                // Set before any branch so the out parameter has a value on every return path.
                cellId = null;
                Table table = GetParentTable(theDocument.Application.Selection.Range);
                if (table != null && theDocument.Application.Selection.Range.Cells != null)
                {
                    if (theDocument.Application.Selection.Range.Cells.Count == 1)
                    {
                        if (isFromTaggingParagraph)
                        {
                            throw new ApplicationException("Linking information in table using tagging paragraph is currently not supported.");
                        }
                        var currentCell = theDocument.Application.Selection.Range.Cells[1];
                        // If no cell object comes back, the method still returns true, with cellId
                        // null.
                        if (currentCell != null)
                        {
                            var nuggetFolioCache = new DocumentNuggetFolioCache();
                            nuggetFolioCache.ExcelLinkId = sourceRangeName;
                            ApplyMarkupToRange(currentCell.Range, nuggetFolioCache, false, out DetailBlockKey blockKey);
                            cellId = nuggetFolioCache.Id.ToString();
                            UpdateBookMarkValue(cellId, value);
                        }
                        return true;
                    }
                    else
                        throw new ApplicationException("Selection needs to be single cell in a table for cell level linking to work.");
                }
                else if (GetParentParagraph(theDocument.Application.Selection.Range) != null)
                {
                    if (!isFromTaggingParagraph)
                    {
                        throw new ApplicationException($"You must select text and then click View Paragraph Links to apply your link to individual values or words.");
                    }
                    // An empty selection becomes a single space so the markup has a character to
                    // wrap.
                    if (String.IsNullOrEmpty(theDocument.Application.Selection.Range.Text))
                    {
                        var selectionRange = theDocument.Application.Selection.Range;
                        selectionRange.Text = " ";
                        selectionRange.Select();
                    }
                    var nuggetFolioCache1 = new DocumentNuggetFolioCache();
                    nuggetFolioCache1.ExcelLinkId = sourceRangeName;
                    ApplyMarkupToRange(theDocument.Application.Selection.Range, nuggetFolioCache1, false, out DetailBlockKey blockKey1);
                    // Paragraph links use the block key's id as cellId, unlike the table path,
                    // which uses the folio cache Id.
                    cellId = blockKey1.DetailBlockId;
                    if (UpdateBookMarkValue(cellId, value))
                    {
                        //Added to make sure cursor should be at end of the value.
                        Bookmark bookmark = GetBookmark(ConvertGuidStringToBookmarkId(cellId));
                        if (bookmark != null)
                            bookmark.Range.Select();
                    }
                    return true;
                }
                throw new ApplicationException("Failed to create cell level link Info");
            }
            finally
            {
                // Restores ShowHidden and clears undo on every exit, including the
                // ApplicationException paths.
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = showHidden;

                theDocument.UndoClear();
            }
        }

        /// <summary>
        /// Lazily projects the AlternateRange of each entry in the original highlight style cache;
        /// the projection is re-run on each enumeration.
        /// </summary>
        public IEnumerable<Microsoft.Office.Interop.Word.Range> HighlightingCacheRanges
        {
            get
            {
                return highlightInfo.RangeStyleCacheOriginal.Select(s => s.AlternateRange);
            }
        }

        /// <summary>
        /// Shorthand that skips the write when the value is unchanged.
        /// </summary>
        public bool UpdateBookMarkValue(string nfcId, string value)
        {
            return UpdateBookMarkValue(nfcId, value, true);
        }
        /// <summary>
        /// Writes value into the bookmark for nfcId and returns false only when no such bookmark
        /// exists. A value that contains none of the characters in currencyCharaters inherits the
        /// old text's decoration, and with checkifChanged a result equal to the old text returns
        /// true without writing.
        /// </summary>
        public bool UpdateBookMarkValue(string nfcId, string value, bool checkifChanged)
        {
            Bookmark bookmark = GetBookmark(ConvertGuidStringToBookmarkId(nfcId));
            if (bookmark != null)
            {
                //Keeping currency symbol at the starting of value.
                String nfcValue = bookmark.Range.TextValue();
                bool hasCurrencySymbol = false;
                for (int i = 0; i < currencyCharaters.Length; i++)
                {
                    if (value.Contains(currencyCharaters[i]))
                    {
                        hasCurrencySymbol = true;
                        break;
                    }
                }

                if (!hasCurrencySymbol)
                {
                    bool prefixed = false;
                    bool suffixed = false;
                    String currencySymbol = string.Empty;
                    // Decoration is read from the old text. A currency symbol at index 0 counts as
                    // a prefix, and one at index 1 is also taken, for text such as "($50)".
                    // Otherwise a trailing % is kept when the new value has none.
                    if (!String.IsNullOrEmpty(nfcValue) && !String.IsNullOrEmpty(value))
                    {
                        if (currencyCharaters.Contains(nfcValue[0]))
                        {
                            prefixed = true;
                            currencySymbol = nfcValue.Substring(0, 1);
                        }
                        else if (nfcValue.Length >= 2 && currencyCharaters.Contains(nfcValue[1]))
                        {
                            currencySymbol = nfcValue.Substring(1, 1);
                        }
                        else if (!value.Contains("%") && nfcValue[nfcValue.Length - 1] == '%')
                        {
                            suffixed = true;
                        }
                        if (currencySymbol.Length > 0)
                        {
                            // With parentheses, a prefixed symbol stays outside ("$(50)" and
                            // "(60)" give "$(60)") while an index-1 symbol goes inside ("($50)"
                            // and "(60)" give "($60)"). Without parentheses the symbol is
                            // prepended, so "$1,200" and "1,300" give "$1,300".
                            if ((value.Contains("(")) && (value.Contains(")")))
                            //to handle value where it contains ()
                            {
                                if (prefixed)
                                {
                                    value = currencySymbol + value;
                                }
                                else
                                {
                                    value = value.Replace("(", "(" + currencySymbol);
                                }
                            }
                            else
                            {
                                value = currencySymbol + value;
                            }
                        }
                        else if (suffixed)
                        {
                            // Old text "12%" and value "15" give "15%".
                            value = value + nfcValue[nfcValue.Length - 1];
                        }
                    }
                }
                if (checkifChanged && string.Compare(value, nfcValue) == 0)
                    return true;

                bool contentControlprotected = false;
                bool formattingRestricted = false;
                try
                {
                    // Protection is lifted for the write. The first call's out values hold the
                    // original states, and the finally call passes them back to restore them.
                    SetRangeProtectionState(bookmark.Range.Duplicate, false, false, out contentControlprotected, out formattingRestricted);
                    SetRangeValue(bookmark.Range, value, false);
                }
                finally
                {
                    SetRangeProtectionState(bookmark.Range.Duplicate, contentControlprotected, formattingRestricted, out contentControlprotected, out formattingRestricted);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds bookmarks for the table from detailTable. It adds a parent bookmark if the
        /// table range is untagged and optionally clears the children. It then adds one bookmark
        /// per row range, one per header-row cell for columns, and one per body cell. Row and
        /// column numbers are 1-based Word indexes; rows beyond the table are skipped, while a
        /// column beyond the first row's cell count throws. errorMessage is only ever null here, so
        /// a normal return is true.
        /// </summary>
        public bool TryReapplyWordBookmarkToTable(DetailTable detailTable, Table table, bool deleteOrig, out string errorMessage)
        {
            errorMessage = null;

            var showHidden = theDocument.Bookmarks.ShowHidden;
            try
            {
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = true;

                //The detail blocks parent bookmark should exists after a refresh. For the case when we add a bookmark ut wasnt tagged,
                //add an empty bookmark for this table with the detailtable id and we will tag it and set the blockid in the call that got us here.
                if (!IsRangeTagged(table.Range))
                {
                    var bookmarkName = ConvertGuidToBookmarkId(detailTable.MyNuggetFolioCache.Id);
                    object rngObj = table.Range;
                    theDocument.Bookmarks.Add(bookmarkName, ref rngObj);
                }

                if (deleteOrig)
                {
                    //Remove all the children bookmarks that represent the table's children information.
                    DeleteTableChildBookmarks(detailTable, table);
                }

                //Tag all rows from the detail block.
                DocumentNuggetFolioCache[] rows = detailTable.GetRows();
                foreach (DocumentNuggetFolioCache row in rows)
                {
                    if (row.Row <= table.Rows.Count)
                    {
                        Microsoft.Office.Interop.Word.Row tableRow = table.Rows[row.Row];
                        if (tableRow != null)
                        {
                            var bookmarkName = ConvertGuidToBookmarkId(row.Id);
                            object rngObj = tableRow.Range;
                            theDocument.Bookmarks.Add(bookmarkName, ref rngObj);
                        }
                    }
                }

                //Tag all columns from the detail block.
                DocumentNuggetFolioCache[] columns = detailTable.GetColumns();
                foreach (DocumentNuggetFolioCache column in columns)
                {
                    var bookmarkName = ConvertGuidToBookmarkId(column.Id);
                    if (column.Column <= table.Rows[1].Cells.Count)
                    {
                        object rngObj = table.Rows[1].Cells[column.Column].Range;
                        theDocument.Bookmarks.Add(bookmarkName, ref rngObj);
                    }
                    else
                        throw new ApplicationException("Rows/columns were added/deleted in the source file that may cause table corruption. Please change to 'source' formatting and update again.");
                }

                //Tag all cells from the detail block.
                var cellRedirects = new Dictionary<CellAddress, CellAddress>();
                var addedRows = new List<int>();
                DocumentNuggetFolioCache[] cells = detailTable.GetCells();
                // The first pass builds cellRedirects from cache addresses to Word cell addresses.
                // A row with one cell per column maps each address to itself. In a row with fewer
                // cells, every Word cell is keyed by its tagging column index and points to its
                // real ColumnIndex: a cell at ColumnIndex 3 with tagging index 4 turns (row, 4)
                // into (row, 3).
                foreach (DocumentNuggetFolioCache cell in cells)
                {
                    var cellAddress = new CellAddress(cell.Row, cell.Column);
                    if (!cellRedirects.ContainsKey(cellAddress))
                    {
                        if (addedRows.Contains(cell.Row))
                        {
                            cellRedirects[cellAddress] = cellAddress;
                        }

                        if (table.Rows[cell.Row].Cells.Count == table.Columns.Count)
                        {
                            addedRows.Add(cell.Row);
                            cellRedirects[cellAddress] = cellAddress;
                        }
                        else
                        {
                            foreach (Microsoft.Office.Interop.Word.Cell cellInRow in table.Rows[cell.Row].Cells)
                            {
                                int taggingIndex = cellInRow.TaggingColumnIndex();
                                cellRedirects[new CellAddress(cell.Row, taggingIndex)] = new CellAddress(cell.Row, cellInRow.ColumnIndex);
                            }
                        }
                    }
                }
                cells = detailTable.GetCells();
                // The second pass bookmarks only cells that have a redirect; a cache cell whose
                // column matches no tagging index in its row gets no bookmark.
                foreach (DocumentNuggetFolioCache cell in cells)
                {
                    CellAddress tagAddress;
                    if (cellRedirects.TryGetValue(new CellAddress(cell.Row, cell.Column), out tagAddress))
                    {
                        var bookmarkName = ConvertGuidToBookmarkId(cell.Id);
                        object rngObj = table.Rows[tagAddress.Row].Cells[tagAddress.Column].Range;
                        theDocument.Bookmarks.Add(bookmarkName, ref rngObj);
                    }
                }

                return errorMessage == null;
            }
            finally
            {
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = showHidden;

                // Undo is cleared even when the column check throws, after any bookmarks already
                // added.
                theDocument.UndoClear();
            }
        }

        /// <summary>
        /// Deletes every bookmark nested inside the detail table's own bookmark, looked up by
        /// detailTable.Id, and keeps that bookmark. Names are collected first and deleted in a
        /// second loop, so the collection being enumerated is not changed during the loop. Screen
        /// updating and event handling are suspended and restored in finally.
        /// </summary>
        public void DeleteTableChildBookmarks(DetailTable detailTable, Table table)
        {
            var showHidden = theDocument.Bookmarks.ShowHidden;
            var screenUpdating = ScreenUpdating;
            var ignoreEvents = false;

            try
            {
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = true;
                ScreenUpdating = false;
                // The previous ignore state comes back through the out parameter and is restored
                // in finally.
                SetIgnoreEvents(true, out ignoreEvents);

                var bookmark = GetBookmark(ConvertGuidToBookmarkId(detailTable.Id));
                if (bookmark != null)
                {
                    var bookmarksToBeDeleted = new List<string>();
                    foreach (Bookmark subBookmark in bookmark.Range.Bookmarks)
                    {
                        if (!subBookmark.Name.Equals(bookmark.Name) && subBookmark.Range.InRange(bookmark.Range))
                        {
                            bookmarksToBeDeleted.Add(subBookmark.Name);
                        }
                    }
                    foreach (string bookName in bookmarksToBeDeleted)
                    {
                        Bookmark currentBookmark = GetBookmark(bookName);
                        if (currentBookmark != null)
                        {
                            currentBookmark.Delete();
                        }
                    }
                }
                return;
            }
            finally
            {
                theDocument.UndoClear();
                if (!showHidden)
                    theDocument.Bookmarks.ShowHidden = showHidden;

                ScreenUpdating = screenUpdating;
                SetIgnoreEvents(ignoreEvents, out ignoreEvents);
            }
        }
        #endregion

        /// <summary>
        /// Used to determine whether the range is almost at the end of bookmark range.
        /// e.g. If [Some Bookmark|]| is a bookmark range, return true
        /// </summary>
        /// <param name="current">Current range.</param>
        /// <returns>true, if input range is at the end; otherwise, return false.</returns>
        internal bool IsCursorAtOneCharacterBeforeEndMarkup(WdRange current)
        {
            if (theDocument.Application.Selection.Type != WdSelectionType.wdSelectionIP)
                return false; // This is caused by this event is triggered by selection change event, which we are not supporting.

            WdRange duplicate = current.Duplicate;
            duplicate.MoveStart(WdUnits.wdCharacter, -1);
            if ((!String.IsNullOrEmpty(duplicate.Text)) && duplicate.Text.Equals("\r\u0007"))
            {
                return false;
            }

            // Get markup range
            WdRange markuprange = current.Duplicate;
            // Extending one character to the right also finds a markup that starts at the cursor.
            // The result is true only when that markup spans exactly one character.
            markuprange.MoveEnd(WdUnits.wdCharacter);
            WordMarkupLink markup = GetParentMarkupLink(markuprange);
            if (markup == null)
                return false;

            // Check if the range is almost at the end of a bookmark range.
            return ((markup.End - markup.Start) == 1);
        }

        internal void CheckIfUserOverwritingBookmark(KeyEventArgs arg)
        {
        }

        /// <summary>
        /// A bookmark qualifies only when ConvertBookmarkIdToGuid turns its name into a GUID other
        /// than Guid.Empty.
        /// </summary>
        public static bool IsBriterelBookmark(Bookmark bookmark)
        {
            return ConvertBookmarkIdToGuid(bookmark.Name) != Guid.Empty;
        }

        /// <summary>
        /// Static, so one stack is shared by all instances; optimizeAutomationInfoSyncLock is the
        /// lock object declared beside it.
        /// </summary>
        private static readonly Stack<OptimizeAutomationInfo> optimizeAutomationInfoStack =
            new Stack<OptimizeAutomationInfo>();
        private static readonly object optimizeAutomationInfoSyncLock = new object();
        /// <summary>
        /// The characters UpdateBookMarkValue treats as currency symbols, checked one character at
        /// a time.
        /// </summary>
        private static string currencyCharaters = "$£¥€";
    }

    /// <summary>
    /// Records the highlight colors a range had. The parameterless constructor starts the list
    /// empty, and the other constructor chains to it and adds one color.
    /// </summary>
    internal class RangeStyle
    {
        public List<WdColorIndex> DynamicHighlightOrigColors { get; set; }
        public RangeStyle()
        {
            if (DynamicHighlightOrigColors == null)
                DynamicHighlightOrigColors = new List<WdColorIndex>();
        }
        public RangeStyle(WdColorIndex color)
            : this()
        {
            DynamicHighlightOrigColors.Add(color); // The original color (we don't really care that it isn't on a highligh chart, except for undo and light up red)
        }
    }

    /// <summary>
    /// Placing this in a sorted hahshmap requires knowing how to tell if the range IS the same.
    /// The doesn't matter because a mathing can only have one value.
    /// </summary>
    internal class RangeComparer : IComparer<WdRange>
    {
        /// <summary>
        /// Orders by start ascending and, for equal starts, puts the narrower range first: (5,8)
        /// before (5,10), the reverse of MarkupInfo. Only equal start and end give 0, and a null y
        /// sorts before x.
        /// </summary>
        public int Compare(WdRange x, WdRange y)
        {
            if (y == null) return 1;

            int startIndex1 = x.Start;
            int endIndex1 = x.End;
            int startIndex2 = y.Start;
            int endIndex2 = y.End;

            // Look for direct match.
            if (startIndex1 == startIndex2 && endIndex1 == endIndex2)
                return 0;

            // if start 1 is lower than start 2 it goes first.
            if (startIndex1 < startIndex2)
                return -1;
            if (startIndex1 > startIndex2)
                return 1;

            // remaining situation x1 == y1.
            // narrower ranges go first.
            if (endIndex1 > endIndex2)
                return 1;

            // remaining situation x2 < y2.
            return -1;
        }
    }

    /// <summary>
    /// Carries the inputs and results of one table publish. The constructor sets TableBlockId and
    /// ErrorMessage to empty strings and leaves NewTable null.
    /// </summary>
    internal class ExcelLinkWordPublish
    {
        public ExcelLinkWordPublish(Microsoft.Office.Interop.Word.Selection selection, Dictionary<int, string> rowIds, Dictionary<int, string> colIds, string myRangeName, string newFileName)
        {
            Selection = selection;
            TableBlockId = string.Empty;
            ErrorMessage = string.Empty;
            MyRangeName = myRangeName;
            RowIds = rowIds;
            ColIds = colIds;
            NewFileName = newFileName;
        }

        public Microsoft.Office.Interop.Word.Table NewTable { get; set; }
        public string MyRangeName { get; set; }

        public Dictionary<int, string> RowIds { get; set; }
        public Dictionary<int, string> ColIds { get; set; }
        public Microsoft.Office.Interop.Word.Selection Selection { get; set; }

        public string ErrorMessage { get; set; }

        public String TableBlockId { get; set; }

        public String NewFileName { get; set; }
    }
    /// <summary>
    /// Superscript level of one character, saved before a table cell is rewritten and restored
    /// afterwards.
    /// </summary>
    internal class FontInfo
    {
        public int Superscript { get; set; }
    }

    /// <summary>
    /// Snapshot of Word application settings, and the element type of optimizeAutomationInfoStack.
    /// </summary>
    internal class OptimizeAutomationInfo
    {
        /// <summary>
        /// Revisions start in final view with inline mode; every bool starts false.
        /// </summary>
        public OptimizeAutomationInfo()
        {
            RevisionsView = WdRevisionsView.wdRevisionsViewFinal;
            RevisionsMode = WdRevisionsMode.wdInLineRevisions;
        }
        public bool ScreenUpdating { get; set; }
        public bool CheckLanguage { get; set; }

        public bool AutoCorrectCapsLock { get; set; }

        public bool AutoCorrectDays { get; set; }

        public bool AutoCorrectHangul { get; set; }

        public bool AutoCorrectInitialCaps { get; set; }

        public bool AutoCorrectKeyboard { get; set; }

        public bool AutoCorrectSentanceCaps { get; set; }

        public bool AutoCorrectTableCells { get; set; }

        public bool TrackRevisions { get; set; }

        public WdRevisionsView RevisionsView { get; set; }

        public WdRevisionsMode RevisionsMode { get; set; }
        public bool ShowRevisionsAndComments { get; set; }

        public bool BookmarksShowHidden { get; set; }

        public bool ApplicationVisible { get; set; }

        public bool CheckSpellingAsYouType { get; set; }

        public bool CheckGrammarAsYouType { get; set; }

        public bool GeneralPurposeOptimizationsActivated { get; set; }

        public bool TurnOffTrackChangesActivated { get; set; }

        public bool Pagination { get; set; }
    }
}
