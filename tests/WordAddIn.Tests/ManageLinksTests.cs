using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.WordDesigner;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using OfficeStandIn;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    /// <summary>
    /// Manage Links (ribbon) and the linked table's context menu Manage Link… and Refresh Link…, on
    /// a document with a linked table and a paragraph link.
    /// </summary>
    [Collection("Word add-in")]
    public class ManageLinksTests
    {
        private readonly WordAddInFixture word;

        public ManageLinksTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// The window lists each link with its workbook, range and place; Break Link (confirmed)
        /// removes the checked one from the document, whose table then has no link to refresh.
        /// </summary>
        [Fact]
        public void ManageLinksListsTheLinksAndBreakLinkRemovesOne()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                document.SaveAs2(workbook.DocumentPath);
                string file = Path.GetDirectoryName(workbook.Path) + "|" + Path.GetFileName(workbook.Path);

                using (LinkManagerView window = LinkManager(document, () => word.Press("ManageLinksButton")))
                {
                    Assert.Equal(new[] { file + "|Revenue|Table", file + "|Growth|Paragraph" }, Rows(window));
                    Check(window, 0);
                    Assert.Equal("Are you sure you want to break this link?",
                        LinkedWorkbook.MessageText(word.WatchWindows(() => Button(window, "btnBreakLink").PerformClick(), f => LinkedWorkbook.Click(f, "Yes")).Keys.Single(f => f != window)));

                    Assert.Equal(new[] { file + "|Growth|Paragraph" }, Rows(window));
                }

                Assert.False(document.Saved);
                Assert.Equal("Growth", ((SourceExcelLinkDetail)LinkedWorkbook.Links(document).Single().SourceLinks.Single()).MyRangeName);
                SelectIn(document.Content.Tables[1]);
                Assert.Equal("No link information was found for the selection.", LinkedWorkbook.MessageText(word.WatchWindows(() =>
                    ((WordMenuHandler)word.Ribbon).RefreshLinkedItem(new RibbonControl("RefreshLinkedItemTable", "RefreshLinkedItem"))).Keys.Single()));
                Assert.Equal(new[] { "Region|Revenue", "North|1,250.50", "South|3,400.00" }, LinkedWorkbook.Rows(document.Content.Tables[1]));
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Manage Link… on the linked table lists that link alone; its Refresh puts the workbook's
        /// new values into the table, and leaves the paragraph link as it was.
        /// </summary>
        [Fact]
        public void ManageLinkOnTheTableListsItsLinkAndRefreshesIt()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                document.SaveAs2(workbook.DocumentPath);
                workbook.Write(1300, 3500.25, 0.15);
                SelectIn(document.Content.Tables[1]);
                var handler = (WordMenuHandler)word.Ribbon;
                var manageLink = new RibbonControl("ManageLinkedItemTable", "ManageLinkedItem");
                Assert.True(handler.ShowLinkedItemMenu(manageLink) && handler.EnableLinkedItemMenu(manageLink));

                using (LinkManagerView window = LinkManager(document, () => handler.ManageLinkedItem(manageLink)))
                {
                    Assert.Equal(new[] { Path.GetDirectoryName(workbook.Path) + "|" + Path.GetFileName(workbook.Path) + "|Revenue|Table" }, Rows(window));
                    Check(window, 0);
                    Assert.False(Button(window, "btnBreakLink").Enabled);
                    word.WatchWindows(() => Button(window, "btnUpdate").PerformClick());
                }

                AssertTheTableAloneIsRefreshed(document);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>Refresh Link… on the linked table puts the workbook's new values into that table alone.</summary>
        [Fact]
        public void RefreshLinkOnTheTableRefreshesItAlone()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                document.SaveAs2(workbook.DocumentPath);
                workbook.Write(1300, 3500.25, 0.15);
                SelectIn(document.Content.Tables[1]);

                word.WatchWindows(() => ((WordMenuHandler)word.Ribbon).RefreshLinkedItem(new RibbonControl("RefreshLinkedItemTable", "RefreshLinkedItem")));

                AssertTheTableAloneIsRefreshed(document);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Runs a job that opens the link manager and gives its window. Under Mono the job's
        /// Show(Word window) stops at the zero owner it finds through Word's window tree (see the
        /// README), which the context menu passes on; the window the job made is then shown by its
        /// presenter over the document's window.
        /// </summary>
        private LinkManagerView LinkManager(W._Document document, Action job)
        {
            Exception error = Record.Exception(() => word.WatchWindows(job));
            Assert.True(error == null || error is NullReferenceException, error?.ToString());
            var designDocument = VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();
            object dialogs = typeof(WordDesignDocument).GetField("dialogsClientProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(designDocument);
            dialogs = dialogs.GetType().GetMethod("GetDialogsClient").Invoke(dialogs, new object[] { designDocument.GetDocumentContainerIdentity() });
            ((LinkManagerPresenter)dialogs.GetType().GetProperty("LinkManager").GetValue(dialogs)).ShowView(WordAddInFixture.WindowOf(document));
            return Application.OpenForms.OfType<LinkManagerView>().Single();
        }

        /// <summary>The window's list: each link's workbook (folder and file), range and place in the document.</summary>
        private static string[] Rows(LinkManagerView window) =>
            Grid(window).Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", new[] { "ObjectRelativeLocation", "ObjectName", "MyRangeName", "Location" }.Select(c => r.Cells[c].FormattedValue))).ToArray();

        /// <summary>Clicks the check box of a row of the list, as the mouse does.</summary>
        private static void Check(LinkManagerView window, int row)
        {
            DataGridView grid = Grid(window);
            Rectangle cell = grid.GetCellDisplayRectangle(0, row, false);
            var click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
            {
                typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { click });
            }

            Assert.Equal(true, grid.Rows[row].Cells[0].Value);
        }

        private static DataGridView Grid(LinkManagerView window) => window.Controls.Find("radGridView1", true).Single().Controls.OfType<DataGridView>().Single();

        private static Button Button(LinkManagerView window, string name) => (Button)window.Controls.Find(name, true).Single();

        /// <summary>The linked table holds the workbook's new values under its link's tag; the paragraph link is as it was.</summary>
        private static void AssertTheTableAloneIsRefreshed(W._Document document)
        {
            Assert.Equal(new[] { "Region|Revenue", "North|1,300.00", "South|3,500.25" }, LinkedWorkbook.Rows(document.Content.Tables[1]));
            Assert.Equal(document.Content.Tables[1].Range.Start, LinkedWorkbook.Tag(document, "Revenue").Start);
            Assert.Equal("Growth was 12.5% this year.\r", LinkedWorkbook.Growth(document).Range.Text);
        }

        private void SelectIn(W.Table table)
        {
            int start = table.Cell(2, 2).Range.Start;
            word.App.Selection.SetRange(start, start);
        }
    }
}
