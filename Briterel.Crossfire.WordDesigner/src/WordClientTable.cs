using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using Word = Microsoft.Office.Interop.Word;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.DesignerControls.HTML_Editor;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Diag = System.Diagnostics;

using System.Xml.Linq;
using Packaging = DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Briterel.Crossfire.WordDesigner
{
    public partial class WordClientTable : ClientDetailTableBase
    {
        /// <summary>
        /// The Word application used for unit conversions.
        /// </summary>
        private Word._Application wordApp;

        /// <summary>
        /// Reference to the Designer document object model, which is wrapped around the 
        /// word document which this table  class is being constructed from.
        /// </summary>
        private WordDesignDocument designDocument;

        /// <summary>
        /// This is the Word.Table that is being wrapped for the given instance. It should never
        /// be null or point to the wrong Word.Table.
        /// </summary>
        public Microsoft.Office.Interop.Word.Table WordTable { get; private set; }

        /// <summary>
        /// This is the total height of the table on the page, with the top of the page being 
        /// at point 0.
        /// </summary>
        public float TableHeight { get; private set; }

        /// <summary>
        /// This is the total width of the table on the page, determined by the largest distance 
        /// between start of first column and end of last column within a row.
        /// </summary>
        public float TableWidth { get; private set; }

        /// <summary>
        /// This is the top of the table on the page, with the top of the page being 
        /// at point 0.
        /// </summary>
        public float TableTop { get; private set; }

        /// <summary>
        /// This is the left of the table on the page, with the left of the page being 
        /// at point 0.
        /// </summary>
        public float TableLeft { get; private set; }

        /// <summary>
        /// This is a bidimensional array of numbers that represents the colspans.
        /// colSpans[i,j] = number of colspans cell in the cell i,j spans to the right. 
        /// All virtual columns will equal the total number of columns in the table.
        /// </summary>
        private int[,] ColSpans { get; set; }

        #region Construction Methods
        /// <summary>
        /// Constructs the Client Table Object for the given detail table.
        /// </summary>
        /// <param name="detailTable"></param>
        /// <param name="wordApp"></param>
        /// <param name="currentDesignDocument"></param>
        public WordClientTable(DetailTable detailTable, Word._Application wordApp, WordDesignDocument currentDesignDocument)
        {
            this.TheTable = detailTable;
            this.wordApp = wordApp;
            designDocument = currentDesignDocument;
        }

        /// <summary>
        /// Constructs the Client Table Object (Wraps the Word Table)
        /// </summary>
        /// <param name="wordApp"></param>
        public WordClientTable(Word.Application wordApp)
        {
            this.wordApp = wordApp;
        }
        #endregion

        /// <summary>
        /// Returns the maximum number of columns in all rows in the given word table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private int GetMaxColumns(Word.Table table)
        {
            int maxColumns = 0;
            foreach (Microsoft.Office.Interop.Word.Row row in table.Rows)
            {
                if (row.Cells.Count > maxColumns)
                {
                    maxColumns = row.Cells.Count;
                }
            }
            return maxColumns;
        }

        /// <summary>
        /// Returns the Word.Row that has the most number of columns.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private Word.Row FindDataRow(Word.Table table, int indexOfBigRow)
        {
            Word.Row dataRow = null;
            if (indexOfBigRow == -1)
            {
                int maxCount = 0;
                int firstRow = 0;
                Dictionary<int, int> dict = new Dictionary<int, int>();
                for (int i = 1; i <= table.Rows.Count; i++)
                {
                    dict.Add(i, table.Rows[i].Cells.Count);
                }
                // Max throws when the table has no rows. In the case of a tie, the earliest row
                // with the most cells is chosen.
                maxCount = dict.Max(x => x.Value);
                firstRow = dict.First(x => x.Value == maxCount).Key;
                dataRow = table.Rows[firstRow];
            }
            else { dataRow = table.Rows[indexOfBigRow]; }
            return dataRow;
        }

        /// <summary>
        /// Returns the Word.Row that has the most number of columns.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public int FindDataRowIndex(Word.Table table)
        {
            int maxCount = 0;
            int firstRow = 0;
            Dictionary<int, int> dict = new Dictionary<int, int>();
            for (int i = 1; i <= table.Rows.Count; i++)
            {
                dict.Add(i, table.Rows[i].Cells.Count);
            }
            maxCount = dict.Max(x => x.Value);
            firstRow = dict.First(x => x.Value == maxCount).Key;

            // This second pass repeats the first with the same result; the value returned is the
            // 1-based index of the first row with the most cells.
            maxCount = 0;
            firstRow = 0;
            dict = new Dictionary<int, int>();
            for (int i = 1; i <= table.Rows.Count; i++)
            {
                dict.Add(i, table.Rows[i].Cells.Count);
            }
            maxCount = dict.Max(x => x.Value);
            firstRow = dict.First(x => x.Value == maxCount).Key;
            return firstRow;
        }

        public int FindOXMLDataRowIndex(DocumentFormat.OpenXml.Wordprocessing.Table table)
        {
            int maxCount = 0;
            int firstRow = 0;
            Dictionary<int, int> dict = new Dictionary<int, int>();

            IList<DocumentFormat.OpenXml.Wordprocessing.TableRow> rows = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ToList();
            int i = 1;
            foreach (var row in rows)
            {
                IList<DocumentFormat.OpenXml.Wordprocessing.TableCell> cells = row.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>().ToList();
                int ci = 0;
                foreach (var cell in cells)
                {
                    // Only the cell that starts a horizontal merge is counted, along with cells
                    // that are not merged; cells that continue a merge have an empty merge value
                    // and are skipped. Example: a row with two plain cells and one merge over
                    // three cells counts 3.
                    if (cell.TableCellProperties == null || cell.TableCellProperties.HorizontalMerge == null || !String.IsNullOrEmpty((cell.TableCellProperties.HorizontalMerge.Val)))
                    {
                        ci++;
                    }
                }
                dict.Add(i, ci);
                i++;
            }
            // Max throws on a table with no rows, since the dictionary is then empty.
            maxCount = dict.Max(x => x.Value);
            firstRow = dict.First(x => x.Value == maxCount).Key;
            return firstRow;
        }

        /// <summary>
        /// Returns the first Word.Row that has the same number of columns as the number of columns calculated via Columns.Count.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private Word.Row FindRowWithMostCells(Word.Table table)
        {
            Word.Row row = null;
            foreach (Microsoft.Office.Interop.Word.Row tmpRow in table.Rows)
            {
                // Only a row whose cell count equals Columns.Count is used. If no row matches, the
                // method returns null and leaves ColumnWidths and TableWidth as they were.
                if (tmpRow.Cells.Count == table.Columns.Count)
                {
                    row = tmpRow;
                    int i = 1;
                    foreach (Microsoft.Office.Interop.Word.Cell cell in tmpRow.Cells)
                    {
                        // Cell widths are in points; they are converted to pixels and truncated,
                        // so TableWidth is the sum of whole pixels and can fall slightly short of
                        // the true width.
                        ColumnWidths[i] = (int)Math.Truncate(wordApp.PointsToPixels(cell.Width));
                        // TableWidth is added to and never reset here, so calling this more than
                        // once on the same instance keeps adding to it.
                        TableWidth += ColumnWidths[i++];
                    }
                    break;
                }
            }

            return row;
        }

        /// <summary>
        /// Returns the first Word.Row after the first row that has the same number of columns as the number of columns calculated via Columns.Count.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private Word.Row FindRowWithMostCellsNotAtFirstPosition(Word.Table table)
        {
            Word.Row row = null;
            int rowNum = 1;
            foreach (Microsoft.Office.Interop.Word.Row tmpRow in table.Rows)
            {
                // The first row is skipped because it is expected to be the hidden column row that
                // this class inserts.
                if (tmpRow.Cells.Count == table.Columns.Count && rowNum > 1)
                {
                    row = tmpRow;
                    int i = 1;
                    foreach (Microsoft.Office.Interop.Word.Cell cell in tmpRow.Cells)
                    {
                        ColumnWidths[i] = (int)Math.Truncate(wordApp.PointsToPixels(cell.Width));
                        // The unrounded point widths are kept next to the pixel widths.
                        ColumnWidthsOriginal[i] = cell.Width;
                        TableWidth += ColumnWidths[i++];
                    }
                    break;
                }
                rowNum += 1;
            }

            return row;
        }

        #region Word File Parsing Helper Methods.
        /// <summary>
        /// This will hide the column row in terms of setting the height to 1 point and turning off
        /// the borders.
        /// </summary>
        /// <param name="firstRow"></param>
        private void FormatColumnRow(ref Word.Row firstRow)
        {
            // An exact one-point height together with a one-point font keeps the column row
            // practically invisible while it still fixes the column widths.
            firstRow.SetHeight((float)1.0, Word.WdRowHeightRule.wdRowHeightExactly);
            firstRow.Range.Font.Size = 1;
            firstRow.Borders.OutsideLineStyle = Word.WdLineStyle.wdLineStyleNone;
            firstRow.Borders.InsideLineStyle = Word.WdLineStyle.wdLineStyleNone;
        }

        /// <summary>
        /// This function add the first row (i.e., column row) to the table.  We will need to add column 
        /// numbers because Word table requires table to be uniform in terms of each row fitting every
        /// column and Word doesnot automatically add another row to make the uniformity.
        /// Since the columns (i.e., cells) in a Word table is not xml addressable, we will need to 
        /// create a new table using the new row numbers and then delete the existing table.
        /// </summary>
        /// <param name="table"></param>
        private void AddFirstRow(ref Word.Table table)
        {
            bool oldAutoFit = table.AllowAutoFit;
            try
            {
                // Auto-fit is turned off while the table is exported and rebuilt so Word does not
                // resize columns in the meantime; the finally block restores it on the table that
                // is current at that point.
                if (oldAutoFit)
                    table.AllowAutoFit = false;

                // Get Package from the table range
                Stream tableStream = OpenXmlDocumentHelper.GetPackageStreamFromRange(table.Range);

                using (WordprocessingDocument myDoc = WordprocessingDocument.Open(tableStream, true))
                {

                    // The package made from the table range is expected to hold this table as the
                    // first table in its body; First() throws if it holds none.
                    DocumentFormat.OpenXml.Wordprocessing.Table tmpTable = myDoc.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().First();

                    AddFirstRowOXML(tmpTable);

                    // The document and the package are both saved and flushed before conversion,
                    // so the flat OPC text includes the inserted row.
                    myDoc.MainDocumentPart.Document.Save();
                    myDoc.Save();
                    XDocument flatOpc = OpenXmlDocumentHelper.OpcToFlatOpc(myDoc);
                    Word.Range tmpRange = table.Range.Duplicate;
                    // The old table is deleted before the rebuilt one is inserted at the same
                    // range, so afterwards the ref parameter must point at the new table and the
                    // old Word.Table object is no longer valid.
                    tmpRange.Tables[1].Delete();
                    tmpRange.InsertXML(flatOpc.ToString());
                    // Callers get the replacement table back through the ref parameter; any
                    // Word.Table reference they captured before this call still points to the
                    // deleted table.
                    table = tmpRange.Tables[1];
                }
            }
            finally
            {
                if (oldAutoFit)
                    table.AllowAutoFit = true;
            }
        }

        public void AddFirstRowOXML(DocumentFormat.OpenXml.Wordprocessing.Table table)
        {
            try
            {
                // The returned index is 1-based and always at least 1, so the -1 check below never
                // applies; if two rows tie on cell count, the first one wins.
                int i = FindOXMLDataRowIndex(table);
                if (i == -1)
                {
                    i = 1;
                }

                DocumentFormat.OpenXml.Wordprocessing.Table tmpTable = table;
                // ElementAt takes a 0-based position, so the 1-based row index is reduced by one.
                DocumentFormat.OpenXml.Wordprocessing.TableRow tmpSourceRow = tmpTable.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ElementAt(i - 1);
                // The clone keeps the widths and spans of the row with the most cells, so the new
                // first row fixes the layout of every column.
                DocumentFormat.OpenXml.Wordprocessing.TableRow tmpNewRow = tmpSourceRow.Clone() as DocumentFormat.OpenXml.Wordprocessing.TableRow;

                foreach (DocumentFormat.OpenXml.Wordprocessing.TableCell tmpCell in tmpNewRow.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>())
                {
                    DocumentFormat.OpenXml.Wordprocessing.FontSize fontSize = new DocumentFormat.OpenXml.Wordprocessing.FontSize() { Val = "2" };

                    // Clear Cell for new content
                    foreach (DocumentFormat.OpenXml.Wordprocessing.VerticalMerge tmpVerticalMerge in tmpCell.Descendants<DocumentFormat.OpenXml.Wordprocessing.VerticalMerge>())
                    {
                        tmpVerticalMerge.Remove();
                    }
                    foreach (DocumentFormat.OpenXml.Wordprocessing.Run tmpRun in tmpCell.Descendants<DocumentFormat.OpenXml.Wordprocessing.Run>().ToList())
                    {
                        tmpRun.Remove();
                    }
                    foreach (DocumentFormat.OpenXml.Wordprocessing.Paragraph tmpParagraph in tmpCell.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().ToList())
                    {
                        tmpParagraph.Remove();
                    }

                    // Each cell needs at least one paragraph to be valid, so one empty paragraph
                    // with a tiny font is added after the old content is cleared.
                    tmpCell.AppendChild<DocumentFormat.OpenXml.Wordprocessing.Paragraph>(new DocumentFormat.OpenXml.Wordprocessing.Paragraph(new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(new DocumentFormat.OpenXml.Wordprocessing.RunProperties() { FontSize = fontSize })));

                    DocumentFormat.OpenXml.Wordprocessing.TableCellBorders tmpCellBorders = new DocumentFormat.OpenXml.Wordprocessing.TableCellBorders()
                    {
                        TopBorder = new DocumentFormat.OpenXml.Wordprocessing.TopBorder() { Val = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Wordprocessing.BorderValues>(DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil) },
                        BottomBorder = new DocumentFormat.OpenXml.Wordprocessing.BottomBorder() { Val = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Wordprocessing.BorderValues>(DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil) },
                        LeftBorder = new DocumentFormat.OpenXml.Wordprocessing.LeftBorder() { Val = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Wordprocessing.BorderValues>(DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil) },
                        RightBorder = new DocumentFormat.OpenXml.Wordprocessing.RightBorder() { Val = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Wordprocessing.BorderValues>(DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil) }
                    };
                    if (tmpCell.TableCellProperties != null)
                    {
                        foreach (DocumentFormat.OpenXml.Wordprocessing.VerticalTextAlignment OXMLAlignment in tmpCell.TableCellProperties.Descendants<VerticalTextAlignment>())
                        {
                            OXMLAlignment.Remove();
                        }
                        // An existing border element is replaced, not added to, so a cell never
                        // ends up with two border sets.
                        if (tmpCell.TableCellProperties.TableCellBorders != null) { tmpCell.TableCellProperties.TableCellBorders = tmpCellBorders; }
                        else { tmpCell.TableCellProperties.Append(tmpCellBorders); }
                    }
                    else
                    {
                        tmpCell.Append(new DocumentFormat.OpenXml.Wordprocessing.TableCellProperties(tmpCellBorders));
                    }
                }

                // Clear properties of row height
                DocumentFormat.OpenXml.Wordprocessing.TableRowHeight tableRowHeight = new DocumentFormat.OpenXml.Wordprocessing.TableRowHeight()
                {
                    HeightType = DocumentFormat.OpenXml.Wordprocessing.HeightRuleValues.Exact,
                    Val = 20
                };

                DocumentFormat.OpenXml.Wordprocessing.TableRowProperties tmpRowProperties = tmpNewRow.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRowProperties>().FirstOrDefault();
                if (tmpRowProperties != null) // If row has RowProperties, check for RowHeights            
                {
                    if (tmpRowProperties.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRowHeight>().Any()) // If row has RowHeight, update it
                    {
                        foreach (DocumentFormat.OpenXml.Wordprocessing.TableRowHeight RowHeight in tmpRowProperties.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRowHeight>())
                        {
                            RowHeight.Val = tableRowHeight.Val;
                            RowHeight.HeightType = tableRowHeight.HeightType;
                        }
                    }
                    else // Add RowHeight element
                        tmpRowProperties.Append(tableRowHeight);
                }
                else // Add RowProperties with RowHeight Element
                {
                    tmpNewRow.TableRowProperties = new DocumentFormat.OpenXml.Wordprocessing.TableRowProperties(tableRowHeight);
                }

                // The hidden row becomes the first row of the table, ahead of all existing rows.
                tmpTable.InsertBefore(tmpNewRow, tmpTable.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().First());
            }
            catch (Exception ex)
            {
                throw new Exception("Error adding first row in AddFirstRowOXML().", ex);
            }
        }



        /// <summary>
        /// Reads the given table, parses it, then adds information to this instance on the fly
        /// as the parsing occurs.  This function adds the first row if it does not end up having one
        /// set after parsing, since this is a client table, and cells must be editable after the party
        /// is over.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool ParseWordTable(ref Word.Table table)
        {
            bool addFirstRow = false;

            if (designDocument != null)
                // If it is not linked to parent markup, then add first row is valid 
                addFirstRow = designDocument.GetParentMarkupLink(table.Range) == null;

            return ParseWordTable(ref table, addFirstRow);
        }
        #endregion

        public int GetCellColSpan(int row, int col)
        {
            // Row and column are 1-based here, as in Word, and ColSpans is 0-based.
            return ColSpans[row - 1, col - 1];
        }

        private float GetRowHeight(Word.Row row)
        {
            int pageCount;
            float rowTop, nextRowTop;
            try
            {
                Microsoft.Office.Interop.Word.Range range = row.Range;

                range.Collapse(Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart);
                pageCount = range.Information[Microsoft.Office.Interop.Word.WdInformation.wdActiveEndPageNumber];
                rowTop = range.Information[Microsoft.Office.Interop.Word.WdInformation.wdVerticalPositionRelativeToPage];

                Microsoft.Office.Interop.Word.Range nextRowRange;
                if (row.IsLast)
                    nextRowRange = row.Range.Paragraphs.Last.Next().Range;
                else
                    nextRowRange = row.Next.Range;

                nextRowRange.Collapse(Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart);
                nextRowTop = nextRowRange.Information[Microsoft.Office.Interop.Word.WdInformation.wdVerticalPositionRelativeToPage];

                // Despite its name, this flag is true when the next row starts on the same page as
                // this row; only then is the difference of the two vertical positions the row
                // height.
                bool pageChanged = (nextRowRange.Information[Microsoft.Office.Interop.Word.WdInformation.wdActiveEndPageNumber] == pageCount);
                if (pageChanged)
                    return nextRowTop - rowTop;
                else
                {
                    // page feed, must calculate it:
                    Microsoft.Office.Interop.Word.PageSetup pageSetup = range.PageSetup;
                    // The row crosses a page break: add the part from the row top down to the
                    // bottom margin on the first page, plus the part from the top margin down to
                    // the next row on the following page. Example: page height 792, bottom margin
                    // 72, row top 700, top margin 72, next row top 100 gives (720 - 700) + 100 -
                    // 72 = 48.
                    return ((pageSetup.PageHeight - pageSetup.BottomMargin) - rowTop) + nextRowTop - pageSetup.TopMargin;
                }
            }
            catch
            {
                // Any failure while reading positions from Word yields -1, so callers must treat a
                // negative height as "unknown" rather than as a real measurement.
                return -1f;
            }

        }

        private float GetTableTop(Word.Table table)
        {
            int pageCount = table.Rows[1].Range.Information[Word.WdInformation.wdActiveEndPageNumber];
            float tableTop = table.Range.Information[Word.WdInformation.wdVerticalPositionRelativeToPage];

            Word.PageSetup pageSetup = table.Range.PageSetup;
            // Each earlier page adds its printable height to the offset. Example: page height 792,
            // margins 72 and 72, table on page 2 at position 100 gives 648 * 1 + 100 = 748 before
            // the top margin is removed.
            float top = ((pageSetup.PageHeight - pageSetup.BottomMargin - pageSetup.TopMargin) * (pageCount - 1)) + tableTop;

            // Removing the top margin makes the value relative to the printable area instead of
            // the paper edge.
            top -= pageSetup.TopMargin;
            return top;
        }

        private float GetTableLeft(Word.Table table)
        {
            float tableLeft = table.Range.Information[Word.WdInformation.wdHorizontalPositionRelativeToPage];
            tableLeft -= table.Range.PageSetup.LeftMargin;
            // The fixed 6 points is taken off the position Word reports for the table range.
            tableLeft -= 6; //Accounting for left column width.
            return tableLeft;
        }

        private static String verticallyMergedCellsError = "Cannot access individual rows in this collection because the table has vertically merged cells";
    }
}
