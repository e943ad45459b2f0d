using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using OfficeStandIn;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    /// <summary>
    /// Word's own commands that the ribbon XML's commands hand to the add-in while logged in, on a
    /// table linked to a workbook.
    /// </summary>
    [Collection("Word add-in")]
    public class WordCommandsTests
    {
        private readonly WordAddInFixture word;

        public WordCommandsTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// Copy goes ahead at once (Word copies); Paste is done by the add-in, which cancels Word's
        /// own.
        /// </summary>
        [Fact]
        public void CopyGoesAheadAndThePasteIsTheAddInsOwn()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Table table = document.Content.Tables[1];
                SelectText(table, 2, 1, "North");

                Assert.Equal((false, string.Empty), Command("Copy"));
                Clipboard.SetText(word.App.Selection.Text); // Word copies the text.
                document.Range(0, 0).Select();
                Assert.Equal((true, string.Empty), Command("Paste"));

                Assert.StartsWith("NorthRevenue by region:", document.Content.Text);
                Assert.Equal(new[] { "Region|Revenue", "North|1,250.50", "South|3,400.00" }, LinkedWorkbook.Rows(table));
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Cut asks the add-in first: it refuses with nothing selected and on the linked table's
        /// header row, and lets Word cut a cell's text; the paste after it is the add-in's.
        /// </summary>
        [Fact]
        public void CutIsRefusedWithoutASelectionAndOnTheHeaderRowAndOtherwiseGoesAhead()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Table table = document.Content.Tables[1];

                SelectCell(table, 3, 1);
                Assert.Equal((true, "Nothing is selected to cut."), Command("Cut"));
                table.Rows[1].Range.Select();
                Assert.Equal((true, "The header row of a linked table cannot be removed."), Command("Cut"));
                SelectText(table, 3, 1, "South");
                Assert.Equal((false, string.Empty), Command("Cut"));

                // Word cuts the text; the add-in pastes it.
                Clipboard.SetText(word.App.Selection.Text);
                word.App.Selection.Range.Text = string.Empty;
                document.Range(0, 0).Select();
                Assert.Equal((true, string.Empty), Command("Paste"));

                Assert.StartsWith("SouthRevenue by region:", document.Content.Text);
                Assert.Equal(new[] { "Region|Revenue", "North|1,250.50", "|3,400.00" }, LinkedWorkbook.Rows(table));
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Rows inserted above and below a linked row are made by the add-in (Word's own insert is
        /// cancelled), and each linked row keeps its tag.
        /// </summary>
        [Fact]
        public void RowsInsertedInTheLinkedTableKeepEachLinkedRowsTag()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Table table = document.Content.Tables[1];
                string north = RowTag(document, table.Rows[2]), south = RowTag(document, table.Rows[3]);

                SelectCell(table, 2, 2);
                Assert.Equal((true, string.Empty), Command("TableRowsInsertAboveWord"));
                SelectCell(table, 4, 2);
                Assert.Equal((true, string.Empty), Command("TableRowsInsertBelowWord"));

                Assert.Equal(new[] { "Region|Revenue", "|", "North|1,250.50", "South|3,400.00", "|" }, LinkedWorkbook.Rows(table));
                Assert.Equal("North|1,250.50", TaggedRow(document, north));
                Assert.Equal("South|3,400.00", TaggedRow(document, south));
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Deleting a linked row asks first (No keeps it); the add-in deletes it and its tag, and the
        /// rows after it keep theirs.
        /// </summary>
        [Fact]
        public void DeletingALinkedRowAsksThenDropsItsTagAndKeepsTheOthers()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Table table = document.Content.Tables[1];
                string north = RowTag(document, table.Rows[2]), south = RowTag(document, table.Rows[3]);
                SelectCell(table, 2, 2);

                const string Confirm = "The selection holds tagged or linked content. Do you want to delete it?";
                Assert.Equal((true, Confirm), Command("TableRowsDelete", f => LinkedWorkbook.Click(f, "No")));
                Assert.Equal(3, table.Rows.Count);
                Assert.Equal((true, Confirm), Command("TableRowsDelete", f => LinkedWorkbook.Click(f, "Yes")));

                Assert.Equal(new[] { "Region|Revenue", "South|3,400.00" }, LinkedWorkbook.Rows(table));
                Assert.False(document.Bookmarks.Exists(north));
                Assert.Equal("South|3,400.00", TaggedRow(document, south));
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Columns inserted left and right of a linked column are made by the add-in, and each linked
        /// column keeps its tag on its header cell.
        /// </summary>
        [Fact]
        public void ColumnsInsertedInTheLinkedTableKeepEachLinkedColumnsTag()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Table table = document.Content.Tables[1];
                string region = CellTag(document, table.Cell(1, 1)), revenue = CellTag(document, table.Cell(1, 2));

                SelectCell(table, 2, 2);
                Assert.Equal((true, string.Empty), Command("TableColumnsInsertLeft"));
                SelectCell(table, 2, 3);
                Assert.Equal((true, string.Empty), Command("TableColumnsInsertRight"));

                Assert.Equal(new[] { "Region||Revenue|", "North||1,250.50|", "South||3,400.00|" }, LinkedWorkbook.Rows(table));
                Assert.Equal(CellTag(document, table.Cell(1, 1)), region);
                Assert.Equal(CellTag(document, table.Cell(1, 3)), revenue);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Deleting a linked column asks first; the add-in deletes it and its tag, and the columns
        /// after it keep theirs.
        /// </summary>
        [Fact]
        public void DeletingALinkedColumnDropsItsTagAndKeepsTheOthers()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Table table = document.Content.Tables[1];
                string region = CellTag(document, table.Cell(1, 1)), revenue = CellTag(document, table.Cell(1, 2));
                SelectCell(table, 2, 1);

                Assert.Equal((true, "The selection holds tagged or linked content. Do you want to delete it?"), Command("TableColumnsDelete", f => LinkedWorkbook.Click(f, "Yes")));

                Assert.Equal(new[] { "Revenue", "1,250.50", "3,400.00" }, LinkedWorkbook.Rows(table));
                Assert.False(document.Bookmarks.Exists(region));
                Assert.Equal(CellTag(document, table.Cell(1, 1)), revenue);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>The add-in switches the document's change tracking itself and cancels Word's toggle.</summary>
        [Fact]
        public void TrackChangesIsSwitchedByTheAddIn()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);

                Assert.Equal((true, string.Empty), Command("ReviewTrackChanges", pressed: true));
                Assert.True(document.TrackRevisions);
                Assert.Equal((true, string.Empty), Command("ReviewTrackChanges", pressed: false));
                Assert.False(document.TrackRevisions);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Runs a built-in command as Word does while the add-in's customUI takes it over: the
        /// command's onAction callback, named in the ribbon XML. Gives whether Word's own command
        /// is cancelled, and the messages shown (answered by <paramref name="answer"/>).
        /// </summary>
        private (bool Cancelled, string Messages) Command(string idMso, Action<Form> answer = null, bool? pressed = null)
        {
            XElement command = XDocument.Parse(word.Ribbon.GetCustomUI("Microsoft.Word.Document")).Descendants()
                .Single(e => e.Name.LocalName == "command" && (string)e.Attribute("idMso") == idMso);
            var control = new RibbonControl(idMso, null, word.App.ActiveWindow);
            object[] args = pressed.HasValue ? new object[] { control, pressed.Value, false } : new object[] { control, false };
            var shown = word.WatchWindows(() => word.Ribbon.GetType().GetMethod((string)command.Attribute("onAction")).Invoke(word.Ribbon, args), answer);
            return ((bool)args[args.Length - 1], string.Join("\n", shown.Keys.Select(LinkedWorkbook.MessageText)));
        }

        private void SelectCell(W.Table table, int row, int column) => SelectText(table, row, column, string.Empty);

        /// <summary>Selects the text at the start of a cell.</summary>
        private void SelectText(W.Table table, int row, int column, string text)
        {
            int start = table.Cell(row, column).Range.Start;
            word.App.Selection.SetRange(start, start + text.Length);
            Assert.Equal(text, word.App.Selection.Text);
        }

        /// <summary>The tag (a hidden bookmark) that spans exactly the range.</summary>
        private static string Tag(W._Document document, W.Range range)
        {
            document.Bookmarks.ShowHidden = true;
            return document.Bookmarks.Cast<W.Bookmark>().Single(b => b.Start == range.Start && b.End == range.End).Name;
        }

        private static string RowTag(W._Document document, W.Row row) => Tag(document, row.Range);

        private static string CellTag(W._Document document, W.Cell cell) => Tag(document, cell.Range);

        /// <summary>The cells of the table row that the tag spans exactly.</summary>
        private static string TaggedRow(W._Document document, string tag)
        {
            W.Range range = document.Bookmarks[tag].Range;
            W.Row row = range.Rows[1];
            Assert.Equal((row.Range.Start, row.Range.End), (range.Start, range.End));
            return string.Join("|", row.Cells.Cast<W.Cell>().Select(c => c.Range.Text.TrimEnd('\r', '\a')));
        }
    }
}
