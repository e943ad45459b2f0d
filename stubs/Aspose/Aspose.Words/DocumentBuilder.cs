// Stand-in for Aspose.Words.DocumentBuilder: writes text and builds tables at a cursor in a document. The cursor
// starts in the last paragraph of the first section; StartTable puts a table before the cursor's paragraph,
// InsertCell/EndRow/EndTable fill it, and Write adds text with the builder's font to the cursor's paragraph.
using System;
using System.Linq;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        private Paragraph currentParagraph;
        private Table currentTable;
        private Row currentRow;
        private Paragraph paragraphAfterTable;

        public DocumentBuilder(Document doc)
        {
            Document = doc;
            CurrentSection = doc.FirstSection;
            currentParagraph = CurrentSection.Body.ChildNodes.OfType<Paragraph>().LastOrDefault();
            if (currentParagraph == null)
            {
                currentParagraph = new Paragraph();
                CurrentSection.Body.AppendChild(currentParagraph);
            }
            Font = new Font();
            ParagraphFormat = new ParagraphFormat();
            CellFormat = new CellFormat();
        }

        public Document Document { get; }

        public Section CurrentSection { get; }

        public Paragraph CurrentParagraph => currentParagraph;

        /// <summary>The font of the text Write adds.</summary>
        public Font Font { get; }

        /// <summary>The alignment of the paragraph Write writes into.</summary>
        public ParagraphFormat ParagraphFormat { get; }

        /// <summary>The format of the cells InsertCell adds.</summary>
        public CellFormat CellFormat { get; }

        public void Write(string text)
        {
            currentParagraph.ParagraphFormat.Alignment = ParagraphFormat.Alignment;
            currentParagraph.AppendChild(new Run(text) { Font = Font.Clone() });
        }

        public void Writeln(string text)
        {
            Write(text);
            InsertParagraph();
        }

        /// <summary>Ends the cursor's paragraph and moves the cursor to a new one after it.</summary>
        public Paragraph InsertParagraph()
        {
            var paragraph = new Paragraph();
            var parent = currentParagraph.ParentNode;
            var index = parent.ChildNodes.ToList().IndexOf(currentParagraph);
            parent.InsertBefore(paragraph, index + 1 < parent.ChildNodes.Count ? parent.ChildNodes[index + 1] : null);
            currentParagraph = paragraph;
            return paragraph;
        }

        public Table StartTable()
        {
            if (currentTable != null)
            {
                throw new InvalidOperationException("A table is already being built.");
            }
            currentTable = new Table();
            paragraphAfterTable = currentParagraph;
            paragraphAfterTable.ParentNode.InsertBefore(currentTable, paragraphAfterTable);
            return currentTable;
        }

        public Cell InsertCell()
        {
            if (currentTable == null)
            {
                StartTable();
            }
            if (currentRow == null)
            {
                currentRow = new Row();
                currentTable.AppendChild(currentRow);
            }
            var cell = new Cell { CellFormat = CellFormat.Clone() };
            currentParagraph = new Paragraph();
            cell.AppendChild(currentParagraph);
            currentRow.AppendChild(cell);
            return cell;
        }

        public Row EndRow()
        {
            if (currentRow == null)
            {
                throw new InvalidOperationException("No row has been started: call InsertCell first.");
            }
            var row = currentRow;
            currentRow = null;
            return row;
        }

        public Table EndTable()
        {
            if (currentTable == null)
            {
                throw new InvalidOperationException("No table has been started.");
            }
            if (currentRow != null)
            {
                EndRow();
            }
            var table = currentTable;
            currentTable = null;
            currentParagraph = paragraphAfterTable;
            return table;
        }
    }
}
