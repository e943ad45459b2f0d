using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvono.MAX.Common.Utilities;
using ElvaVio.Common;
using ElvaVio.Common.Office;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Briterel.Crossfire.WordDesigner.Extensions
{
    public static class WordExtensions
    {
        public static bool IsInCompatibilityMode(this Word.Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            return doc.Application.ActiveWindow.Caption.ToLower().Contains("[compatibility mode]");
        }

        public static string Value(this Word.Cell cell)
        {
            var value = TextValue(cell.Range);

            // Trailing row, paragraph and end-of-cell markers are stripped from both ends first;
            // any end-of-cell marker left inside the text is then removed as well.
            value = value.Trim(new[] { '\r', '\n', '\u0007' });
            value = value.Replace("\u0007", string.Empty);

            return value;
        }

        public struct GetHtmlInformation
        {
            public string HtmlFileNamePath;
            public string DocxFileNamePath;
            public string HTML;
        }

        /// <summary>
        /// Returns a zero-based tagging column. When the row has as many cells as the table has
        /// columns, Word's own ColumnIndex is used; otherwise merged cells are resolved by
        /// comparing cell widths.
        /// </summary>
        public static int TaggingColumnIndex(this Word.Cell cell)
        {
            var table = cell.Range.Tables[1];
            int cells = 0;
            bool indexException = false;
            
            try
            {
                // Reading Row.Cells on a cell in a vertically merged table throws, and that
                // exception is the only signal used to pick the vertical-merge path.
                cells = cell.Row.Cells.Count;
            }
            catch (Exception) // Its vertically merged.
            {
                indexException = true;
            }

            // Not vertically merged and no tables within the cell rows.
            if (!indexException && cells == table.Columns.Count)
                return cell.ColumnIndex;

            // If this method throws the above exception, this method will catch
            // it and handle the index count without excpetion.
            if (indexException)
                return cell.GetTaggingColumnIndexVerticallyMerged(table);

            return cell.GetTaggingColumnIndexNoVerticalMerge(table);
        }

        /// <summary>
        /// Treats the widths of the first row that has a full set of cells as the column grid. For
        /// example, with grid widths 50, 50, 100, a cell 100 wide spans two columns.
        /// </summary>
        private static int GetTaggingColumnIndexNoVerticalMerge(this Word.Cell cell, Word.Table table)
        {
            var numColumns = table.Columns.Count;
            var firstRowWidths = new float[numColumns];

            // If no row has a full set of cells, every grid width stays zero, so any positive cell
            // width is read as spanning to the end of the grid.
            foreach (Word.Row row in table.Rows)
            {
                var cells = row.Cells;
                if (cells.Count == numColumns)
                {
                    for (var cellIndex = 1; cellIndex <= cells.Count; cellIndex++)
                    {
                        var tableCell = cells[cellIndex];
                        firstRowWidths[cellIndex - 1] = tableCell.Width;
                    }

                    break;
                }
            }

            int arrayIndex = 0;
            
            int columnIndex = cell.ColumnIndex;

            Word.Row workingRow = cell.Row;
            // The loop adds up the spans of every cell in the row, up to and including the target
            // cell. For that reason the result is the zero-based index of the column just after
            // that cell's span.
            for (int i = 1; i <= columnIndex; i++)
            {
                Word.Cell workingCell = workingRow.Cells[i];
                int colSpan = 1;

                // Compare to the width of the working cell in the frist row to get the 'colSpan'
                float workingCellWidth = workingCell.Width;
                if (workingCellWidth > firstRowWidths[arrayIndex])
                {
                    colSpan = 0;
                    var j = arrayIndex;
                    var totalSpan = 0f;
                    bool exitLoop = false;
                    while (!exitLoop)
                    {
                        totalSpan += firstRowWidths[j];
                        // Rounding to two decimals stops float drift from making a total of 99.99
                        // fall short of a 100-wide cell.
                        totalSpan = (float) Math.Round(totalSpan, 2);
                        j++;
                        colSpan++;

                        // The check against the array length stops the loop at the last grid
                        // column when a cell is wider than all the remaining columns.
                        if (totalSpan >= workingCellWidth || j == firstRowWidths.Length)
                            exitLoop = true;
                    }
                }

                arrayIndex += colSpan;
            }

            return arrayIndex;
        }

        /// <summary>
        /// When tagging horizontally merged cells, the simply determining the column index does
        /// not work because the widths of the cells in the first row and the cells in the defined
        /// column will not match up. We must determine the index by greedily determining the width
        /// of each cell until reaching the index of the defined cell. During this process, a variable
        /// is kept tracking the number of 'columns' that have been surpassed because of horizontally
        /// merged cells in a row.
        /// <param name="cell">The cell within the table to obtain the tagging column index.</param>
        /// <param name="table">The table that must be defined early due to this method potentially
        /// throwing a COMException if the cell is vertically merged.</param>
        /// </summary>
        private static int GetTaggingColumnIndexVerticallyMerged(this Word.Cell cell, Word.Table table)
        {
            // The table is walked through Cell.Next because Rows cannot be enumerated when cells
            // are vertically merged. A new list is started each time RowIndex changes, so the
            // lists assume that cells come in row order.
            var cellWidths = new List<List<float>>();

            var rowIndex = 0;
            for (var c = table.Cell(1, 1); c != null; c = c.Next)
            {
                if (c.RowIndex != rowIndex)
                {
                    cellWidths.Add(new List<float>());
                    rowIndex++;
                }

                cellWidths[rowIndex - 1].Add(c.Width);
            }

            // The row with the most cells is taken as the column grid.
            var firstRowWidths = cellWidths.Where(x => x.Count == cellWidths.Max(y => y.Count)).FirstOrDefault().ToArray();

            /*
             * This is a bit of a hack
             * This is still assuming that the very first cell is defined in the first row of the table.
            */
            var firstCell = cell;
            // This walks back to the first cell of the target's row. The width walk below then
            // starts from that cell and moves forward with Next.
            while (firstCell != null)
            {
                var nextCell = firstCell.Previous;
                if (nextCell == null || nextCell.RowIndex != firstCell.RowIndex)
                {
                    break;
                }

                firstCell = nextCell;
            }

            int arrayIndex = 0;

            for (int i = 1; i <= cell.ColumnIndex; i++)
            {
                /*
                * Compare to the width of the working cell in the first row to get the 'colSpan'
                */
                int colSpan = 1;
                if (firstCell.Width > firstRowWidths[arrayIndex])
                {
                    colSpan = 0;

                    var j = arrayIndex;
                    var totalSpan = 0f;
                    bool exitLoop = false;
                    while (!exitLoop)
                    {
                        totalSpan += firstRowWidths[j];
                        totalSpan = (float)Math.Round(totalSpan, 2);
                        j++;
                        colSpan++;

                        if (totalSpan >= firstCell.Width || j == firstRowWidths.Length)
                            exitLoop = true;
                    }
                }

                arrayIndex += colSpan;
                firstCell = firstCell.Next;

            }

            return arrayIndex;
        }
        
        /// <summary>
        /// Determines a cell's row index for tagging be setting the index to '0' if the row index
        /// is equal to '1'.
        /// </summary>
        /// <param name="cell">The cell to determine the row index from.</param>
        /// <returns>If the cell's rowindex is '1', return '0'.  Originally wrote this because the tagging
        /// dianogal of a table was off by '1', and had to have this here in order to get that ball back
        /// on course.</returns>
        public static int TaggingRowIndex(this Word.Cell cell)
        {
            // Row 1 is mapped to 0, while every other row keeps its one-based index, so row 2
            // stays 2.
            return cell.RowIndex == 1 ? 0 : cell.RowIndex;
        }

        /// <summary>
        /// Determines a row's index for tagging be setting the index to '0' if the index is equal to '1'.
        /// </summary>
        /// <param name="row">The Row to determine the index from.</param>
        /// <returns>If the row's index is '1', return '0'.</returns>
        public static int TaggingIndex(this Word.Row row) 
        {
            return row.Index == 1 ? 0 : row.Index;
        }

        /// <summary>
        /// Determines whether the given Word table has vertically merged cells.
        /// </summary>
        /// <remarks>
        /// Word does not expose a simple property indicating whether any of a table's cells are vertically merged, so this method
        /// uses the exception that Word will throw when iterating the table's row's when the table has vertically merged cells as an
        /// indicator.  Unfortunately this approach will yield false positives for any number of reasons:
        ///   * GoTo.Rows is not a zero-based collection so GoTo.Rows(0) doesn't exist and will throw the 'vertically merged' COMException
        /// </remarks>
        public static bool HasVerticallyMergedCells(this Word.Table table)
        {
            try
            {
                // Only the enumerator is requested; no row is read. Any COMException is taken to
                // mean that merged cells exist.
                table.Rows.GetEnumerator();
                return false;
            }
            catch (COMException comException)
            {
                Logger.WriteInformation("HasVerticallyMergedCells threw exception {0}.  Assuming vertically merged cells exists.", comException.Message);
                return true;
            }
        }
        
        /// <summary>
        /// Determines whether the given Word table has horizontally merged cells.
        /// </summary>
        /// <remarks>
        /// Word does not expose a simple property indicating whether any of a table's cells are horizontally merged, so this method
        /// uses the exception that Word will throw when iterating the table's columns when the table has horizontally merged cells as an
        /// indicator.  Unfortunately this approach will yield false positives for any number of reasons:
        ///   * GoTo.Columns is not a zero-based collection so GoTo.Columns(0) doesn't exist and will throw the 'horizontally merged' COMException
        /// </remarks>
        public static bool HasHorizontallyMergedCells(this Word.Table table)
        {
             try
            {
                table.Columns.GetEnumerator();
                return false;
            }
            catch (COMException comException)
            {
                Logger.WriteInformation("HasHorizontallyMergedCells threw exception {0}.  Assuming horizontally merged cells exists.", comException.Message);
                return true;
            }
        }
        
        /// <summary>
        /// Copies the source table's style to the target table
        /// </summary>
        public static void MigrateStyle(this Word.Table sourceTable, Word.Table targetTable)
        {
            var sourceRange = sourceTable.Range;
            var targetRange = targetTable.Range;

            // Space after is copied first, so it is always applied, even when the font-name branch
            // returns early.
            targetRange.ParagraphFormat.SpaceAfter = sourceRange.ParagraphFormat.SpaceAfter;
            // When the table-wide font names differ, the source name is applied to the whole
            // target range and the method stops there.
            if (targetRange.Font.Name != sourceRange.Font.Name)
            {
                targetRange.Font.Name = sourceRange.Font.Name;
                return;
            }

            // An empty font name means the source range mixes fonts, so fonts are copied at a
            // finer level.
            if (string.IsNullOrEmpty(sourceRange.Font.Name)) // if its some custom font then just migrate it.
            {
                if (!targetTable.HasVerticallyMergedCells() && !sourceTable.HasVerticallyMergedCells())
                {
                    var sourceRows = sourceRange.Rows;
                    var targetRows = targetRange.Rows;

                    for (var i = 1; i <= targetRows.Count; i++)
                    {
                        var targetExpandableCellRange = targetRows[i].Range;
                        var targetExpandableCell = targetExpandableCellRange.Font;
                        // Every target row gets the font of the first source row, not the font of
                        // the matching source row.
                        if (targetExpandableCell.Name != sourceRows[1].Range.Font.Name)
                        {
                            targetExpandableCell.Name = sourceRows[1].Range.Font.Name;
                        }
                    }

                    return;
                }

                // At this point we know that at least one table has vertically merged cells so we cannot
                // reliably use the Row object to assume they will match up.  So we must iterate the cells
                // instead.
                for (Word.Cell sourceCell = sourceTable.Cell(1, 1), targetCell = targetTable.Cell(1, 1);
                     targetCell != null && sourceCell != null; targetCell = targetCell.Next, sourceCell = sourceCell.Next)
                {
                    if (targetCell.Range.Font.Name != sourceCell.Range.Font.Name)
                    {
                        targetCell.Range.Font.Name = sourceCell.Range.Font.Name;
                    }
                }
            }
        }
        
        public static bool StartsWithTable(this Word.Range workingRange)
        {
            if (workingRange == null)
            {
                throw new ArgumentNullException("workingRange");
            }

            return workingRange.Tables.Count > 0 && workingRange.Tables[1].Range.Start == workingRange.Start;
        }
        
        /// <summary>
        /// Inserts a blank paragraph before the range that also will be formatted so that
        /// the paragraph cannot affect the layout of the sheet.
        /// </summary>
        public static Word.Paragraph InsertHiddenParagraphBefore(this Word.Range range)
        {
            var oldScreenUpdating = range.Document.Application.ScreenUpdating;
            try
            {
                range.Document.Application.ScreenUpdating = false;
                var workingRange = range.Duplicate;
                workingRange.Collapse(Word.WdCollapseDirection.wdCollapseStart);

                Word.Paragraph result = null;
                // At the start of the document, or inside a content control that does not begin
                // with a table, there is no earlier paragraph to add after, so the paragraph is
                // inserted at the range itself.
                if (workingRange.Start == 0 || (workingRange.ParentContentControl != null &&
                                                !workingRange.StartsWithTable()))
                {
                    var inserted = false;

                    // When the range is exactly one table, a row is duplicated and split off, then
                    // the leftover table is deleted. This leaves a plain paragraph ahead of the
                    // table.
                    if (range.Tables.Count > 0 && range.Start == range.Tables[1].Range.Start &&
                        range.End == range.Tables[1].Range.End)
                    {
                        inserted = true;
                        range.Tables[1].Rows.Add(range.Tables[1].Rows[1]);
                        range.Tables[1].Split(2);
                        range.Tables[1].Delete();
                        result = range.Paragraphs[1];
                    }

                    if (!inserted)
                    {
                        result = range.Document.Content.Paragraphs.Add(workingRange);
                        // Moves the range past the new paragraph so that the caller's range no
                        // longer covers it.
                        range.Start = result.Range.End;
                        if (range.Start != result.Range.End)
                        {
                            range.SetRange(result.Range.End, range.End);
                        }
                    }
                }
                else if (workingRange.StartsWithTable())
                {
                    // Steps back one character out of the table, so the new paragraph lands before
                    // the table and not inside a cell.
                    workingRange.Move(Word.WdUnits.wdCharacter, -1);
                    workingRange.InsertParagraphAfter();
                    result = workingRange.Paragraphs.Last.Next();
                }
                else
                {
                    if (workingRange.ParentContentControl == null)
                    {
                        if (workingRange.End == workingRange.Document.Content.End ||
                            workingRange.End == workingRange.Document.Content.End - 1)
                        {
                            return null;
                        }
                    }

                    workingRange.InsertParagraphAfter();
                    result = workingRange.Paragraphs.Last.Next();
                }

                // Format newly inserted paragraph
                var workingRangeCollapseStart = result.Range.Duplicate;

                workingRangeCollapseStart.Collapse(Word.WdCollapseDirection.wdCollapseStart);
                // A 1-point font with zero spacing keeps the paragraph from affecting layout.
                // IsHiddenParagraphInserted tests for these same values.
                result.Range.Font.Size = 1;
                result.Format.SpaceBeforeAuto = 0;
                result.Format.SpaceAfterAuto = 0;
                result.Format.SpaceBefore = 0;
                result.Format.SpaceAfter = 0;
                return result;
            }
            finally
            {
                range.Document.Application.ScreenUpdating = oldScreenUpdating;
            }
        }
        
        /// <summary>
        /// Inserts hidden paragraph after table and makes hidden paragraph before
        /// the table from the next following Range. This function is made to work with
        /// the originating table, which would not work with the regular function.
        /// </summary>
        /// <param name="table"></param>
        public static void InsertHiddenParagraphBeforeNextTable(this Word.Table table)
        {
            var workingRange = table.Range.Duplicate;
            var workingDoc = workingRange.Document;
            var workingApp = workingDoc.Application;
            var oldScreenUpdating = workingApp.ScreenUpdating;
            var tempRange = workingRange;

            try
            {
                if (oldScreenUpdating)
                {
                    workingApp.ScreenUpdating = false;
                }

                // Loop twice
                for (int ctr = 1; ctr < 3; ctr++)
                {
                    if (tempRange != null)
                    {
                        tempRange = tempRange.Next(Word.WdUnits.wdParagraph);
                    }

                    // Insert hidden paragraph after table
                    if (tempRange != null)
                    {
                        var collection = tempRange.Tables;
                        if (collection != null && collection.Count > 0)
                        {
                            workingRange.InsertHiddenParagraphAfter(true);
                        }
                    }
                }
            }
            finally
            {
                if (workingApp.ScreenUpdating != oldScreenUpdating)
                {
                    workingApp.ScreenUpdating = oldScreenUpdating;
                }
            }
        }

        /// <summary>
        /// Inserts a blank paragraph after the range that also will be formatted so that
        /// the paragraph cannot affect the layout of the sheet.
        /// </summary>
        public static Word.Paragraph InsertHiddenParagraphAfter(this Word.Range range)
        {
            return InsertHiddenParagraphAfter(range, false);
        }

        /// <summary>
        /// Inserts a blank paragraph after the range that also will be formatted so that
        /// the paragraph cannot affect the layout of the sheet.
        /// </summary>
        public static Word.Paragraph InsertHiddenParagraphAfter(this Word.Range range, bool AllowMultipleHiddenRows)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            var document = range.Document;
            var application = document.Application;
            var oldScreenUpdating = application.ScreenUpdating;

            try
            {
                if (oldScreenUpdating)
                {
                    application.ScreenUpdating = false;
                }

                var workingRange = range.Duplicate;
                workingRange.Collapse(Word.WdCollapseDirection.wdCollapseEnd);
                var paragraphs = workingRange.Paragraphs;
                var lastParagraph = paragraphs.Last;

                // Unless multiple hidden paragraphs are allowed, nothing is inserted when the
                // paragraph at the range end already has the hidden formatting. In that case the
                // existing paragraph is returned.
                if (AllowMultipleHiddenRows || !IsHiddenParagraphInserted(workingRange))
                {
                    workingRange.InsertParagraphAfter();
                    paragraphs = workingRange.Paragraphs;
                    lastParagraph = paragraphs.Last;
                    var newParagraphRange = lastParagraph.Range;
                    var newParagraphFormat = lastParagraph.Format;
                    var newParagraphFont = newParagraphRange.Font;
                    newParagraphFont.Size = 1;
                    newParagraphFormat.SpaceBeforeAuto = 0;
                    newParagraphFormat.SpaceAfterAuto = 0;
                    newParagraphFormat.SpaceBefore = 0;
                    newParagraphFormat.SpaceAfter = 0;
                }

                return lastParagraph;
            }
            finally
            {
                if (application.ScreenUpdating != oldScreenUpdating)
                {
                    application.ScreenUpdating = oldScreenUpdating;
                }
            }
        }

        /// <summary>
        /// Recognises a hidden paragraph only by a font size of 1 and all four spacing values at 0,
        /// matching the formatting applied on insert.
        /// </summary>
        private static bool IsHiddenParagraphInserted(Word.Range range)
        {
            var tmpRange = range.Duplicate;
            var paragraphs = tmpRange.Paragraphs;
            var lastParagraph = paragraphs.Last;
            var tmpParagraphRange = lastParagraph.Range;
            var tmpParagraphFormat = lastParagraph.Format;
            var tmpParagraphFont = tmpParagraphRange.Font;
            if (tmpParagraphFont.Size == 1)
            {
                if (tmpParagraphFormat.SpaceAfter.Equals(0))
                {
                    if (tmpParagraphFormat.SpaceBefore.Equals(0))
                    {
                        if (tmpParagraphFormat.SpaceBeforeAuto.Equals(0))
                        {
                            if (tmpParagraphFormat.SpaceAfterAuto.Equals(0))
                            {
                                return true;
                            }
                        }

                    }
                }
            }

            return false;
        }

        public static string TextValue(this Word.Range range)
        {
            string result = "";
            using (new CursorHelper())
            {
                var start = range.Start;
                var end = range.End;
                Word.Document doc = range.Document;

                result = range.Text;
                result = result == null ? string.Empty :
                result.Replace("\x0007", "").Replace("\v", "\r").Replace("^", "&amp;#94;");

                Word._Application app = range.Application;
                Word._Document document = app.ActiveDocument;
                // The revisions view and mode are read from the active document's window, not
                // necessarily from the document that owns the range.
                Word.WdRevisionsView view = document.ActiveWindow.View.RevisionsView;
                Word.WdRevisionsMode mode = document.ActiveWindow.View.RevisionsMode;
                if (doc.ShowRevisions && result != string.Empty)
                {
                    Word.Revisions revisions = doc.Range(start, end).Revisions;
                    StringBuilder resultBuilder = new StringBuilder(result);
                    resultBuilder.Replace("\x0007", "");
                    // Offsets move left by the length of the text already removed, so later
                    // revision positions still point at the right characters. For example, with
                    // range start 10 and 3 characters already deleted, a revision at 20 maps to
                    // index 7.
                    int deletedSoFar = 0;

                    for (int i = 1, n = revisions == null ? 0 : revisions.Count; i <= n; i++)
                    {
                        Word.Revision rev = revisions[i];
                        Word.Range rng = rev.Range;
                        int? revStart = rng.Start;
                        if (rng.InRange(range))
                        {
                            if (rev.Type == Word.WdRevisionType.wdRevisionDelete && (mode != Word.WdRevisionsMode.wdBalloonRevisions
                                || view == Word.WdRevisionsView.wdRevisionsViewOriginal))
                            {
                                string revText = rng.Text;
                                if (revText == null)
                                    revText = string.Empty;

                                int revLength = revText.Length;
                                int strLength = resultBuilder.Length;
                                var deleteIndex = revStart - start - deletedSoFar;
                                // Removal happens only when the whole revision text fits inside
                                // the current string; otherwise the revision is skipped.
                                if (deleteIndex >= 0 && deleteIndex <= strLength && strLength >= deleteIndex + revLength
                                    && revText != string.Empty)
                                {
                                    resultBuilder.Remove((int)deleteIndex, revLength);
                                    deletedSoFar += revLength;
                                }
                            }
                            else  // This is insertion revision
                            if (rev.Type == Word.WdRevisionType.wdRevisionInsert && mode == Word.WdRevisionsMode.wdBalloonRevisions
                                && view == Word.WdRevisionsView.wdRevisionsViewOriginal)
                            {
                                string revText = rng.Text;
                                if (revText == null)
                                    revText = string.Empty;

                                int strLength = resultBuilder.Length;
                                var insertIndex = revStart - start - deletedSoFar;
                                if (insertIndex >= 0 && insertIndex <= strLength && revText != string.Empty)
                                {
                                    resultBuilder.Insert((int)insertIndex, revText);
                                }
                            }
                        }
                    }
                    result = resultBuilder.ToString();
                }
            }
            // All line breaks are removed, not just those at the ends, so multi-paragraph text
            // comes back as a single line.
            return result.Trim().Replace("\r", "").Replace("\n", "").Replace("\x0007", "");
        }

        public static bool FindValue(this Word.Range range, string value, bool matchCase)
        {
            var position = -1;
            var end = -1;

            // Word sometimes appends a paragraph's ending marker during an interop call, resulting in the exception:
            // The object has been deleted or doesn't exist.
            var workingRange = range.Duplicate;
            // A range ending in an end-of-cell marker is collapsed before Find runs. Find then
            // searches forward from that start point, and the match is accepted only if it lies
            // inside the original range.
            if (workingRange.Text?.EndsWith("\r\x0007") == true)
            {
                workingRange.Collapse(Word.WdCollapseDirection.wdCollapseStart);
            }

            var exists = workingRange.Find.Execute(value, matchCase);
            if (exists && workingRange.InRange(range))
            {
                range.SetRange(workingRange.Start, workingRange.End);
                position = workingRange.Start;
            }
            else
            {
                // Fallback is a plain ordinal substring search; match case is ignored here.
                var rangeText = range.Text?.Replace("\r\x0007", " ") ?? string.Empty;
                position = rangeText.IndexOf(value);
                Word.WdRevisionsView view = range.Application.ActiveDocument.ActiveWindow.View.RevisionsView;
                if (position > -1)
                {
                    end = position + value.Length;
                    if (range.Revisions != null & range.Revisions.Count > 0)
                    {
                        Word._Document document = range.Document;
                        object start1 = range.Start;
                        object end1 = range.End;
                        var rgnew = document.Range(ref start1, ref end1);
                        if (rgnew.Start != range.Start || rgnew.End != range.End)
                        {
                            rgnew = range.Duplicate;
                        }
                        foreach (Word.Revision rev in rgnew.Revisions)
                        {
                            if (
                                (view != Word.WdRevisionsView.wdRevisionsViewOriginal &&
                                    rev.Type == Word.WdRevisionType.wdRevisionDelete
                                    || view == Word.WdRevisionsView.wdRevisionsViewOriginal &&
                                        rev.Type == Word.WdRevisionType.wdRevisionInsert) &&
                                (rev.Range.Start >= range.Start && rev.Range.Start <= range.End ||
                                    rev.Range.End >= range.Start && rev.Range.End <= range.End))
                            {
                                int relativeRevisionPositionStart = rev.Range.Start - range.Start;
                                int relativeRevisionPositionEnd = rev.Range.End - range.Start;
                                int revisedTextLength = rev.Range.End - rev.Range.Start;
                                // The match is shifted by the length of each revision that starts
                                // before it or inside it, so text visible in the current view maps
                                // back to document offsets.
                                if (relativeRevisionPositionStart <= position)
                                {
                                    position += revisedTextLength;
                                    end += revisedTextLength;
                                }
                                else if (relativeRevisionPositionStart <= end)
                                {
                                    end += revisedTextLength;
                                }
                            }
                        }
                    }

                    // End is set before Start, because moving Start first could pass the old End.
                    range.End = end + range.Start;
                    range.Start = position + range.Start;
                }
            }

            return position > -1;
        }

        /// <summary>
        /// Orders ranges by start position, then by end. A null other counts as smaller.
        /// </summary>
        public static int CompareTo(this Word.Range r, Word.Range other)
        {
            if (other == null)
            {
                return 1;
            }

            var mStart = r.Start;
            var mEnd = r.End;

            var oStart = other.Start;
            var oEnd = other.End;

            if (mStart < oStart)
            {
                return -1;
            }
            else if (mStart > oStart)
            {
                return 1;
            }
            else // Starts are the same, see which ends first.
            {
                if (mEnd < oEnd) // Then CompareTo Other is Larger.
                {
                    return -1;
                }
                if (mEnd > oEnd) // Then Comparee is Larger.
                {
                    return 1;
                }
                else // They are identical, return 0
                {
                    return 0;
                }
            }
        }

        #region comparison
        /// <summary>
        /// a not-really-sane relaxed comparison between two ranges.
        /// </summary>
        public static bool Equals_LooseLogic(this Word.Range r, Word.Range other)
        {
            try
            {
                if (other == null && r == null)
                    return true;
                // Exactly one of the two ranges is null.
                if (r == null ^ other == null)
                    return false;

                // Starts and ends may each differ by one, or one range may contain the other; in
                // every case the texts must be equal for a match.
                if (r.Start == other.Start || r.Start == other.Start + 1
                    || r.Start == other.Start - 1)
                {
                    if ((r.End == other.End || r.End == other.End + 1
                        || r.End == other.End - 1) && string.Compare(r.Text, other.Text) == 0)
                        return true;
                }
                else
                 if (r.Start <= other.Start && r.End >= other.End)
                {
                    if (string.Compare(r.Text, other.Text) == 0)
                        return true;
                }
                else
                if (other.Start == r.Start || other.Start == r.Start + 1
                    || other.Start == r.Start - 1)
                {
                    if ((other.End == r.End || other.End == r.End + 1
                        || other.End == r.End - 1) && string.Compare(other.Text, r.Text) == 0)
                        return true;
                }
                else
                 if (other.Start <= r.Start && other.End >= r.End)
                {
                    if (string.Compare(other.Text, r.Text) == 0)
                        return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                // Any interop failure is logged and treated as not equal.
                Logger.LogException(ex);
                return false;
            }
        }

        private static readonly object HtmlSync = new object();
        #endregion comparison

        public static string GetOpenXML(this Word.Range range)
        {
            var result = range.WordOpenXML;
            result = range.WordOpenXML;

            return result;
        }
        
        public static bool HasMarkupBookmarkForExactRange(this Word.Range range)
        {
            var markupId = string.Empty;

            foreach (var bookmark in from Word.Bookmark bookmark in range.Bookmarks
                                     where bookmark.Range.Start == range.Start && bookmark.Range.End == range.End
                                     select bookmark)
            {
                markupId = bookmark.Name;
                break;
            }

            // Only the first bookmark that covers exactly the same span is checked, and its name
            // must convert to a non-empty GUID.
            return !string.IsNullOrEmpty(markupId) && WordDesignDocument.ConvertBookmarkIdToGuid(markupId) != Guid.Empty;
        }

    }
}
