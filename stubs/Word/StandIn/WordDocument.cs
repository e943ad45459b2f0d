// Plain in-memory stand-in of a Word document (Microsoft.Office.Interop.Word.Document). The main story
// is one string, as Word addresses it: paragraphs end with "\r", each table cell and each table row
// ends with the mark "\r\a". Bookmarks, content controls, table cells, revisions, editors, formatting
// and every live Range are spans over that string that move with each edit.
namespace OfficeStandIn.Word
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Office.Core;
    using W = Microsoft.Office.Interop.Word;

    /// <summary>A stretch of the story [Start, End) that follows the edits.</summary>
    internal sealed class Span
    {
        public Span(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start;

        public int End;

        public bool Contains(int start, int end) => Start <= start && end <= End;

        public bool Overlaps(int start, int end) => start == end ? Start <= start && start < End || Start == start && End == start : Start < end && start < End;
    }

    internal sealed class BookmarkItem
    {
        public string Name;
        public Span Span;
    }

    internal sealed class ControlItem
    {
        public int Id;
        public int Order;
        public Span Span;
        public W.WdContentControlType Type;
        public string Tag = string.Empty;
        public string Title = string.Empty;
        public bool LockContents;
        public bool LockContentControl;
        public bool Temporary;
    }

    internal sealed class RevisionItem
    {
        public Span Span;
        public W.WdRevisionType Type;
        public string Author;
        public DateTime Date;
    }

    internal sealed class EditorItem
    {
        public Span Span;
        public string Id;
    }

    internal sealed class FormatItem
    {
        public Span Span;
        public string Property;
        public object Value;
    }

    internal sealed class CellItem
    {
        public Span Span;
        public float Width = 100f;
    }

    internal sealed class RowItem
    {
        public List<CellItem> Cells = new List<CellItem>();
        public Span EndMark;
        public float Height;
        public W.WdRowHeightRule? HeightRule;
        public W.WdLineStyle? InsideLineStyle;
        public W.WdLineStyle? OutsideLineStyle;

        public int Start => Cells.Count > 0 ? Cells[0].Span.Start : EndMark.Start;

        public int End => EndMark.End;
    }

    internal sealed class TableItem
    {
        public List<RowItem> Rows = new List<RowItem>();
        public bool AllowAutoFit = true;
        public W.WdRowAlignment Alignment;
        public W.WdLineStyle InsideLineStyle = W.WdLineStyle.wdLineStyleSingle;
        public W.WdLineStyle OutsideLineStyle = W.WdLineStyle.wdLineStyleSingle;

        public int Start => Rows[0].Start;

        public int End => Rows[Rows.Count - 1].End;

        public int ColumnCount => Rows.Count == 0 ? 0 : Rows.Max(r => r.Cells.Count);
    }

    public class WordDocument : W.Document
    {
        internal const string CellMark = "\r\a";

        private readonly WordApplication application;
        private readonly List<WeakReference<Span>> spans = new List<WeakReference<Span>>();
        private int spansAtLastPrune;
        private int nextControlOrder;
        private static readonly Random Ids = new Random();

        internal readonly StringBuilder Text = new StringBuilder("\r");
        internal readonly List<BookmarkItem> BookmarkItems = new List<BookmarkItem>();
        internal readonly List<ControlItem> ControlItems = new List<ControlItem>();
        internal readonly List<TableItem> TableItems = new List<TableItem>();
        internal readonly List<RevisionItem> RevisionItems = new List<RevisionItem>();
        internal readonly List<EditorItem> EditorItems = new List<EditorItem>();
        internal readonly List<FormatItem> FormatItems = new List<FormatItem>();

        internal WordDocument(WordApplication application, string fullName, string name)
        {
            this.application = application;
            FullName = fullName ?? name;
            Name = name;
            HasPath = fullName != null;
            XmlParts = new XmlPartCollection(application);
            Window = new WordWindow(this);
            PageSetup = new WordPageSetup();
            Saved = true;
        }

        public event W.DocumentEvents2_CloseEventHandler Close;

        public event W.DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;

        internal WordApplication WordApp => application;

        internal WordWindow Window { get; }

        internal WordPageSetup PageSetup { get; }

        internal XmlPartCollection XmlParts { get; }

        internal bool HasPath { get; private set; }

        internal bool ShowHiddenBookmarks { get; set; }

        internal bool IsClosed { get; private set; }

        /// <summary>The whole story as Word gives it in Range.Text.</summary>
        public string StoryText => Text.ToString();

        public W.Application Application => application;

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public bool Saved { get; set; }

        public bool TrackRevisions { get; set; }

        public bool ShowRevisions { get; set; } = true;

        public W.WdProtectionType ProtectionType { get; internal set; } = W.WdProtectionType.wdNoProtection;

        public bool InPrintPreview { get; private set; }

        public W.Window ActiveWindow => Window;

        public W.Bookmarks Bookmarks => new WordBookmarks(this, null);

        public W.ContentControls ContentControls => new WordContentControls(this, null);

        public CustomXMLParts CustomXMLParts => XmlParts;

        public W.Characters Characters => Content.Characters;

        public W.Range Content => new WordRange(this, 0, Text.Length);

        public W.Range Range(object Start = null, object End = null)
        {
            int start = IsGiven(Start) ? Convert.ToInt32(Start, CultureInfo.InvariantCulture) : 0;
            int end = IsGiven(End) ? Convert.ToInt32(End, CultureInfo.InvariantCulture) : Text.Length;
            return new WordRange(this, start, end);
        }

        public W.Range Range(ref object Start, ref object End) => Range(Start, End);

        public void Activate() => application.SetActive(this);

        public void Save()
        {
            if (!HasPath)
            {
                // With no file yet, Word asks for a name; here the document goes beside the current folder's files under its name.
                SaveAs2(System.IO.Path.GetFullPath(Name + ".docx"));
                return;
            }

            if (application.BeforeSave(this))
            {
                DocxFormat.Save(this, FullName);
                Saved = true;
            }
        }

        public void SaveAs2(object FileName = null)
        {
            string path = System.IO.Path.GetFullPath(Convert.ToString(FileName, CultureInfo.InvariantCulture));
            if (application.BeforeSave(this))
            {
                DocxFormat.Save(this, path);
                FullName = path;
                Name = System.IO.Path.GetFileName(path);
                HasPath = true;
                Saved = true;
            }
        }

        /// <summary>
        /// Only wdSaveChanges saves. With wdPromptToSaveChanges or no value at all, an unsaved
        /// document closes without asking, where Word would ask the user. OriginalFormat and
        /// RouteDocument are ignored.
        /// </summary>
        void W._Document.Close(object SaveChanges, object OriginalFormat, object RouteDocument)
        {
            if (IsClosed || !application.BeforeClose(this))
            {
                return;
            }

            if (IsGiven(SaveChanges) && Convert.ToInt32(SaveChanges, CultureInfo.InvariantCulture) == SaveChangesOption && !Saved)
            {
                Save();
            }

            IsClosed = true;
            application.Closed(this);
            Close?.Invoke();
            Window.Destroy();
        }

        /// <summary>
        /// Only records the type and ignores NoReset, Password, UseIRM and EnforceStyleLock,
        /// whereas Word keeps the password to check it on Unprotect.
        /// </summary>
        public void Protect(W.WdProtectionType Type, object NoReset = null, object Password = null, object UseIRM = null, object EnforceStyleLock = null) => ProtectionType = Type;

        /// <summary>
        /// Lifts protection whatever password is given, while Word raises an error when the
        /// password is wrong.
        /// </summary>
        public void Unprotect(object Password = null) => ProtectionType = W.WdProtectionType.wdNoProtection;

        /// <summary>The stand-in keeps no undo list.</summary>
        public void UndoClear()
        {
        }

        /// <summary>
        /// Only sets InPrintPreview, whereas Word switches the window to print preview.
        /// </summary>
        public void PrintPreview() => InPrintPreview = true;

        public void ClosePrintPreview() => InPrintPreview = false;

        /// <summary>The value of wdSaveChanges.</summary>
        private const int SaveChangesOption = -1;

        internal static bool IsGiven(object value) => value != null && !(value is System.Reflection.Missing);

        // Spans and edits

        internal Span NewSpan(int start, int end)
        {
            start = Clamp(start);
            end = Math.Max(start, Clamp(end));
            var span = new Span(start, end);
            spans.Add(new WeakReference<Span>(span));
            if (spans.Count > spansAtLastPrune + 4096)
            {
                spans.RemoveAll(r => !r.TryGetTarget(out _));
                spansAtLastPrune = spans.Count;
            }

            return span;
        }

        internal int Clamp(int position) => Math.Max(0, Math.Min(Text.Length, position));

        private IEnumerable<Span> LiveSpans()
        {
            foreach (WeakReference<Span> reference in spans)
            {
                if (reference.TryGetTarget(out Span span))
                {
                    yield return span;
                }
            }
        }

        /// <summary>
        /// Inserts text at a position. A span that holds the position (or is empty there) grows; one that
        /// starts after it moves. A structural insertion (new rows, cells, paragraphs between tables) moves
        /// the spans that start at the position too.
        /// </summary>
        internal void InsertText(int position, string value, bool structural = false, bool track = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            position = Clamp(position);
            int n = value.Length;
            Text.Insert(position, value);
            foreach (Span span in LiveSpans())
            {
                if (span.Start > position || structural && span.Start == position)
                {
                    span.Start += n;
                    span.End += n;
                }
                else if (span.End > position || span.Start == position && span.End == position)
                {
                    span.End += n;
                }
            }

            if (track && TrackRevisions && !structural)
            {
                RevisionItems.Add(new RevisionItem { Span = NewSpan(position, position + n), Type = W.WdRevisionType.wdRevisionInsert, Author = application.UserName, Date = DateTime.Now });
            }

            Saved = false;
        }

        /// <summary>Takes text out of the story; spans inside it collapse to its start.</summary>
        internal void RemoveText(int start, int end)
        {
            start = Clamp(start);
            end = Clamp(end);
            if (end <= start)
            {
                return;
            }

            int n = end - start;
            Text.Remove(start, n);
            foreach (Span span in LiveSpans())
            {
                span.Start = span.Start <= start ? span.Start : span.Start >= end ? span.Start - n : start;
                span.End = span.End <= start ? span.End : span.End >= end ? span.End - n : start;
            }

            Saved = false;
        }

        /// <summary>
        /// Deletes a stretch as Word does: tables, content controls and bookmarks wholly inside it go with
        /// it; cell and row marks of tables that are only partly inside stay (their cells are emptied).
        /// With tracked revisions the text stays, marked as deleted.
        /// </summary>
        internal int DeleteText(int start, int end)
        {
            start = Clamp(start);
            end = Clamp(end);
            if (end <= start)
            {
                return 0;
            }

            List<TableItem> whole = TableItems.Where(t => start <= t.Start && t.End <= end).ToList();
            var kept = new List<(int Start, int End)>();
            foreach (TableItem table in TableItems.Except(whole))
            {
                foreach (RowItem row in table.Rows)
                {
                    foreach (CellItem cell in row.Cells)
                    {
                        kept.Add((cell.Span.End - 2, cell.Span.End));
                    }

                    kept.Add((row.EndMark.Start, row.EndMark.End));
                }
            }

            var pieces = new List<(int Start, int End)>();
            int from = start;
            foreach (var mark in kept.Where(m => m.Start < end && start < m.End).OrderBy(m => m.Start))
            {
                if (mark.Start > from)
                {
                    pieces.Add((from, mark.Start));
                }

                from = Math.Max(from, mark.End);
            }

            if (from < end)
            {
                pieces.Add((from, end));
            }

            if (TrackRevisions)
            {
                foreach (var piece in pieces)
                {
                    RevisionItems.Add(new RevisionItem { Span = NewSpan(piece.Start, piece.End), Type = W.WdRevisionType.wdRevisionDelete, Author = application.UserName, Date = DateTime.Now });
                }

                Saved = false;
                return pieces.Sum(p => p.End - p.Start);
            }

            foreach (TableItem table in whole)
            {
                TableItems.Remove(table);
            }

            ControlItems.RemoveAll(c => start <= c.Span.Start && c.Span.End <= end && !(c.Span.Start == start && c.Span.End == end));
            BookmarkItems.RemoveAll(b => start <= b.Span.Start && b.Span.End <= end && !(b.Span.Start == start && b.Span.End == end));
            int removed = 0;
            foreach (var piece in pieces.OrderByDescending(p => p.Start))
            {
                RemoveText(piece.Start, piece.End);
                removed += piece.End - piece.Start;
            }

            RevisionItems.RemoveAll(r => r.Span.Start == r.Span.End);
            EditorItems.RemoveAll(e => e.Span.Start == e.Span.End);
            FormatItems.RemoveAll(f => f.Span.Start == f.Span.End);
            return removed;
        }

        // Structures

        internal ControlItem AddControl(W.WdContentControlType type, int start, int end, int id = 0, bool raise = true)
        {
            var control = new ControlItem
            {
                Id = id != 0 ? id : NewControlId(),
                Order = nextControlOrder++,
                Span = NewSpan(start, end),
                Type = type,
            };
            ControlItems.Add(control);
            Saved = false;
            if (raise)
            {
                ContentControlAfterAdd?.Invoke(new WordContentControl(this, control), false);
            }

            return control;
        }

        internal void RaiseControlAdded(ControlItem control) => ContentControlAfterAdd?.Invoke(new WordContentControl(this, control), false);

        private int NewControlId()
        {
            int id;
            do
            {
                id = Ids.Next(1, int.MaxValue);
            }
            while (ControlItems.Any(c => c.Id == id));

            return id;
        }

        internal IEnumerable<ControlItem> ControlsInOrder() => ControlItems.OrderBy(c => c.Span.Start).ThenByDescending(c => c.Span.End).ThenBy(c => c.Order);

        /// <summary>The innermost content control holding a stretch, other than the one given.</summary>
        internal ControlItem ControlAround(int start, int end, ControlItem except = null)
        {
            return ControlItems.Where(c => c != except && c.Span.Contains(start, end)
                    && (except == null || c.Order < except.Order || c.Span.Start < except.Span.Start || c.Span.End > except.Span.End))
                .OrderBy(c => c.Span.End - c.Span.Start).ThenByDescending(c => c.Order).FirstOrDefault();
        }

        internal BookmarkItem AddBookmark(string name, int start, int end)
        {
            BookmarkItems.RemoveAll(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
            var bookmark = new BookmarkItem { Name = name, Span = NewSpan(start, end) };
            BookmarkItems.Add(bookmark);
            Saved = false;
            return bookmark;
        }

        internal bool IsShown(BookmarkItem bookmark) => ShowHiddenBookmarks || !bookmark.Name.StartsWith("_", StringComparison.Ordinal);

        internal TableItem TableAt(int start, int end) => TableItems.FirstOrDefault(t => t.Start <= start && end <= t.End && start < t.End);

        internal RowItem InsertRow(TableItem table, int index)
        {
            int columns = Math.Max(1, index < table.Rows.Count ? table.Rows[index].Cells.Count : table.Rows[table.Rows.Count - 1].Cells.Count);
            int at = index < table.Rows.Count ? table.Rows[index].Start : table.End;
            InsertText(at, string.Concat(Enumerable.Repeat(CellMark, columns + 1)), structural: true, track: false);
            var row = new RowItem();
            RowItem model = table.Rows[Math.Min(index, table.Rows.Count - 1)];
            for (int c = 0; c < columns; c++)
            {
                row.Cells.Add(new CellItem { Span = NewSpan(at, at + 2), Width = c < model.Cells.Count ? model.Cells[c].Width : 100f });
                at += 2;
            }

            row.EndMark = NewSpan(at, at + 2);
            table.Rows.Insert(index, row);
            return row;
        }

        internal void InsertColumn(TableItem table, int index)
        {
            foreach (RowItem row in table.Rows)
            {
                int at = index < row.Cells.Count ? row.Cells[index].Span.Start : row.EndMark.Start;
                InsertText(at, CellMark, structural: true, track: false);
                row.Cells.Insert(Math.Min(index, row.Cells.Count), new CellItem { Span = NewSpan(at, at + 2) });
            }
        }

        internal void DeleteRow(TableItem table, RowItem row)
        {
            table.Rows.Remove(row);
            RemoveCells(row.Start, row.End);
            if (table.Rows.Count == 0)
            {
                TableItems.Remove(table);
            }
        }

        internal void DeleteColumn(TableItem table, int index)
        {
            foreach (RowItem row in table.Rows.Where(r => index < r.Cells.Count).ToList())
            {
                CellItem cell = row.Cells[index];
                row.Cells.RemoveAt(index);
                RemoveCells(cell.Span.Start, cell.Span.End);
                if (row.Cells.Count == 0)
                {
                    DeleteRow(table, row);
                }
            }
        }

        /// <summary>Removes deleted rows or cells: the bookmarks wholly inside them go with them.</summary>
        private void RemoveCells(int start, int end)
        {
            BookmarkItems.RemoveAll(b => start <= b.Span.Start && b.Span.End <= end);
            RemoveText(start, end);
        }

        internal void DeleteTable(TableItem table)
        {
            TableItems.Remove(table);
            RemoveText(table.Start, table.End);
        }

        /// <summary>Splits a table before a row: a paragraph mark goes between the two tables.</summary>
        internal TableItem SplitTable(TableItem table, int rowIndex)
        {
            if (rowIndex <= 0 || rowIndex >= table.Rows.Count)
            {
                throw new COMException("The requested member of the collection does not exist.");
            }

            int at = table.Rows[rowIndex].Start;
            InsertText(at, "\r", structural: true, track: false);
            var second = new TableItem { AllowAutoFit = table.AllowAutoFit, Alignment = table.Alignment };
            second.Rows.AddRange(table.Rows.Skip(rowIndex));
            table.Rows.RemoveRange(rowIndex, table.Rows.Count - rowIndex);
            TableItems.Add(second);
            TableItems.Sort((a, b) => a.Start.CompareTo(b.Start));
            return second;
        }

        internal bool IsRowMark(int position) => TableItems.Any(t => t.Rows.Any(r => r.EndMark.Start == position));

        // Formatting kept as spans: the newest setting that covers a range wins.

        internal object GetFormat(int start, int end, string property, object fallback)
        {
            for (int i = FormatItems.Count - 1; i >= 0; i--)
            {
                FormatItem item = FormatItems[i];
                if (item.Property == property && item.Span.Start <= start && end <= item.Span.End)
                {
                    return item.Value;
                }
            }

            return fallback;
        }

        internal void SetFormat(int start, int end, string property, object value)
        {
            FormatItems.RemoveAll(f => f.Property == property && start <= f.Span.Start && f.Span.End <= end);
            FormatItems.Add(new FormatItem { Span = NewSpan(start, end), Property = property, Value = value });
        }

        // Simple page layout: every paragraph and table row is one line of 14.4 points.

        internal const float LineHeight = 14.4f;

        internal int LineOf(int position)
        {
            int lines = 0;
            for (int i = 0; i < Math.Min(position, Text.Length); i++)
            {
                if (Text[i] == '\r' && (i + 1 >= Text.Length || Text[i + 1] != '\a') || Text[i] == '\a' && IsRowMark(i - 1))
                {
                    lines++;
                }
            }

            return lines;
        }

        internal int LinesPerPage => Math.Max(1, (int)((PageSetup.PageHeight - PageSetup.TopMargin - PageSetup.BottomMargin) / LineHeight));
    }

    internal sealed class WordPageSetup : W.PageSetup
    {
        public float PageHeight { get; set; } = 792f;

        public float TopMargin { get; set; } = 72f;

        public float BottomMargin { get; set; } = 72f;

        public float LeftMargin { get; set; } = 72f;
    }

    /// <summary>
    /// The one window of a document, with its view and selection. Its handle is that of a hidden
    /// WinForms window, made when the handle is first asked for, so that the add-ins' forms can
    /// have it as their owner; the window is destroyed when the document closes.
    /// </summary>
    public class WordWindow : W.Window, W.Pane
    {
        private readonly WordDocument document;
        private readonly HostWindow window;
        private string caption;

        internal WordWindow(WordDocument document)
        {
            this.document = document;
            window = new HostWindow(() => Caption);
            View = new WordView();
            Selection = new WordSelection(document);
        }

        public string Caption
        {
            get => caption ?? document.Name;
            set => caption = value;
        }

        public int Hwnd => window.Handle;

        public W.View View { get; }

        public W.Pane ActivePane => this;

        internal WordSelection Selection { get; }

        public void SetFocus() => document.Activate();

        internal void Destroy() => window.Destroy();

        /// <summary>
        /// Both overloads do nothing here, while Word scrolls the window to show the object.
        /// </summary>
        public void ScrollIntoView(object obj, object Start = null)
        {
        }

        public void ScrollIntoView(object obj, ref object Start)
        {
        }
    }

    internal sealed class WordView : W.View
    {
        public W.WdRevisionsView RevisionsView { get; set; }

        public W.WdRevisionsMode RevisionsMode { get; set; }

        public bool ShowRevisionsAndComments { get; set; } = true;

        public int ShadeEditableRanges { get; set; } = -1;

        public W.WdSeekView SeekView { get; set; }
    }
}
