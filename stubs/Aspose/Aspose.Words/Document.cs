// Stand-in for Aspose.Words.Document: a document of sections (a new one holds one section with one empty
// paragraph) saved as a .docx through DocumentFormat.OpenXml, with its paragraphs, runs and tables.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class Document : CompositeNode
    {
        public Document()
        {
            var section = new Section();
            section.Body.AppendChild(new Paragraph());
            AppendChild(section);
        }

        public Section FirstSection => ChildNodes.OfType<Section>().FirstOrDefault();

        /// <summary>Saves the document as a Word (.docx) file.</summary>
        public void Save(string fileName)
        {
            // Always writes a .docx package, whatever the file name's extension; Aspose.Words
            // instead picks the save format from the extension.
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                Save(stream);
            }
        }

        /// <summary>Saves the document as a Word (.docx) package into the stream.</summary>
        public void Save(Stream stream)
        {
            using (var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                var mainPart = package.AddMainDocumentPart();
                var body = new W.Body();
                foreach (var section in ChildNodes.OfType<Section>())
                {
                    foreach (var node in section.Body.ChildNodes)
                    {
                        body.AppendChild(Convert(node));
                    }
                }
                mainPart.Document = new W.Document(body);
                mainPart.Document.Save();
            }
        }

        private static OpenXmlElement Convert(Node node)
        {
            var table = node as Table;
            return table != null ? ConvertTable(table) : ConvertParagraph((Paragraph)node);
        }

        private static W.Paragraph ConvertParagraph(Paragraph paragraph)
        {
            var result = new W.Paragraph();
            if (paragraph.ParagraphFormat.Alignment != ParagraphAlignment.Left)
            {
                var alignment = paragraph.ParagraphFormat.Alignment == ParagraphAlignment.Center ? W.JustificationValues.Center
                    : paragraph.ParagraphFormat.Alignment == ParagraphAlignment.Right ? W.JustificationValues.Right
                    : W.JustificationValues.Both;
                result.AppendChild(new W.ParagraphProperties(new W.Justification { Val = alignment }));
            }
            // Only a run's font name, bold, italic and size are saved, and only alignment from the
            // paragraph format; Aspose.Words also saves the other font and paragraph settings,
            // such as underline or colour.
            foreach (var run in paragraph.ChildNodes.OfType<Run>())
            {
                var wordRun = new W.Run();
                var properties = new W.RunProperties();
                if (run.Font.Name != null)
                {
                    properties.AppendChild(new W.RunFonts { Ascii = run.Font.Name, HighAnsi = run.Font.Name });
                }
                if (run.Font.Bold)
                {
                    properties.AppendChild(new W.Bold());
                }
                if (run.Font.Italic)
                {
                    properties.AppendChild(new W.Italic());
                }
                if (run.Font.Size > 0)
                {
                    properties.AppendChild(new W.FontSize { Val = ((int)Math.Round(run.Font.Size * 2)).ToString(CultureInfo.InvariantCulture) });
                }
                if (properties.HasChildren)
                {
                    wordRun.AppendChild(properties);
                }
                wordRun.AppendChild(new W.Text(run.Text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
                result.AppendChild(wordRun);
            }
            return result;
        }

        private static W.Table ConvertTable(Table table)
        {
            var result = new W.Table();
            // Every table gets the same thin single borders on all sides and between cells here,
            // whatever borders were set; Aspose.Words saves the borders the table itself was
            // given.
            const W.BorderValues single = W.BorderValues.Single;
            result.AppendChild(new W.TableProperties(
                new W.TableBorders(
                    new W.TopBorder { Val = single, Size = 4 }, new W.LeftBorder { Val = single, Size = 4 },
                    new W.BottomBorder { Val = single, Size = 4 }, new W.RightBorder { Val = single, Size = 4 },
                    new W.InsideHorizontalBorder { Val = single, Size = 4 }, new W.InsideVerticalBorder { Val = single, Size = 4 }),
                new W.TableLayout { Type = table.AllowAutoFit ? W.TableLayoutValues.Autofit : W.TableLayoutValues.Fixed }));

            var grid = new W.TableGrid();
            var widest = table.Rows.OrderByDescending(r => r.Cells.Count).FirstOrDefault();
            if (widest != null)
            {
                foreach (var cell in widest.Cells)
                {
                    grid.AppendChild(cell.CellFormat.Width > 0 ? new W.GridColumn { Width = Twips(cell.CellFormat.Width) } : new W.GridColumn());
                }
            }
            result.AppendChild(grid);

            foreach (var row in table.Rows)
            {
                var wordRow = new W.TableRow();
                foreach (var cell in row.Cells)
                {
                    var wordCell = new W.TableCell();
                    wordCell.AppendChild(new W.TableCellProperties(cell.CellFormat.Width > 0
                        ? new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = Twips(cell.CellFormat.Width) }
                        : new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto }));
                    var paragraphs = cell.ChildNodes.ToList();
                    foreach (var node in paragraphs)
                    {
                        wordCell.AppendChild(Convert(node));
                    }
                    if (paragraphs.Count == 0)
                    {
                        wordCell.AppendChild(new W.Paragraph());
                    }
                    wordRow.AppendChild(wordCell);
                }
                result.AppendChild(wordRow);
            }
            return result;
        }

        private static string Twips(double points)
        {
            return ((int)Math.Round(points * 20)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
