// Reads and writes the stand-in Word documents as .docx (WordprocessingML) through DocumentFormat.OpenXml:
// paragraphs, tables with cells, bookmarks, content controls (block and inline), tracked insertions
// and deletions, the track-changes setting and the custom XML parts; and a range as Flat OPC
// (Range.WordOpenXML) and back (Range.InsertXML). Other content (pictures, styles, fields) is read as
// its text only.
namespace OfficeStandIn.Word
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.CustomXmlDataProperties;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Microsoft.Office.Core;
    using W = Microsoft.Office.Interop.Word;

    internal static class DocxFormat
    {
        private static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";

        // Reading

        public static void Load(WordDocument document, string path)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Open(path, false))
            {
                MainDocumentPart main = package.MainDocumentPart;
                Body body = main?.Document?.Body;
                Fragment fragment = body == null ? new Fragment() : Fragment.Read(body);
                if (fragment.Text.Length == 0 || fragment.Text[fragment.Text.Length - 1] != '\r' || fragment.EndsWithRowMark)
                {
                    fragment.Text.Append('\r');
                }

                document.Text.Clear();
                fragment.Apply(document, 0, raise: false);
                // In this stub, any trackRevisions element turns tracking on, even one whose val
                // is false or 0. Word follows the on/off value.
                document.TrackRevisions = main?.DocumentSettingsPart?.Settings?.GetFirstChild<TrackRevisions>() != null;

                if (main != null)
                {
                    foreach (CustomXmlPart part in main.CustomXmlParts)
                    {
                        string xml;
                        using (var reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read), Encoding.UTF8, true))
                        {
                            xml = reader.ReadToEnd();
                        }

                        string id = part.CustomXmlPropertiesPart?.DataStoreItem?.ItemId?.Value ?? Guid.NewGuid().ToString("B").ToUpperInvariant();
                        document.XmlParts.AddPart(id, xml);
                    }
                }
            }

            document.Saved = true;
        }

        /// <summary>Puts the body of a Flat OPC package (or of a bare w:document) into the story; gives the length inserted.</summary>
        public static int InsertFlatOpc(WordDocument document, int position, string xml)
        {
            XDocument flat = XDocument.Parse(xml);
            XElement root = flat.Root;
            if (root.Name == Pkg + "package")
            {
                XElement part = root.Elements(Pkg + "part").FirstOrDefault(p => ((string)p.Attribute(Pkg + "name") ?? string.Empty).EndsWith("/document.xml", StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("The package holds no main document part.", nameof(xml));
                root = part.Element(Pkg + "xmlData").Elements().First();
            }

            var body = new Document(root.ToString(SaveOptions.DisableFormatting)).Body ?? new Body();
            Fragment fragment = Fragment.Read(body);

            // The package's last paragraph mark joins the paragraph the text goes into.
            if (fragment.Text.Length > 0 && fragment.Text[fragment.Text.Length - 1] == '\r' && !fragment.EndsWithRowMark)
            {
                fragment.Text.Length--;
            }

            fragment.Apply(document, position, raise: true);
            return fragment.Text.Length;
        }

        /// <summary>A fragment of story read from WordprocessingML: text and spans relative to its start.</summary>
        private sealed class Fragment
        {
            public readonly StringBuilder Text = new StringBuilder();
            private readonly List<(string Name, int Start, int End)> bookmarks = new List<(string, int, int)>();
            private readonly List<ControlItem> controls = new List<ControlItem>();
            private readonly List<List<(List<(int Start, int End, float Width)> Cells, int Mark, float Height, W.WdRowHeightRule? Rule)>> tables = new List<List<(List<(int, int, float)>, int, float, W.WdRowHeightRule?)>>();
            private readonly List<(W.WdRevisionType Type, string Author, DateTime Date, int Start, int End)> revisions = new List<(W.WdRevisionType, string, DateTime, int, int)>();
            private readonly Dictionary<string, (string Name, int Start)> openBookmarks = new Dictionary<string, (string, int)>();

            public bool EndsWithRowMark => tables.Count > 0 && tables[tables.Count - 1].Count > 0 && tables[tables.Count - 1].Last().Mark + 2 == Text.Length;

            public static Fragment Read(Body body)
            {
                var fragment = new Fragment();
                fragment.ReadBlocks(body);
                return fragment;
            }

            public void Apply(WordDocument document, int position, bool raise)
            {
                int length = Text.Length;
                if (document.Text.Length == 0)
                {
                    document.Text.Append(Text.ToString());
                }
                else
                {
                    document.InsertText(position, Text.ToString(), structural: true, track: false);
                }

                foreach (var rows in tables)
                {
                    var table = new TableItem();
                    foreach (var row in rows)
                    {
                        var item = new RowItem { EndMark = document.NewSpan(position + row.Mark, position + row.Mark + 2), Height = row.Height, HeightRule = row.Rule };
                        item.Cells.AddRange(row.Cells.Select(c => new CellItem { Span = document.NewSpan(position + c.Start, position + c.End), Width = c.Width }));
                        table.Rows.Add(item);
                    }

                    if (table.Rows.Count > 0)
                    {
                        document.TableItems.Add(table);
                    }
                }

                document.TableItems.Sort((a, b) => a.Start.CompareTo(b.Start));
                foreach (var bookmark in bookmarks)
                {
                    document.AddBookmark(bookmark.Name, position + Math.Min(bookmark.Start, length), position + Math.Min(bookmark.End, length));
                }

                foreach (ControlItem control in controls)
                {
                    int id = document.ControlItems.Any(c => c.Id == control.Id) ? 0 : control.Id;
                    ControlItem added = document.AddControl(control.Type, position + Math.Min(control.Span.Start, length), position + Math.Min(control.Span.End, length), id, raise: false);
                    added.Tag = control.Tag;
                    added.Title = control.Title;
                    added.LockContents = control.LockContents;
                    added.LockContentControl = control.LockContentControl;
                    added.Temporary = control.Temporary;
                    if (raise)
                    {
                        document.RaiseControlAdded(added);
                    }
                }

                foreach (var revision in revisions)
                {
                    document.RevisionItems.Add(new RevisionItem
                    {
                        Type = revision.Type,
                        Author = revision.Author,
                        Date = revision.Date,
                        Span = document.NewSpan(position + Math.Min(revision.Start, length), position + Math.Min(revision.End, length)),
                    });
                }
            }

            private void ReadBlocks(OpenXmlElement container)
            {
                foreach (OpenXmlElement child in container.ChildElements)
                {
                    switch (child)
                    {
                        case Paragraph paragraph:
                            ReadInline(paragraph);
                            Text.Append('\r');
                            break;
                        case Table table:
                            ReadTable(table);
                            break;
                        case SdtBlock sdt:
                            int start = Text.Length;
                            ReadBlocks(sdt.SdtContentBlock ?? (OpenXmlElement)new SdtContentBlock());
                            int end = Text.Length;
                            if (end > start && Text[end - 1] == '\r')
                            {
                                end--;
                            }

                            AddControl(sdt.SdtProperties, start, end);
                            break;
                        case SectionProperties _:
                        case ParagraphProperties _:
                            break;
                        default:
                            if (!ReadMarker(child))
                            {
                                ReadBlocks(child);
                            }

                            break;
                    }
                }
            }

            private void ReadTable(Table table)
            {
                var rows = new List<(List<(int, int, float)>, int, float, W.WdRowHeightRule?)>();
                foreach (TableRow row in table.Elements<TableRow>())
                {
                    var cells = new List<(int, int, float)>();
                    foreach (OpenXmlElement child in row.ChildElements)
                    {
                        if (!(child is TableCell cell))
                        {
                            ReadMarker(child);
                            continue;
                        }

                        int start = Text.Length;
                        ReadBlocks(cell);
                        if (Text.Length == start || Text[Text.Length - 1] != '\r')
                        {
                            Text.Append('\r');
                        }

                        Text.Append('\a');
                        string width = cell.TableCellProperties?.TableCellWidth?.Width?.Value;
                        cells.Add((start, Text.Length, float.TryParse(width, NumberStyles.Float, CultureInfo.InvariantCulture, out float twips) && twips > 0 ? twips / 20f : 100f));
                    }

                    TableRowHeight height = row.TableRowProperties?.GetFirstChild<TableRowHeight>();
                    W.WdRowHeightRule? rule = height?.HeightType?.Value == HeightRuleValues.Exact ? W.WdRowHeightRule.wdRowHeightExactly : (W.WdRowHeightRule?)null;
                    int mark = Text.Length;
                    Text.Append(WordDocument.CellMark);
                    rows.Add((cells, mark, height?.Val != null ? height.Val.Value / 20f : 0f, rule));
                }

                tables.Add(rows);
            }

            private void ReadInline(OpenXmlElement parent)
            {
                foreach (OpenXmlElement child in parent.ChildElements)
                {
                    switch (child)
                    {
                        case Run run:
                            ReadRun(run);
                            break;
                        case SdtRun sdt:
                            int start = Text.Length;
                            ReadInline(sdt.SdtContentRun ?? (OpenXmlElement)new SdtContentRun());
                            AddControl(sdt.SdtProperties, start, Text.Length);
                            break;
                        case InsertedRun inserted:
                            ReadRevision(inserted, W.WdRevisionType.wdRevisionInsert, inserted.Author, inserted.Date);
                            break;
                        case DeletedRun deleted:
                            ReadRevision(deleted, W.WdRevisionType.wdRevisionDelete, deleted.Author, deleted.Date);
                            break;
                        case ParagraphProperties _:
                            break;
                        default:
                            if (!ReadMarker(child))
                            {
                                ReadInline(child);
                            }

                            break;
                    }
                }
            }

            private void ReadRevision(OpenXmlElement element, W.WdRevisionType type, StringValue author, DateTimeValue date)
            {
                int start = Text.Length;
                ReadInline(element);
                revisions.Add((type, author?.Value ?? string.Empty, date?.Value ?? DateTime.MinValue, start, Text.Length));
            }

            private void ReadRun(Run run)
            {
                foreach (OpenXmlElement child in run.ChildElements)
                {
                    switch (child)
                    {
                        case Text text:
                            Text.Append(text.Text);
                            break;
                        case DeletedText deletedText:
                            Text.Append(deletedText.Text);
                            break;
                        case TabChar _:
                            Text.Append('\t');
                            break;
                        // Every break becomes a vertical tab (11) in this stub, whatever its type.
                        // Word gives a page break as a form feed (12) and a column break as
                        // character 14, and only a text-wrapping break as 11.
                        case Break _:
                        case CarriageReturn _:
                            Text.Append('\v');
                            break;
                    }
                }
            }

            private bool ReadMarker(OpenXmlElement element)
            {
                switch (element)
                {
                    case BookmarkStart start when start.Id != null && start.Name != null:
                        openBookmarks[start.Id.Value] = (start.Name.Value, Text.Length);
                        return true;
                    case BookmarkEnd end when end.Id != null:
                        if (openBookmarks.TryGetValue(end.Id.Value, out var open))
                        {
                            openBookmarks.Remove(end.Id.Value);
                            bookmarks.Add((open.Name, open.Start, Text.Length));
                        }

                        return true;
                    default:
                        return false;
                }
            }

            private void AddControl(SdtProperties properties, int start, int end)
            {
                // Every control is read as rich text in this stub, whatever type its properties
                // name (plain text, date, drop-down, check box, picture). Word takes the control
                // type from those properties.
                var control = new ControlItem
                {
                    Id = properties?.GetFirstChild<SdtId>()?.Val?.Value ?? 0,
                    Span = new Span(start, end),
                    Type = W.WdContentControlType.wdContentControlRichText,
                    Tag = properties?.GetFirstChild<Tag>()?.Val?.Value ?? string.Empty,
                    Title = properties?.GetFirstChild<SdtAlias>()?.Val?.Value ?? string.Empty,
                    Temporary = properties?.GetFirstChild<TemporarySdt>() != null,
                };
                LockingValues? locking = properties?.GetFirstChild<Lock>()?.Val?.Value;
                control.LockContentControl = locking == LockingValues.SdtLocked || locking == LockingValues.SdtContentLocked;
                control.LockContents = locking == LockingValues.ContentLocked || locking == LockingValues.SdtContentLocked;
                controls.Add(control);
            }
        }

        // Writing

        public static void Save(WordDocument document, string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                main.Document = new Document(new Writer(document).Body(0, document.Text.Length));
                if (document.TrackRevisions)
                {
                    main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new TrackRevisions());
                }

                foreach (CustomXMLPart part in document.XmlParts)
                {
                    if (string.IsNullOrEmpty(part.XML))
                    {
                        continue;
                    }

                    CustomXmlPart xmlPart = main.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                    using (var stream = new MemoryStream(new UTF8Encoding(false).GetBytes(part.XML)))
                    {
                        xmlPart.FeedData(stream);
                    }

                    CustomXmlPropertiesPart properties = xmlPart.AddNewPart<CustomXmlPropertiesPart>();
                    properties.DataStoreItem = new DataStoreItem { ItemId = part.Id, SchemaReferences = new SchemaReferences() };
                }

                main.Document.Save();
            }
        }

        /// <summary>A range as a Flat OPC package holding one document part (what Range.WordOpenXML gives).</summary>
        public static string ToFlatOpc(WordDocument document, int start, int end)
        {
            Body body = new Writer(document).Body(start, end);
            if (body.LastChild is Table)
            {
                body.Append(new Paragraph());
            }

            // Word's Range.WordOpenXML also carries styles, settings, font and theme parts. This
            // package holds only the package relationships and the main document part.
            XElement documentXml = XElement.Parse(new Document(body).OuterXml);
            XNamespace relationships = "http://schemas.openxmlformats.org/package/2006/relationships";
            var flat = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""),
                new XElement(Pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", Pkg.NamespaceName),
                    new XElement(Pkg + "part",
                        new XAttribute(Pkg + "name", "/_rels/.rels"),
                        new XAttribute(Pkg + "contentType", "application/vnd.openxmlformats-package.relationships+xml"),
                        new XElement(Pkg + "xmlData",
                            new XElement(relationships + "Relationships",
                                new XElement(relationships + "Relationship",
                                    new XAttribute("Id", "rId1"),
                                    new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"),
                                    new XAttribute("Target", "word/document.xml"))))),
                    new XElement(Pkg + "part",
                        new XAttribute(Pkg + "name", "/word/document.xml"),
                        new XAttribute(Pkg + "contentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"),
                        new XElement(Pkg + "xmlData", documentXml))));
            return flat.Declaration + Environment.NewLine + flat.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Writes a stretch of the story as WordprocessingML blocks.</summary>
        private sealed class Writer
        {
            private readonly WordDocument document;
            private readonly StringBuilder text;
            private readonly HashSet<ControlItem> writtenControls = new HashSet<ControlItem>();
            private readonly HashSet<BookmarkItem> started = new HashSet<BookmarkItem>();
            private readonly HashSet<BookmarkItem> ended = new HashSet<BookmarkItem>();
            private readonly Dictionary<BookmarkItem, int> bookmarkIds = new Dictionary<BookmarkItem, int>();
            private int revisionId;
            private int rangeStart;
            private int rangeEnd;

            public Writer(WordDocument document)
            {
                this.document = document;
                text = document.Text;
            }

            public Body Body(int start, int end)
            {
                rangeStart = start;
                rangeEnd = end;
                var body = new Body();
                WriteBlocks(body, start, end, requireParagraph: false);
                Markers(body, end);
                return body;
            }

            private bool IsParagraphMark(int i) => i < text.Length && text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\a');

            private bool Inside(int start, int end) => rangeStart <= start && end <= rangeEnd;

            private void WriteBlocks(OpenXmlElement container, int start, int end, bool requireParagraph)
            {
                int position = start;
                bool wroteParagraph = false;
                while (position < end)
                {
                    ControlItem control = document.ControlsInOrder().FirstOrDefault(c => !writtenControls.Contains(c) && c.Span.Start == position && c.Span.End <= end && Inside(c.Span.Start, c.Span.End) && IsBlock(c));
                    if (control != null)
                    {
                        writtenControls.Add(control);
                        int blockEnd = BlockEnd(control, end);
                        var content = new SdtContentBlock();
                        WriteBlocks(content, position, blockEnd, requireParagraph: true);
                        container.Append(new SdtBlock(Properties(control), content));
                        position = blockEnd;
                        wroteParagraph = true;
                        continue;
                    }

                    TableItem table = document.TableItems.FirstOrDefault(t => t.Rows.Count > 0 && t.Start == position && t.End <= end);
                    if (table != null)
                    {
                        container.Append(WriteTable(table));
                        position = table.End;
                        continue;
                    }

                    int mark = position;
                    while (mark < end && !IsParagraphMark(mark))
                    {
                        mark++;
                    }

                    var paragraph = new Paragraph();
                    WriteInline(paragraph, position, mark);
                    container.Append(paragraph);
                    wroteParagraph = true;
                    position = mark < end ? mark + 1 : end;
                }

                if (requireParagraph && (!wroteParagraph || container.LastChild is Table))
                {
                    var paragraph = new Paragraph();
                    WriteInline(paragraph, end, end);
                    container.Append(paragraph);
                }
            }

            /// <summary>A control is written around whole paragraphs when it holds a paragraph mark or a table.</summary>
            private bool IsBlock(ControlItem control)
            {
                for (int i = control.Span.Start; i < control.Span.End; i++)
                {
                    if (text[i] == '\r')
                    {
                        return true;
                    }
                }

                return false;
            }

            private int BlockEnd(ControlItem control, int end)
            {
                int position = control.Span.End;
                if (position > 0 && (text[position - 1] == '\r' || text[position - 1] == '\a'))
                {
                    return position;
                }

                while (position < end && !IsParagraphMark(position))
                {
                    position++;
                }

                return Math.Min(end, position + 1);
            }

            private Table WriteTable(TableItem table)
            {
                RowItem widest = table.Rows.OrderByDescending(r => r.Cells.Count).First();
                var result = new Table(
                    new TableProperties(
                        new TableWidth { Width = "0", Type = TableWidthUnitValues.Auto },
                        new TableBorders(
                            new TopBorder { Val = Border(table.OutsideLineStyle), Size = 4 },
                            new LeftBorder { Val = Border(table.OutsideLineStyle), Size = 4 },
                            new BottomBorder { Val = Border(table.OutsideLineStyle), Size = 4 },
                            new RightBorder { Val = Border(table.OutsideLineStyle), Size = 4 },
                            new InsideHorizontalBorder { Val = Border(table.InsideLineStyle), Size = 4 },
                            new InsideVerticalBorder { Val = Border(table.InsideLineStyle), Size = 4 })),
                    new TableGrid(widest.Cells.Select(c => new GridColumn { Width = Twips(c.Width) })));
                foreach (RowItem row in table.Rows)
                {
                    var tableRow = new TableRow();
                    if (row.Height > 0)
                    {
                        tableRow.Append(new TableRowProperties(new TableRowHeight
                        {
                            Val = (UInt32Value)(uint)Math.Round(row.Height * 20),
                            HeightType = row.HeightRule == W.WdRowHeightRule.wdRowHeightExactly ? HeightRuleValues.Exact : HeightRuleValues.AtLeast,
                        }));
                    }

                    foreach (CellItem cell in row.Cells)
                    {
                        // Bookmarks that start or end on a cell boundary stand between the cells.
                        Markers(tableRow, cell.Span.Start);
                        var tableCell = new TableCell(new TableCellProperties(new TableCellWidth { Width = Twips(cell.Width), Type = TableWidthUnitValues.Dxa }));
                        WriteBlocks(tableCell, cell.Span.Start, cell.Span.End - 2, requireParagraph: true);
                        tableRow.Append(tableCell);
                    }

                    Markers(tableRow, row.EndMark.Start);

                    result.Append(tableRow);
                }

                return result;
            }

            /// <summary>
            /// Any line style other than none is written as a single line of size 4 in this stub.
            /// Word writes the table's own line style and width.
            /// </summary>
            private static BorderValues Border(W.WdLineStyle style) => style == W.WdLineStyle.wdLineStyleNone ? BorderValues.None : BorderValues.Single;

            private static string Twips(float points) => ((int)Math.Round(points * 20)).ToString(CultureInfo.InvariantCulture);

            private void WriteInline(OpenXmlElement parent, int start, int end)
            {
                int position = start;
                while (true)
                {
                    Markers(parent, position);
                    ControlItem control = document.ControlsInOrder().FirstOrDefault(c => !writtenControls.Contains(c) && c.Span.Start == position && c.Span.End <= end && Inside(c.Span.Start, c.Span.End));
                    if (control != null)
                    {
                        writtenControls.Add(control);
                        var content = new SdtContentRun();
                        WriteInline(content, control.Span.Start, control.Span.End);
                        parent.Append(new SdtRun(Properties(control), content));
                        position = control.Span.End;
                        continue;
                    }

                    if (position >= end)
                    {
                        break;
                    }

                    int next = NextBoundary(position, end);
                    RevisionItem revision = document.RevisionItems.FirstOrDefault(r => r.Span.Start <= position && next <= r.Span.End && r.Span.Start < r.Span.End);
                    string piece = text.ToString(position, next - position);
                    if (revision == null)
                    {
                        parent.Append(MakeRun(piece, false));
                    }
                    else if (revision.Type == W.WdRevisionType.wdRevisionDelete)
                    {
                        parent.Append(new DeletedRun(MakeRun(piece, true)) { Id = (revisionId++).ToString(CultureInfo.InvariantCulture), Author = revision.Author, Date = revision.Date });
                    }
                    else
                    {
                        parent.Append(new InsertedRun(MakeRun(piece, false)) { Id = (revisionId++).ToString(CultureInfo.InvariantCulture), Author = revision.Author, Date = revision.Date });
                    }

                    position = next;
                }
            }

            private int NextBoundary(int position, int end)
            {
                int next = end;
                foreach (BookmarkItem bookmark in document.BookmarkItems)
                {
                    Consider(bookmark.Span.Start);
                    Consider(bookmark.Span.End);
                }

                foreach (ControlItem control in document.ControlItems)
                {
                    Consider(control.Span.Start);
                }

                foreach (RevisionItem revision in document.RevisionItems)
                {
                    Consider(revision.Span.Start);
                    Consider(revision.Span.End);
                }

                return next;

                void Consider(int boundary)
                {
                    if (boundary > position && boundary < next)
                    {
                        next = boundary;
                    }
                }
            }

            private static Run MakeRun(string value, bool deleted)
            {
                var run = new Run();
                var pending = new StringBuilder();
                foreach (char c in value)
                {
                    if (c == '\t' || c == '\v' || c == '\a' || c == '\r')
                    {
                        Flush();
                        if (c == '\t')
                        {
                            run.Append(new TabChar());
                        }
                        else if (c == '\v')
                        {
                            run.Append(new Break());
                        }
                    }
                    else
                    {
                        pending.Append(c);
                    }
                }

                Flush();
                return run;

                void Flush()
                {
                    if (pending.Length > 0)
                    {
                        run.Append(deleted
                            ? (OpenXmlElement)new DeletedText(pending.ToString()) { Space = SpaceProcessingModeValues.Preserve }
                            : new Text(pending.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                        pending.Clear();
                    }
                }
            }

            /// <summary>Writes the bookmark ends, then the starts, that fall on a position.</summary>
            private void Markers(OpenXmlElement parent, int position)
            {
                foreach (BookmarkItem bookmark in document.BookmarkItems.Where(b => b.Span.End == position && started.Contains(b) && !ended.Contains(b)).ToList())
                {
                    parent.Append(new BookmarkEnd { Id = bookmarkIds[bookmark].ToString(CultureInfo.InvariantCulture) });
                    ended.Add(bookmark);
                }

                foreach (BookmarkItem bookmark in document.BookmarkItems.Where(b => b.Span.Start == position && !started.Contains(b) && Inside(b.Span.Start, b.Span.End)).ToList())
                {
                    int id = bookmarkIds.Count;
                    bookmarkIds[bookmark] = id;
                    parent.Append(new BookmarkStart { Id = id.ToString(CultureInfo.InvariantCulture), Name = bookmark.Name });
                    started.Add(bookmark);
                    if (bookmark.Span.End == position)
                    {
                        parent.Append(new BookmarkEnd { Id = id.ToString(CultureInfo.InvariantCulture) });
                        ended.Add(bookmark);
                    }
                }
            }

            private static SdtProperties Properties(ControlItem control)
            {
                var properties = new SdtProperties();
                if (!string.IsNullOrEmpty(control.Title))
                {
                    properties.Append(new SdtAlias { Val = control.Title });
                }

                if (!string.IsNullOrEmpty(control.Tag))
                {
                    properties.Append(new Tag { Val = control.Tag });
                }

                properties.Append(new SdtId { Val = control.Id });
                if (control.LockContents || control.LockContentControl)
                {
                    properties.Append(new Lock
                    {
                        Val = control.LockContents && control.LockContentControl ? LockingValues.SdtContentLocked
                            : control.LockContents ? LockingValues.ContentLocked : LockingValues.SdtLocked,
                    });
                }

                if (control.Temporary)
                {
                    properties.Append(new TemporarySdt());
                }

                return properties;
            }
        }
    }
}
