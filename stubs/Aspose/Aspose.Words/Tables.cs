// Stand-in for Aspose.Words.Tables: a table of rows of cells, each cell holding paragraphs, with the cell width
// the builder sets.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words.Tables
{
    public class CellFormat
    {
        /// <summary>The width in points; 0 leaves the width to the table's layout.</summary>
        public double Width { get; set; }

        internal CellFormat Clone() => (CellFormat)MemberwiseClone();
    }

    public class Table : CompositeNode
    {
        public Table()
        {
            AllowAutoFit = true;
        }

        public bool AllowAutoFit { get; set; }

        public IList<Row> Rows => Children<Row>().ToList();

        public Row FirstRow => Children<Row>().FirstOrDefault();

        public Row LastRow => Children<Row>().LastOrDefault();
    }

    public class Row : CompositeNode
    {
        public IList<Cell> Cells => Children<Cell>().ToList();

        public Cell FirstCell => Children<Cell>().FirstOrDefault();

        public Cell LastCell => Children<Cell>().LastOrDefault();

        public Table ParentTable => ParentNode as Table;
    }

    public class Cell : CompositeNode
    {
        public Cell()
        {
            CellFormat = new CellFormat();
        }

        public CellFormat CellFormat { get; internal set; }

        public IList<Paragraph> Paragraphs => Children<Paragraph>().ToList();

        public Paragraph FirstParagraph => Children<Paragraph>().FirstOrDefault();

        public Row ParentRow => ParentNode as Row;
    }
}
