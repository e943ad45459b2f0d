using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.WordDesigner;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.Managers;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    /// <summary>
    /// A workbook the tests link to: on Sheet1 a small table under the name Revenue (A1:B3, the
    /// numbers under the format #,##0.00) and a single cell under the name Growth (D1, under 0.0%).
    /// While it lives, the test begins behind the Aspose licence check: it marks LocalCacheMgr's
    /// Word and Cells licences as already initialized, and puts them back when disposed.
    /// </summary>
    public sealed class LinkedWorkbook : IDisposable
    {
        private static readonly FieldInfo[] LicenceFlags =
        {
            typeof(LocalCacheMgr).GetField("isAsposeWordInitialized", BindingFlags.Instance | BindingFlags.NonPublic),
            typeof(LocalCacheMgr).GetField("isApsoseCellsInitialized", BindingFlags.Instance | BindingFlags.NonPublic),
        };

        private readonly object[] before;

        public LinkedWorkbook()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h041-revenue-" + Guid.NewGuid().ToString("N") + ".xlsx");
            Write(1250.5, 3400, 0.125);
            before = Array.ConvertAll(LicenceFlags, f => f.GetValue(LocalCacheMgr.TheMgr));
            foreach (var flag in LicenceFlags)
            {
                flag.SetValue(LocalCacheMgr.TheMgr, true);
            }
        }

        public string Path { get; }

        /// <summary>Where a test saves its linked document (deleted with the workbook).</summary>
        public string DocumentPath => System.IO.Path.ChangeExtension(Path, ".docx");

        /// <summary>Writes the workbook with these values in B2, B3 and D1.</summary>
        public void Write(double north, double south, double growth)
        {
            using (var book = SpreadsheetDocument.Create(Path, SpreadsheetDocumentType.Workbook))
            {
                var part = book.AddWorkbookPart();
                part.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet(
                    new NumberingFormats(
                        new NumberingFormat { NumberFormatId = 164, FormatCode = "#,##0.00" },
                        new NumberingFormat { NumberFormatId = 165, FormatCode = "0.0%" }),
                    new Fonts(new Font()),
                    new Fills(new Fill()),
                    new Borders(new Border()),
                    new CellFormats(
                        new CellFormat(),
                        new CellFormat { NumberFormatId = 164, ApplyNumberFormat = true },
                        new CellFormat { NumberFormatId = 165, ApplyNumberFormat = true }));
                var sheetPart = part.AddNewPart<WorksheetPart>();
                sheetPart.Worksheet = new Worksheet(new SheetData(
                    Row(1, Text("A1", "Region"), Text("B1", "Revenue"), Number("D1", growth, 2)),
                    Row(2, Text("A2", "North"), Number("B2", north, 1)),
                    Row(3, Text("A3", "South"), Number("B3", south, 1))));
                part.Workbook = new Workbook(
                    new Sheets(new Sheet { Name = "Sheet1", SheetId = 1, Id = part.GetIdOfPart(sheetPart) }),
                    new DefinedNames(
                        new DefinedName("Sheet1!$A$1:$B$3") { Name = "Revenue" },
                        new DefinedName("Sheet1!$D$1") { Name = "Growth" }));
            }
        }

        /// <summary>
        /// Link to Workbook as a user does it: the button, then this workbook typed into the file
        /// dialog. Its sheets and named ranges then show in the links tab of the document's pane.
        /// </summary>
        public void LinkTo(WordAddInFixture word) => LinkTo(word, Path);

        /// <summary>Link to Workbook with a workbook's path typed into the file dialog; gives the windows the job showed.</summary>
        public static Dictionary<Form, Form> LinkTo(WordAddInFixture word, string path) =>
            word.WatchWindows(() => word.Press("LinkToWorkbookButton"), dialog =>
            {
                dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)dialog.AcceptButton).PerformClick();
            });

        /// <summary>
        /// Logs in and makes a document linked to this workbook as a user would: the table Revenue
        /// under "Revenue by region:", then the paragraph "Growth was 10.0% this year." with its
        /// number linked to Growth.
        /// </summary>
        public W._Document NewLinkedDocument(WordAddInFixture word)
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            document.Range(0, 0).Text = "Revenue by region:\r\rGrowth was 10.0% this year.";
            document.Range(19, 19).Select();
            LinkTo(word);
            Xunit.Assert.Empty(Apply(word, document, "Revenue"));
            Growth(document).Range.Select();
            LinkParagraph(word, document, "Growth");
            return document;
        }

        /// <summary>The document's paragraph that starts with "Growth".</summary>
        public static W.Paragraph Growth(W._Document document) =>
            document.Content.Paragraphs.Cast<W.Paragraph>().Single(p => p.Range.Text.StartsWith("Growth", StringComparison.Ordinal));

        /// <summary>
        /// Picks the range (a node of the links tree in the document's pane) and chooses Apply to
        /// Selection from the tree's context menu. Gives the windows the job showed.
        /// </summary>
        public Dictionary<Form, Form> Apply(WordAddInFixture word, W._Document document, string rangeName, Action<Form> answer = null) =>
            Choose(word, document, rangeName, "&Apply to Selection", answer);

        /// <summary>Picks a node of the links tree in the document's pane and chooses an item of the tree's context menu.</summary>
        public static Dictionary<Form, Form> Choose(WordAddInFixture word, W._Document document, string node, string item, Action<Form> answer = null)
        {
            var pane = word.Host.TaskPanes.Single(p => p.Window == document.ActiveWindow);
            var tree = Find<TreeViewAdv>(Find<UCCrossfireLinks>(pane.Control));
            tree.SelectedNode = Nodes(tree.Nodes).Single(n => n.Text == node || n.Text.StartsWith(node + " [", StringComparison.Ordinal));
            return word.WatchWindows(() =>
            {
                tree.ContextMenuStrip.Show(tree, 0, 0);
                var choice = tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == item);
                Xunit.Assert.True(choice.Enabled, item + " is not available");
                choice.PerformClick();
                tree.ContextMenuStrip.Close();
            }, answer);
        }

        /// <summary>Clicks the window's button of that text, if it has one (the window closes anyway).</summary>
        public static void Click(Form form, string button) =>
            form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", string.Empty) == button)?.PerformClick();

        /// <summary>The text of a message box (Mono's message box draws it).</summary>
        public static string MessageText(Form messageBox) =>
            (string)messageBox.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(messageBox);

        /// <summary>
        /// A paragraph link: with the paragraph selected, Paragraph Links opens the window that
        /// lists the paragraph's numbers; the first number's row is picked there and the cell's
        /// name applied from the links pane, then OK. (Under Mono the program's Show(Word window)
        /// stops at its zero owner, see the README; the window it made is shown here without one.)
        /// </summary>
        public void LinkParagraph(WordAddInFixture word, W._Document document, string rangeName)
        {
            word.Press("ParagraphLinksButton");
            var designDocument = VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();
            object dialogs = typeof(WordDesignDocument).GetField("dialogsClientProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(designDocument);
            dialogs = dialogs.GetType().GetMethod("GetDialogsClient").Invoke(dialogs, new object[] { designDocument.GetDocumentContainerIdentity() });
            var window = (FormDetailTaggingParagraphs)dialogs.GetType().GetProperty("TaggingParagraph").GetValue(dialogs);
            window.Show();
            Find<GridControl>(window).Selections.Add(GridRangeInfo.Row(1));
            Xunit.Assert.Empty(Apply(word, document, rangeName));
            Find<DetailTaggingParagraphs>(window).Controls.Find("btnOk", true).OfType<Button>().Single().PerformClick();
        }

        /// <summary>The rows of a Word table, each as its cells' text joined by "|".</summary>
        public static string[] Rows(W.Table table) =>
            Enumerable.Range(1, table.Rows.Count).Select(r => string.Join("|", Enumerable.Range(1, table.Rows[r].Cells.Count)
                .Select(c => table.Cell(r, c).Range.Text.TrimEnd('\r', '\a')))).ToArray();

        /// <summary>The document's links to workbooks, as its folio keeps them.</summary>
        public static List<LinkedFolioInfo> Links(W._Document document) =>
            DocumentDataManager.TheMgr.GetWordDocumentData(Briterel.Crossfire.WordDesigner.DocumentExtensions.GetDocumentContainerIdentity(document)).MyFolioProperties.MyLinks.MyLinks;

        /// <summary>The hidden bookmark that tags the destination of the document's link to a range.</summary>
        public static W.Bookmark Tag(W._Document document, string rangeName)
        {
            var links = Links(document);
            var source = links.SelectMany(l => l.SourceLinks).Cast<SourceExcelLinkDetail>().Single(s => s.MyRangeName == rangeName);
            var destination = links.SelectMany(l => l.DestinationLinks).Cast<DestinationWordLinkDetail>().Single(d => d.MySourceLinkId == source.MyId);
            string name = "_" + destination.MyBlockId.Replace("-", "_");
            document.Bookmarks.ShowHidden = true;
            return document.Bookmarks.Exists(name) ? document.Bookmarks[name] : null;
        }

        public void Dispose()
        {
            for (int i = 0; i < LicenceFlags.Length; i++)
            {
                LicenceFlags[i].SetValue(LocalCacheMgr.TheMgr, before[i]);
            }

            File.Delete(Path);
            File.Delete(DocumentPath);
        }

        private static T Find<T>(System.Windows.Forms.Control control) where T : System.Windows.Forms.Control =>
            control as T ?? control.Controls.Cast<System.Windows.Forms.Control>().Select(Find<T>).FirstOrDefault(c => c != null);

        private static IEnumerable<TreeNodeAdv> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNodeAdv>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        private static Row Row(uint index, params Cell[] cells) => new Row(cells) { RowIndex = index };

        private static Cell Text(string reference, string text) => new Cell(new InlineString(new Text(text))) { CellReference = reference, DataType = CellValues.InlineString };

        private static Cell Number(string reference, double value, uint style) =>
            new Cell(new CellValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture))) { CellReference = reference, StyleIndex = style };
    }
}
