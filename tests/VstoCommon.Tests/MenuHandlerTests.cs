using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Service.Contract;
using Moq;
using OfficeStandIn;
using Xunit;

namespace VstoCommon.Tests
{
    /// <summary>
    /// The ribbon of the Word add-in: its XML as the menu handler hands it to Office, and the
    /// callbacks Office calls by the ids in it. VSTOController is one shared instance, so these run
    /// in one class, one after the other.
    /// </summary>
    public class MenuHandlerTests
    {
        /// <summary>
        /// The handler is new per test, but VSTOController.TheMgr is shared. The constructor sets
        /// it up again because tests below change IsLoggedIn.
        /// </summary>
        private readonly Mock<IDesignApplication> application = new Mock<IDesignApplication>();
        private readonly Mock<IDesignDocument> document = new Mock<IDesignDocument>();
        private readonly VSTOMenuHandler handler = new VSTOMenuHandler();

        public MenuHandlerTests()
        {
            application.Setup(a => a.GetActiveDesignDocument()).Returns(document.Object);
            VSTOController.TheMgr.DesignApplication = application.Object;
            VSTOController.TheMgr.IsLoggedIn = true;
        }

        [Fact]
        public void GetCustomUI_PutsTheRibbonAndContextMenusIntoTheCommandsFile()
        {
            XDocument ui = XDocument.Parse(handler.GetCustomUI("Microsoft.Word.Document"));
            XNamespace office = "http://schemas.microsoft.com/office/2009/07/customui";

            // Office calls this name on load; the invalidation test calls it directly.
            Assert.Equal("InitialRibbonLoadHandler", (string)ui.Root.Attribute("onLoad"));
            // The built-in Paste command is routed to MenuEventHandler.
            Assert.Contains(ui.Descendants(office + "command"), c => (string)c.Attribute("idMso") == "Paste" && (string)c.Attribute("onAction") == "MenuEventHandler");
            var ids = ui.Descendants(office + "tab").Descendants().Select(e => (string)e.Attribute("id")).ToList();
            Assert.Contains("ShowLinksPane", ids);
            Assert.Contains("HighlightResultsCheckBox", ids);
            Assert.Single(ui.Descendants(office + "contextMenus"));
        }

        [Fact]
        public void InvalidateControl_OfAGroupRefreshesEveryControlInIt()
        {
            var ribbon = new RibbonUI();
            var invalidated = new List<string>();
            ribbon.Invalidated += id => invalidated.Add(id);
            handler.InitialRibbonLoadHandler(ribbon);

            // A group id invalidates each child. The order is not given, so the ids are sorted.
            handler.InvalidateControl("OtherGroup");
            Assert.Equal(new[] { "AboutButton", "HelpButton", "HelpMenu" }, invalidated.OrderBy(id => id));

            invalidated.Clear();
            handler.InvalidateControl("ShowLinksPane");
            Assert.Equal(new[] { "ShowLinksPane" }, invalidated);
        }

        [Fact]
        public void MenuEventHandler_CutIsLeftToWordWhenLoggedOutAndCancelledWhenRefused()
        {
            // Starts true, so the assert shows the logged-out path sets it back to false without
            // validating.
            bool cancel = true;
            VSTOController.TheMgr.IsLoggedIn = false;
            handler.MenuEventHandler(new RibbonControl("Cut"), ref cancel);
            Assert.False(cancel);
            application.Verify(a => a.PerformPreCutValidations(), Times.Never());

            VSTOController.TheMgr.IsLoggedIn = true;
            application.Setup(a => a.PerformPreCutValidations()).Returns(false);
            handler.MenuEventHandler(new RibbonControl("Cut"), ref cancel);
            Assert.True(cancel);
        }

        [Fact]
        public void MenuEventHandler_CellsDeleteOverWholeColumnsAsksTheDocumentToDeleteColumns()
        {
            // Every row of a 2x3 table, one of its columns: the cells delete becomes a column delete.
            document.Setup(d => d.GetTableSelectionCoordinates()).Returns(new TableSelectionCoordinate
            {
                Start = new CellAddress(1, 2), RowCount = 2, ColumnCount = 1, CellCount = 2,
                EntireTableRowCount = 2, EntireTableColumnCount = 3, EntireTableCellCount = 6
            });
            // Delete is refused, so the table is never shifted.
            application.Setup(a => a.ConfirmDeleteSelectedContent(It.IsAny<ShiftTableType>(), It.IsAny<int>(), It.IsAny<int>()))
                .Returns(new ConfirmDeleteContentResponse { AllowDelete = false });

            bool cancel = false;
            handler.MenuEventHandler(new RibbonControl("TableRowsOrColumnsOrCellsDelete"), ref cancel);

            Assert.True(cancel);
            // Both row spans cover the whole table (2 of 2), so the cells delete is asked as a
            // column delete.
            application.Verify(a => a.ConfirmDeleteSelectedContent(ShiftTableType.TableColumnsDelete, (int)Keys.Delete, (int)Keys.Delete));
            application.Verify(a => a.ProcessShiftTableType(It.IsAny<ShiftTableType>()), Times.Never());
        }

        [Fact]
        public void KeyListener_DeleteReachesTheDocumentOnlyWhenConfirmedWhileLoggedIn()
        {
            using (var window = new Form())
            {
                application.Setup(a => a.ApplicationWindow).Returns(window);
                application.Setup(a => a.ActiveDocumentWindow).Returns(window);
                VSTOController.TheMgr.InitializeSystemHooks();
                // Read by reflection from the private field, so renaming that field breaks this
                // test.
                var listener = (IMessageFilter)typeof(VSTOController)
                    .GetField("designerAppWindowKeyListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(VSTOController.TheMgr);
                var response = new ConfirmDeleteContentResponse { AllowDelete = false };
                application.Setup(a => a.ConfirmDeleteSelectedContent(ShiftTableType.None, (int)Keys.Delete, It.IsAny<int>())).Returns(response);
                var delete = System.Windows.Forms.Message.Create(window.Handle, 0x0100, (IntPtr)Keys.Delete, IntPtr.Zero);

                // Under IMessageFilter, true swallows the key; it is only let through once the
                // delete is allowed.
                Assert.True(listener.PreFilterMessage(ref delete));
                response.AllowDelete = true;
                Assert.False(listener.PreFilterMessage(ref delete));
                response.AllowDelete = false;
                VSTOController.TheMgr.IsLoggedIn = false;
                // Logged out, the key passes without asking the document.
                Assert.False(listener.PreFilterMessage(ref delete));

                // Removes the hooks before the window is disposed.
                VSTOController.TheMgr.OnShutdown();
            }
        }

        [Fact]
        public void ShowLinkedResults_TableAndParagraphButtonsToggleTheirHighlights()
        {
            // The filter runs through the controls manager; the document's own highlighting is mocked.
            var properties = new Mock<IDocumentProperties>();
            properties.Setup(p => p.ContainerId).Returns(new DocumentContainerIdentity(0x10010));
            application.Setup(a => a.GetDocumentProperties()).Returns(properties.Object);
            // The shared controller is both the design template and the source of the controls
            // interface the filter runs through.
            DocumentData.MyDesignTemplate = VSTOController.TheMgr;
            VSTOController.TheMgr.MyApplicationControlsInterface = VSTOController.TheMgr.GetApplicationControlsInterface();
            document.SetupProperty(d => d.IsHighlightingEnabled, true);
            document.SetupProperty(d => d.CurrentHighlightTypes, HighlightTypes.None);

            // Each button toggles its own flag: None, Table, Table|Paragraph, Paragraph, None.
            handler.ShowLinkedResults(PredefinedFilterType.LinkedTable, false);
            Assert.Equal(HighlightTypes.Table, document.Object.CurrentHighlightTypes);

            handler.ShowLinkedResults(PredefinedFilterType.LinkedNarrative, false);
            Assert.Equal(HighlightTypes.Table | HighlightTypes.Paragraph, document.Object.CurrentHighlightTypes);
            Assert.True(handler.IsFilterActive(PredefinedFilterType.LinkedNarrative));

            handler.ShowLinkedResults(PredefinedFilterType.LinkedTable, false);
            Assert.Equal(HighlightTypes.Paragraph, document.Object.CurrentHighlightTypes);
            Assert.False(handler.IsFilterActive(PredefinedFilterType.LinkedTable));

            handler.ShowLinkedResults(PredefinedFilterType.LinkedNarrative, false);
            Assert.Equal(HighlightTypes.None, document.Object.CurrentHighlightTypes);
        }

        [Fact]
        public void MenuToggleEventHandler_TrackChangesFollowsTheButtonOnlyWhenUnprotected()
        {
            bool cancel = false;
            // A protected document cancels the toggle and never sets track changes.
            document.Setup(d => d.IsProtected()).Returns(true);
            handler.MenuToggleEventHandler(new RibbonControl("ReviewTrackChanges"), true, ref cancel);
            Assert.True(cancel);
            application.VerifySet(a => a.DocumentTrackChanges = It.IsAny<bool>(), Times.Never());

            document.Setup(d => d.IsProtected()).Returns(false);
            handler.MenuToggleEventHandler(new RibbonControl("ReviewTrackChanges"), true, ref cancel);
            application.VerifySet(a => a.DocumentTrackChanges = true);
        }
    }
}
