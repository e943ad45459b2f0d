// Plain in-memory stand-in of Word's Range and Selection (Microsoft.Office.Interop.Word.Range,
// Selection) over the story string of a WordDocument, with the collections a range hands out
// (bookmarks, content controls, paragraphs, characters, revisions, editors) and its formatting.
namespace OfficeStandIn.Word
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using W = Microsoft.Office.Interop.Word;

    public class WordRange : W.Range
    {
        internal WordRange(WordDocument document, int start, int end)
            : this(document, document.NewSpan(start, end))
        {
        }

        internal WordRange(WordDocument document, Span span)
        {
            Doc = document;
            Span = span;
        }

        internal WordDocument Doc { get; }

        internal Span Span { get; }

        public W.Application Application => Doc.Application;

        public W.Document Document => Doc;

        public int Start
        {
            get => Span.Start;
            set
            {
                Span.Start = Doc.Clamp(value);
                Span.End = Math.Max(Span.Start, Span.End);
            }
        }

        public int End
        {
            get => Span.End;
            set
            {
                Span.End = Doc.Clamp(value);
                Span.Start = Math.Min(Span.Start, Span.End);
            }
        }

        public string Text
        {
            get => Doc.Text.ToString(Span.Start, Span.End - Span.Start);
            set
            {
                int start = Span.Start;
                Doc.DeleteText(start, Span.End);
                if (Doc.TrackRevisions)
                {
                    start = Span.End;
                }

                Doc.InsertText(start, value ?? string.Empty);
                Span.Start = start;
                Span.End = start + (value ?? string.Empty).Length;
            }
        }

        public W.Range Duplicate => new WordRange(Doc, Span.Start, Span.End);

        /// <summary>
        /// Every range reports the main text story in this stub, even one that came from elsewhere,
        /// whereas Word gives a range in a header, footer, footnote or comment the type of that
        /// story.
        /// </summary>
        public W.WdStoryType StoryType => W.WdStoryType.wdMainTextStory;

        public W.Bookmarks Bookmarks => new WordBookmarks(Doc, this);

        public W.ContentControls ContentControls => new WordContentControls(Doc, this);

        public W.ContentControl ParentContentControl
        {
            get
            {
                ControlItem control = Doc.ControlAround(Span.Start, Span.End);
                return control == null ? null : new WordContentControl(Doc, control);
            }
        }

        public W.Paragraphs Paragraphs => new WordParagraphs(Doc, TextLayout.ParagraphsIn(Doc, Span.Start, Span.End));

        public W.Tables Tables => new WordTables(Doc, Doc.TableItems.Where(t => t.Rows.Count > 0 && Overlaps(t.Start, t.End)).ToList());

        public W.Rows Rows
        {
            get
            {
                TableItem table = TableHere();
                return table == null ? null : new WordRows(Doc, table, table.Rows.Where(r => Overlaps(r.Start, r.End)).ToList());
            }
        }

        public W.Columns Columns
        {
            get
            {
                TableItem table = TableHere();
                if (table == null)
                {
                    return null;
                }

                List<int> indexes = CellsHere(table).Select(c => c.Row.Cells.IndexOf(c.Cell)).Distinct().OrderBy(i => i).ToList();
                return new WordColumns(Doc, table, indexes);
            }
        }

        public W.Cells Cells
        {
            get
            {
                TableItem table = TableHere();
                return table == null ? null : new WordCells(CellsHere(table).Select(c => (W.Cell)new WordCell(Doc, table, c.Row, c.Cell)).ToList());
            }
        }

        public W.Characters Characters => new WordCharacters(Doc, Span.Start, Span.End);

        public W.Revisions Revisions => new WordRevisions(Doc, Doc.RevisionItems.Where(r => Overlaps(r.Span.Start, r.Span.End)).OrderBy(r => r.Span.Start).ToList());

        public W.Editors Editors => new WordEditors(Doc, this);

        public W.Font Font
        {
            get => new WordFont(Doc, Span.Start, Span.End);
            set => WordFont.Copy(value, new WordFont(Doc, Span.Start, Span.End));
        }

        public W.ParagraphFormat ParagraphFormat
        {
            get => new WordParagraphFormat(Doc, Span.Start, Span.End);
            set => WordParagraphFormat.Copy(value, new WordParagraphFormat(Doc, Span.Start, Span.End));
        }

        public W.WdColorIndex HighlightColorIndex
        {
            get => (W.WdColorIndex)Doc.GetFormat(Span.Start, Span.End, "highlight", W.WdColorIndex.wdNoHighlight);
            set => Doc.SetFormat(Span.Start, Span.End, "highlight", value);
        }

        public W.PageSetup PageSetup => Doc.PageSetup;

        public W.RangeInformation Information => new WordRangeInformation(Doc, Span.Start, Span.End);

        public string WordOpenXML => DocxFormat.ToFlatOpc(Doc, Span.Start, Span.End);

        public W.Find Find => new WordFind(this);

        public void SetRange(int Start, int End)
        {
            Span.Start = Doc.Clamp(Start);
            Span.End = Math.Max(Span.Start, Doc.Clamp(End));
        }

        public void Select() => Doc.Window.Selection.SetSpan(Span.Start, Span.End);

        public void Collapse(object Direction = null)
        {
            bool toEnd = WordDocument.IsGiven(Direction) && Convert.ToInt32(Direction, CultureInfo.InvariantCulture) == (int)W.WdCollapseDirection.wdCollapseEnd;
            if (toEnd)
            {
                Span.Start = Span.End;
            }
            else
            {
                Span.End = Span.Start;
            }
        }

        public void Collapse(ref object Direction) => Collapse(Direction);

        public int Move(object Unit = null, object Count = null)
        {
            int count = CountOf(Count);
            Collapse(count < 0 ? W.WdCollapseDirection.wdCollapseStart : W.WdCollapseDirection.wdCollapseEnd);
            int position = TextLayout.Step(Doc, Span.Start, UnitOf(Unit), count, out int moved);
            Span.Start = Span.End = position;
            return moved;
        }

        public int Move(ref object Unit, ref object Count) => Move(Unit, Count);

        public int MoveStart(object Unit = null, object Count = null)
        {
            int position = TextLayout.Step(Doc, Span.Start, UnitOf(Unit), CountOf(Count), out int moved);
            Span.Start = position;
            Span.End = Math.Max(Span.End, position);
            return moved;
        }

        public int MoveEnd(object Unit = null, object Count = null)
        {
            int position = TextLayout.Step(Doc, Span.End, UnitOf(Unit), CountOf(Count), out int moved);
            Span.End = position;
            Span.Start = Math.Min(Span.Start, position);
            return moved;
        }

        public bool InRange(W.Range Range) => Range != null && Range.Document == Doc && Range.Start <= Span.Start && Span.End <= Range.End;

        public void InsertAfter(string Text)
        {
            int start = Span.Start;
            int end = Span.End;
            Doc.InsertText(end, Text);
            Span.Start = start;
            Span.End = end + (Text ?? string.Empty).Length;
        }

        public int Delete(object Unit = null, object Count = null)
        {
            if (Span.Start < Span.End)
            {
                Doc.DeleteText(Span.Start, Span.End);
                Span.End = Span.Start;
                return 1;
            }

            int count = CountOf(Count);
            int other = TextLayout.Step(Doc, Span.Start, UnitOf(Unit), count, out int moved);
            Doc.DeleteText(Math.Min(Span.Start, other), Math.Max(Span.Start, other));
            return moved;
        }

        public void InsertXML(string XML, object Transform = null)
        {
            int start = Span.Start;
            Doc.DeleteText(start, Span.End);
            // The Transform argument is ignored in this stub, while Word applies the given XSL
            // transform to the XML before inserting it.
            int length = DocxFormat.InsertFlatOpc(Doc, start, XML);
            Span.Start = start;
            Span.End = start + length;
        }

        public void InsertParagraphAfter() => InsertAfter("\r");

        public W.Range Next(object Unit = null, object Count = null)
        {
            W.WdUnits unit = UnitOf(Unit);
            int count = Math.Max(1, CountOf(Count));
            int at = Span.End;
            if (unit == W.WdUnits.wdParagraph && Span.Start < Span.End)
            {
                at = TextLayout.ParagraphAt(Doc, Span.End - 1).End;
                count--;
            }

            int start = count == 0 ? at : TextLayout.Step(Doc, at, unit, count, out _);
            if (start >= Doc.Text.Length)
            {
                return null;
            }

            int end = TextLayout.Step(Doc, start, unit, 1, out _);
            if (unit == W.WdUnits.wdParagraph)
            {
                end = TextLayout.ParagraphAt(Doc, start).End;
            }

            return new WordRange(Doc, start, end);
        }

        /// <summary>Pastes the text on the clipboard over the range, when there is a clipboard here.</summary>
        public void Paste()
        {
            string text = null;
            try
            {
                if (System.Windows.Forms.Clipboard.ContainsText())
                {
                    text = System.Windows.Forms.Clipboard.GetText();
                }
            }
            catch (Exception)
            {
                // No clipboard (no display, or a thread that is not STA): nothing to paste.
            }

            if (text != null)
            {
                Text = text.Replace("\r\n", "\r").Replace('\n', '\r');
            }
        }

        internal bool Overlaps(int start, int end)
        {
            return Span.Start == Span.End ? start <= Span.Start && Span.Start < end || start == end && start == Span.Start : start < Span.End && Span.Start < end;
        }

        private TableItem TableHere() => Doc.TableItems.FirstOrDefault(t => t.Rows.Count > 0 && t.Start <= Span.Start && Span.Start < t.End);

        private IEnumerable<(RowItem Row, CellItem Cell)> CellsHere(TableItem table)
        {
            foreach (RowItem row in table.Rows)
            {
                foreach (CellItem cell in row.Cells)
                {
                    if (Overlaps(cell.Span.Start, cell.Span.End))
                    {
                        yield return (row, cell);
                    }
                }
            }
        }

        internal static int CountOf(object count) => WordDocument.IsGiven(count) ? Convert.ToInt32(count, CultureInfo.InvariantCulture) : 1;

        internal static W.WdUnits UnitOf(object unit) => WordDocument.IsGiven(unit) ? (W.WdUnits)Convert.ToInt32(unit, CultureInfo.InvariantCulture) : W.WdUnits.wdCharacter;
    }

    /// <summary>The selection of a document window: a range that raises WindowSelectionChange when it moves.</summary>
    public class WordSelection : W.Selection
    {
        private readonly WordDocument document;
        private readonly WordRange range;

        internal WordSelection(WordDocument document)
        {
            this.document = document;
            range = new WordRange(document, 0, 0);
        }

        public W.Application Application => document.Application;

        internal WordDocument Owner => document;

        public W.WdSelectionType Type
        {
            get
            {
                // This stub reports only an insertion point, a whole-row selection or normal text,
                // whereas Word also reports column, block, shape and inline-shape selections.
                if (range.Start == range.End)
                {
                    return W.WdSelectionType.wdSelectionIP;
                }

                TableItem table = document.TableAt(range.Start, range.End);
                if (table != null && table.Rows.Any(r => r.Start == range.Start) && table.Rows.Any(r => r.End == range.End))
                {
                    return W.WdSelectionType.wdSelectionRow;
                }

                return W.WdSelectionType.wdSelectionNormal;
            }
        }

        public W.WdStoryType StoryType => W.WdStoryType.wdMainTextStory;

        public int Start
        {
            get => range.Start;
            set => Change(() => range.Start = value);
        }

        public int End
        {
            get => range.End;
            set => Change(() => range.End = value);
        }

        public string Text
        {
            get => range.Text;
            set => Change(() => range.Text = value);
        }

        public W.Range Range => range.Duplicate;

        public W.Tables Tables => range.Tables;

        public W.Rows Rows => range.Rows;

        public W.Columns Columns => range.Columns;

        public W.Cells Cells => range.Cells;

        public void SetRange(int Start, int End) => SetSpan(Start, End);

        public void Collapse(object Direction = null) => Change(() => range.Collapse(Direction));

        public void Collapse(ref object Direction) => Collapse(Direction);

        public int Delete(object Unit = null, object Count = null) => Change(() => range.Delete(Unit, Count));

        public void InsertRowsAbove(ref object NumRows) => InsertRows(NumRows, false);

        public void InsertRowsBelow(ref object NumRows) => InsertRows(NumRows, true);

        public void InsertColumns() => InsertColumns(false);

        public void InsertColumnsRight() => InsertColumns(true);

        internal void SetSpan(int start, int end)
        {
            Change(() => range.SetRange(start, end));
        }

        private void Change(Action action) => Change(() =>
        {
            action();
            return 0;
        });

        private T Change<T>(Func<T> action)
        {
            int start = range.Start;
            int end = range.End;
            T result = action();
            if (start != range.Start || end != range.End)
            {
                document.WordApp.SelectionChanged(this);
            }

            return result;
        }

        private TableItem SelectedTable()
        {
            return document.TableItems.FirstOrDefault(t => t.Rows.Count > 0 && t.Start <= range.Start && range.Start < t.End)
                ?? throw new COMException("This command is not available because the selection is not in a table.");
        }

        private void InsertRows(object numRows, bool below)
        {
            TableItem table = SelectedTable();
            List<RowItem> rows = table.Rows.Where(r => range.Overlaps(r.Start, r.End)).ToList();
            int count = WordDocument.IsGiven(numRows) ? Convert.ToInt32(numRows, CultureInfo.InvariantCulture) : Math.Max(1, rows.Count);
            int index = below ? table.Rows.IndexOf(rows[rows.Count - 1]) + 1 : table.Rows.IndexOf(rows[0]);
            for (int i = 0; i < count; i++)
            {
                document.InsertRow(table, index);
            }

            RowItem first = table.Rows[index];
            SetSpan(first.Start, table.Rows[index + count - 1].End);
        }

        private void InsertColumns(bool right)
        {
            TableItem table = SelectedTable();
            List<int> columns = table.Rows.SelectMany(r => r.Cells.Where(c => range.Overlaps(c.Span.Start, c.Span.End)).Select(c => r.Cells.IndexOf(c))).Distinct().OrderBy(i => i).ToList();
            if (columns.Count == 0)
            {
                columns.Add(0);
            }

            int index = right ? columns[columns.Count - 1] + 1 : columns[0];
            for (int i = 0; i < columns.Count; i++)
            {
                document.InsertColumn(table, index);
            }

            CellItem cell = table.Rows[0].Cells[index];
            SetSpan(cell.Span.Start, cell.Span.Start);
        }
    }

    /// <summary>Paragraph and word boundaries and page positions over the story string.</summary>
    internal static class TextLayout
    {
        /// <summary>The paragraph holding a position: it ends after "\r", or after a cell or row mark "\r\a".</summary>
        public static (int Start, int End) ParagraphAt(WordDocument document, int position)
        {
            var text = document.Text;
            position = Math.Max(0, Math.Min(position, text.Length - 1));
            int start = position;
            while (start > 0 && !IsParagraphEnd(text, start - 1))
            {
                start--;
            }

            int end = position;
            while (end < text.Length && !IsParagraphEnd(text, end))
            {
                end++;
            }

            return (start, Math.Min(text.Length, end + 1));
        }

        private static bool IsParagraphEnd(System.Text.StringBuilder text, int i)
        {
            return text[i] == '\a' || text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\a');
        }

        public static List<(int Start, int End)> ParagraphsIn(WordDocument document, int start, int end)
        {
            var result = new List<(int Start, int End)>();
            int position = start;
            do
            {
                var paragraph = ParagraphAt(document, position);
                if (!(document.IsRowMark(paragraph.Start) && paragraph.End - paragraph.Start == 2))
                {
                    result.Add(paragraph);
                }

                if (paragraph.End <= position)
                {
                    break;
                }

                position = paragraph.End;
            }
            while (position < end && position < document.Text.Length);

            return result;
        }

        /// <summary>Moves a position by a number of units (negative: backwards); gives how many units it moved.</summary>
        public static int Step(WordDocument document, int position, W.WdUnits unit, int count, out int moved)
        {
            var text = document.Text;
            moved = 0;
            for (int i = 0; i < Math.Abs(count); i++)
            {
                int next = count > 0 ? Forward(document, position, unit) : Backward(document, position, unit);
                if (next == position)
                {
                    break;
                }

                position = next;
                moved += Math.Sign(count);
            }

            return position;
        }

        private static int Forward(WordDocument document, int position, W.WdUnits unit)
        {
            var text = document.Text;
            if (position >= text.Length)
            {
                return position;
            }

            switch (unit)
            {
                case W.WdUnits.wdWord:
                    if (IsWordChar(text[position]))
                    {
                        while (position < text.Length && IsWordChar(text[position]))
                        {
                            position++;
                        }
                    }
                    else
                    {
                        position++;
                    }

                    while (position < text.Length && (text[position] == ' ' || text[position] == '\t'))
                    {
                        position++;
                    }

                    return position;
                case W.WdUnits.wdParagraph:
                    return ParagraphAt(document, position).End;
                default:
                    return position + 1;
            }
        }

        private static int Backward(WordDocument document, int position, W.WdUnits unit)
        {
            var text = document.Text;
            if (position <= 0)
            {
                return 0;
            }

            switch (unit)
            {
                case W.WdUnits.wdWord:
                    while (position > 0 && (text[position - 1] == ' ' || text[position - 1] == '\t'))
                    {
                        position--;
                    }

                    if (position > 0 && IsWordChar(text[position - 1]))
                    {
                        while (position > 0 && IsWordChar(text[position - 1]))
                        {
                            position--;
                        }
                    }
                    else if (position > 0)
                    {
                        position--;
                    }

                    return position;
                case W.WdUnits.wdParagraph:
                    return ParagraphAt(document, position - 1).Start;
                default:
                    return position - 1;
            }
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '\'';
    }

    internal sealed class WordRangeInformation : W.RangeInformation
    {
        private readonly WordDocument document;
        private readonly int start;
        private readonly int end;

        public WordRangeInformation(WordDocument document, int start, int end)
        {
            this.document = document;
            this.start = start;
            this.end = end;
        }

        public dynamic this[W.WdInformation Type]
        {
            get
            {
                // Only these three kinds are answered in this stub, and every other kind gives -1,
                // where Word returns a real value for each. Pages here come from a fixed count of
                // lines per page rather than from laid-out text.
                switch (Type)
                {
                    case W.WdInformation.wdActiveEndPageNumber:
                        return document.LineOf(end) / document.LinesPerPage + 1;
                    case W.WdInformation.wdVerticalPositionRelativeToPage:
                        return document.PageSetup.TopMargin + document.LineOf(start) % document.LinesPerPage * WordDocument.LineHeight;
                    case W.WdInformation.wdHorizontalPositionRelativeToPage:
                        return document.PageSetup.LeftMargin;
                    default:
                        return -1;
                }
            }
        }
    }

    internal sealed class WordFind : W.Find
    {
        private readonly WordRange range;

        public WordFind(WordRange range)
        {
            this.range = range;
        }

        /// <summary>Looks for the text in the range (from a collapsed range: to the end of the story); a match becomes the range.</summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null, object Replace = null)
        {
            // Only FindText and MatchCase are read here. Whole word, wildcards, sounds-like, word
            // forms, direction, wrap, format and the replacement arguments are ignored, so no text
            // is ever replaced, while Word honours all of them and replaces text when Replace asks
            // for it.
            string value = Convert.ToString(FindText, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            bool matchCase = WordDocument.IsGiven(MatchCase) && Convert.ToBoolean(MatchCase, CultureInfo.InvariantCulture);
            int start = range.Start;
            int end = range.Start == range.End ? range.Doc.Text.Length : range.End;
            string text = range.Doc.Text.ToString(start, end - start);
            int found = text.IndexOf(value, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (found < 0)
            {
                return false;
            }

            range.SetRange(start + found, start + found + value.Length);
            return true;
        }
    }

    internal sealed class WordFont : W.Font
    {
        private readonly WordDocument document;
        private readonly int start;
        private readonly int end;

        public WordFont(WordDocument document, int start, int end)
        {
            this.document = document;
            this.start = start;
            this.end = end;
        }

        public string Name
        {
            get => (string)document.GetFormat(start, end, "font.name", "Calibri");
            set => document.SetFormat(start, end, "font.name", value);
        }

        public float Size
        {
            get => (float)document.GetFormat(start, end, "font.size", 11f);
            set => document.SetFormat(start, end, "font.size", value);
        }

        public int Hidden
        {
            get => (int)document.GetFormat(start, end, "font.hidden", 0);
            set => document.SetFormat(start, end, "font.hidden", value);
        }

        public int Superscript
        {
            get => (int)document.GetFormat(start, end, "font.superscript", 0);
            set => document.SetFormat(start, end, "font.superscript", value);
        }

        public static void Copy(W.Font from, W.Font to)
        {
            to.Name = from.Name;
            to.Size = from.Size;
            to.Hidden = from.Hidden;
            to.Superscript = from.Superscript;
        }
    }

    internal sealed class WordParagraphFormat : W.ParagraphFormat
    {
        private readonly WordDocument document;
        private readonly int start;
        private readonly int end;

        public WordParagraphFormat(WordDocument document, int start, int end)
        {
            this.document = document;
            this.start = start;
            this.end = end;
        }

        public float SpaceAfter
        {
            get => (float)document.GetFormat(start, end, "para.spaceAfter", 0f);
            set => document.SetFormat(start, end, "para.spaceAfter", value);
        }

        public int SpaceAfterAuto
        {
            get => (int)document.GetFormat(start, end, "para.spaceAfterAuto", 0);
            set => document.SetFormat(start, end, "para.spaceAfterAuto", value);
        }

        public float SpaceBefore
        {
            get => (float)document.GetFormat(start, end, "para.spaceBefore", 0f);
            set => document.SetFormat(start, end, "para.spaceBefore", value);
        }

        public int SpaceBeforeAuto
        {
            get => (int)document.GetFormat(start, end, "para.spaceBeforeAuto", 0);
            set => document.SetFormat(start, end, "para.spaceBeforeAuto", value);
        }

        public int KeepTogether
        {
            get => (int)document.GetFormat(start, end, "para.keepTogether", 0);
            set => document.SetFormat(start, end, "para.keepTogether", value);
        }

        public int KeepWithNext
        {
            get => (int)document.GetFormat(start, end, "para.keepWithNext", 0);
            set => document.SetFormat(start, end, "para.keepWithNext", value);
        }

        public static void Copy(W.ParagraphFormat from, W.ParagraphFormat to)
        {
            to.SpaceAfter = from.SpaceAfter;
            to.SpaceAfterAuto = from.SpaceAfterAuto;
            to.SpaceBefore = from.SpaceBefore;
            to.SpaceBeforeAuto = from.SpaceBeforeAuto;
            to.KeepTogether = from.KeepTogether;
            to.KeepWithNext = from.KeepWithNext;
        }
    }

    internal sealed class WordCharacters : W.Characters
    {
        private readonly WordDocument document;
        private readonly int start;
        private readonly int end;

        public WordCharacters(WordDocument document, int start, int end)
        {
            this.document = document;
            this.start = start;
            this.end = end;
        }

        public int Count => end - start;

        public W.Range this[int Index]
        {
            get
            {
                if (Index < 1 || Index > Count)
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }

                return new WordRange(document, start + Index - 1, start + Index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }
    }

    internal sealed class WordParagraphs : W.Paragraphs
    {
        private readonly WordDocument document;
        private readonly List<(int Start, int End)> paragraphs;

        public WordParagraphs(WordDocument document, List<(int Start, int End)> paragraphs)
        {
            this.document = document;
            this.paragraphs = paragraphs;
        }

        public int Count => paragraphs.Count;

        public W.Paragraph this[int Index] => new WordParagraph(document, paragraphs[Index - 1].Start, paragraphs[Index - 1].End);

        public W.Paragraph Last => this[Count];

        /// <summary>Adds an empty paragraph in front of the range (at the end of the story when none is given).</summary>
        public W.Paragraph Add(object Range = null)
        {
            int at = Range is W.Range range ? range.Start : document.Text.Length - 1;
            document.InsertText(at, "\r");
            return new WordParagraph(document, at, at + 1);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }
    }

    internal sealed class WordParagraph : W.Paragraph
    {
        private readonly WordDocument document;
        private readonly Span span;

        public WordParagraph(WordDocument document, int start, int end)
        {
            this.document = document;
            span = document.NewSpan(start, end);
        }

        public W.Range Range => new WordRange(document, span.Start, span.End);

        public W.ParagraphFormat Format
        {
            get => new WordParagraphFormat(document, span.Start, span.End);
            set => WordParagraphFormat.Copy(value, new WordParagraphFormat(document, span.Start, span.End));
        }

        public W.Paragraph Next(object Count = null)
        {
            int position = TextLayout.Step(document, span.End - 1, W.WdUnits.wdParagraph, WordRange.CountOf(Count), out int moved);
            if (moved == 0 || position >= document.Text.Length)
            {
                return null;
            }

            var paragraph = TextLayout.ParagraphAt(document, position);
            return new WordParagraph(document, paragraph.Start, paragraph.End);
        }
    }

    /// <summary>
    /// The bookmarks of a document, or those that meet a range, in the order of their starts (of two starting together, the
    /// enclosing one first); names starting with "_" are hidden unless ShowHidden is on.
    /// </summary>
    internal sealed class WordBookmarks : W.Bookmarks
    {
        private readonly WordDocument document;
        private readonly WordRange range;

        public WordBookmarks(WordDocument document, WordRange range)
        {
            this.document = document;
            this.range = range;
        }

        private List<BookmarkItem> Items => document.BookmarkItems
            .Where(b => document.IsShown(b) && (range == null || range.Overlaps(b.Span.Start, b.Span.End)))
            .OrderBy(b => b.Span.Start).ThenByDescending(b => b.Span.End).ThenBy(b => b.Name, StringComparer.OrdinalIgnoreCase).ToList();

        public int Count => Items.Count;

        public bool ShowHidden
        {
            get => document.ShowHiddenBookmarks;
            set => document.ShowHiddenBookmarks = value;
        }

        public W.Bookmark this[object Index]
        {
            get
            {
                BookmarkItem item = Index is string name
                    ? document.BookmarkItems.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Items.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1);
                return item == null ? throw new COMException("The requested member of the collection does not exist.") : new WordBookmark(document, item);
            }
        }

        public W.Bookmark Add(string Name, object Range = null)
        {
            W.Range target = Range as W.Range ?? document.Window.Selection.Range;
            return new WordBookmark(document, document.AddBookmark(Name, target.Start, target.End));
        }

        public W.Bookmark Add(string Name, ref object Range) => Add(Name, Range);

        public bool Exists(string Name) => document.BookmarkItems.Any(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator GetEnumerator() => Items.Select(b => new WordBookmark(document, b)).ToList().GetEnumerator();
    }

    internal sealed class WordBookmark : W.Bookmark
    {
        private readonly WordDocument document;
        private readonly BookmarkItem item;

        public WordBookmark(WordDocument document, BookmarkItem item)
        {
            this.document = document;
            this.item = item;
        }

        public string Name => item.Name;

        public int Start
        {
            get => item.Span.Start;
            set
            {
                item.Span.Start = document.Clamp(value);
                item.Span.End = Math.Max(item.Span.Start, item.Span.End);
            }
        }

        public int End
        {
            get => item.Span.End;
            set
            {
                item.Span.End = document.Clamp(value);
                item.Span.Start = Math.Min(item.Span.Start, item.Span.End);
            }
        }

        public W.Range Range => new WordRange(document, item.Span.Start, item.Span.End);

        public void Delete()
        {
            document.BookmarkItems.Remove(item);
            document.Saved = false;
        }

        public override bool Equals(object obj) => obj is WordBookmark other && other.item == item;

        public override int GetHashCode() => item.GetHashCode();
    }

    /// <summary>The content controls of a document, or those inside a range (not one whose content is just the range).</summary>
    internal sealed class WordContentControls : W.ContentControls
    {
        private readonly WordDocument document;
        private readonly WordRange range;

        public WordContentControls(WordDocument document, WordRange range)
        {
            this.document = document;
            this.range = range;
        }

        private List<ControlItem> Items => document.ControlsInOrder()
            .Where(c => range == null || range.Start <= c.Span.Start && c.Span.End <= range.End && !(c.Span.Start == range.Start && c.Span.End == range.End))
            .ToList();

        public int Count => Items.Count;

        public W.ContentControl Add(W.WdContentControlType Type, object Range)
        {
            W.Range target = Range as W.Range ?? range ?? document.Window.Selection.Range;
            return new WordContentControl(document, document.AddControl(Type, target.Start, target.End));
        }

        public W.ContentControl Add(W.WdContentControlType Type, ref object Range) => Add(Type, Range);

        public IEnumerator GetEnumerator() => Items.Select(c => new WordContentControl(document, c)).ToList().GetEnumerator();
    }

    internal sealed class WordContentControl : W.ContentControl
    {
        private readonly WordDocument document;
        private readonly ControlItem item;

        public WordContentControl(WordDocument document, ControlItem item)
        {
            this.document = document;
            this.item = item;
        }

        public string ID => ((uint)item.Id).ToString(CultureInfo.InvariantCulture);

        public string Tag
        {
            get => item.Tag;
            set => Set(() => item.Tag = value ?? string.Empty);
        }

        public string Title
        {
            get => item.Title;
            set => Set(() => item.Title = value ?? string.Empty);
        }

        public bool LockContents
        {
            get => item.LockContents;
            set => Set(() => item.LockContents = value);
        }

        public bool LockContentControl
        {
            get => item.LockContentControl;
            set => Set(() => item.LockContentControl = value);
        }

        public bool Temporary
        {
            get => item.Temporary;
            set => Set(() => item.Temporary = value);
        }

        public W.Range Range => new WordRange(document, item.Span.Start, item.Span.End);

        public W.ContentControl ParentContentControl
        {
            get
            {
                ControlItem parent = document.ControlAround(item.Span.Start, item.Span.End, item);
                return parent == null ? null : new WordContentControl(document, parent);
            }
        }

        public void Delete(bool DeleteContents = false)
        {
            if (item.LockContentControl)
            {
                throw new COMException("This content control cannot be deleted.");
            }

            document.ControlItems.Remove(item);
            if (DeleteContents)
            {
                document.DeleteText(item.Span.Start, item.Span.End);
            }

            document.Saved = false;
        }

        public override bool Equals(object obj) => obj is WordContentControl other && other.item == item;

        public override int GetHashCode() => item.GetHashCode();

        private void Set(Action action)
        {
            action();
            document.Saved = false;
        }
    }

    internal sealed class WordRevisions : W.Revisions
    {
        private readonly WordDocument document;
        private readonly List<RevisionItem> items;

        public WordRevisions(WordDocument document, List<RevisionItem> items)
        {
            this.document = document;
            this.items = items;
        }

        public int Count => items.Count;

        public W.Revision this[int Index] => new WordRevision(document, items[Index - 1]);

        public IEnumerator GetEnumerator() => items.Select(r => new WordRevision(document, r)).ToList().GetEnumerator();
    }

    internal sealed class WordRevision : W.Revision
    {
        private readonly WordDocument document;
        private readonly RevisionItem item;

        public WordRevision(WordDocument document, RevisionItem item)
        {
            this.document = document;
            this.item = item;
        }

        public W.WdRevisionType Type => item.Type;

        public W.Range Range => new WordRange(document, item.Span.Start, item.Span.End);
    }

    /// <summary>The editing permissions set on exactly this range.</summary>
    internal sealed class WordEditors : W.Editors
    {
        private readonly WordDocument document;
        private readonly WordRange range;

        public WordEditors(WordDocument document, WordRange range)
        {
            this.document = document;
            this.range = range;
        }

        private List<EditorItem> Items => document.EditorItems.Where(e => e.Span.Start == range.Start && e.Span.End == range.End).ToList();

        public int Count => Items.Count;

        public W.Editor Item(object Index)
        {
            string id = IdOf(Index);
            EditorItem item = id != null
                ? Items.FirstOrDefault(e => e.Id == id)
                : Items.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1);
            return item == null ? throw new COMException("The requested member of the collection does not exist.") : new WordEditor(document, item);
        }

        public W.Editor Add(object EditorID)
        {
            var item = new EditorItem { Span = document.NewSpan(range.Start, range.End), Id = IdOf(EditorID) ?? Convert.ToString(EditorID, CultureInfo.InvariantCulture) };
            document.EditorItems.Add(item);
            return new WordEditor(document, item);
        }

        public IEnumerator GetEnumerator() => Items.Select(e => new WordEditor(document, e)).ToList().GetEnumerator();

        private static string IdOf(object index)
        {
            if (index is W.WdEditorType type)
            {
                return type == W.WdEditorType.wdEditorEveryone ? "everyone" : type.ToString();
            }

            return index as string;
        }
    }

    internal sealed class WordEditor : W.Editor
    {
        private readonly WordDocument document;
        private readonly EditorItem item;

        public WordEditor(WordDocument document, EditorItem item)
        {
            this.document = document;
            this.item = item;
        }

        public void Delete() => document.EditorItems.Remove(item);
    }
}
