/*
 * Tests the document data manager singleton: content sections, the rule for document-level
 * operations, the manager's change events, the review filter that lists linked blocks, and the
 * design-mode indicators. Because TheMgr is shared, each test instance takes its own container
 * identity from a static counter and installs a mocked design template on DocumentData in the
 * constructor. The review-filter tests mock the note tagger to supply the order of blocks in the
 * document. Event handlers, the location manager and the default container are restored or cleared
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Presenters.ReviewersGuide;
using Moq;
using Xunit;

namespace CrossfireData.Tests
{
    public class DocumentDataManagerTests
    {
        /// <summary>
        /// Static because xUnit creates a new instance for each test, so each test gets a new
        /// handle and with it its own document in the shared manager.
        /// </summary>
        private static int nextHandle = 1000;

        private readonly DocumentDataManager manager = DocumentDataManager.TheMgr;
        private readonly DocumentContainerIdentity id = new DocumentContainerIdentity(nextHandle++);
        private readonly Mock<IDesignTemplate> template = new Mock<IDesignTemplate>();

        public DocumentDataManagerTests()
        {
            // The template reports Word properties for this test's id, and setting the static
            // MyDesignTemplate makes this mock the template DocumentData uses.
            template.Setup(t => t.GetDocumentProperties()).Returns(new WordDocumentProperties(id));
            DocumentData.MyDesignTemplate = template.Object;
        }

        [Fact]
        public void ContentSections_AreAddedUpdatedAndRemoved_InTheWordDocumentToo()
        {
            var word = manager.GetOrCreateWordDocumentData(id);
            Guid intro = Guid.NewGuid(), notes = Guid.NewGuid();

            // Both sections are added at index 0, so Notes goes in front. The returned list holds
            // the sections that were shifted, here only Intro.
            manager.AddContentSection(id, "Intro", intro, Guid.Empty, "ann", "ann@example.org", 0, false);
            var shifted = manager.AddContentSection(id, "Notes", notes, Guid.Empty, "ann", "ann@example.org", 0, false);

            Assert.Equal(new[] { intro }, shifted.Select(s => s.RecId));
            // The folio is flagged as changed, and the manager's section list is the very list
            // held on the Word document's folio properties.
            Assert.True(word.FolioChanged);
            Assert.Same(manager.GetContentSections(id), word.MyFolioProperties.ContentSections);
            Assert.Equal(new[] { "Notes", "Intro" }, word.MyFolioProperties.ContentSections.OrderBy(s => s.Index).Select(s => s.Name));

            // A second user checks Intro out at its current index 1, which locks it for that user.
            manager.UpdateContentSection(id, new ContentData { Id = intro, UserName = "bob", Reason = "Check out", Locked = true, Index = 1 });
            var introSection = manager.GetContentDocument(id).GetContentSection(intro);
            Assert.True(introSection.IsLockedBy("bob"));

            // A section that another user holds stays; an unlocked one goes and its followers move up.
            Assert.Null(manager.RemoveContentSection(id, intro, "ann"));
            // Removing Notes from index 0 moves Intro from 1 to 0.
            manager.RemoveContentSection(id, notes, "ann");
            Assert.Equal(new[] { intro }, word.MyFolioProperties.ContentSections.Select(s => s.RecId));
            Assert.Equal(0, introSection.Index);
        }

        [Fact]
        public void DocumentLevelOperations_NeedTheDocumentLock_OnceThereAreSections()
        {
            manager.GetOrCreateWordDocumentData(id);
            // A new Word document without sections allows document-level operations.
            Assert.True(manager.AllowDocumentLevelOperations(id));

            manager.AddContentSection(id, "Intro", Guid.NewGuid(), Guid.Empty, "ann", "ann@example.org", 0, false);
            Assert.False(manager.AllowDocumentLevelOperations(id));

            var document = manager.GetContentDocument(id);
            // Marking the document as locked by the local cache manager's current user restores
            // permission.
            document.CurrentActivityInfo.UserName = manager.LocalCacheManager.CurrentUserName;
            document.CurrentActivityInfo.IsEntityLocked = true;
            Assert.True(manager.AllowDocumentLevelOperations(id));
        }

        [Fact]
        public void Changes_RaiseTheManagersEvents()
        {
            var raised = new List<string>();
            // Each handler appends a tag to one list, so the list records the order and number of
            // events raised.
            DocumentDataManager.FolioChangedDelegate onFolio = () => raised.Add("folio");
            DocumentDataManager.DocumentChangedDelegate onDocument = regions => raised.Add("document " + (regions == null ? "all" : regions.Length.ToString()));
            DocumentDataManager.DesignSheetDirtyStatusChangedDelegate onDirty = (sheet, dirty) => raised.Add("dirty " + dirty);
            DocumentDataManager.LoadedDocumentChangedDelegate onLoaded = (container, regions) => raised.Add("loaded " + container);
            manager.FolioChangedEvent += onFolio;
            manager.DocumentChangedEvent += onDocument;
            manager.DesignSheetDirtyStatusChangedEvent += onDirty;
            manager.LoadedDocumentChangedEvent += onLoaded;
            // Handlers are removed in finally, so later tests on the shared manager do not add to
            // this list.
            try
            {
                // OnFolioChanged raises only the folio event. OnDocumentChanged raises the
                // document event with null regions, logged as all, followed by the dirty event.
                // RaiseLoadedDocumentChangedEvent raises the loaded event and then the same
                // document and dirty pair.
                manager.OnFolioChanged();
                manager.OnDocumentChanged();   // nothing selected: every sheet counts as changed
                manager.RaiseLoadedDocumentChangedEvent(id);
            }
            finally
            {
                manager.FolioChangedEvent -= onFolio;
                manager.DocumentChangedEvent -= onDocument;
                manager.DesignSheetDirtyStatusChangedEvent -= onDirty;
                manager.LoadedDocumentChangedEvent -= onLoaded;
            }

            Assert.Equal(new[] { "folio", "document all", "dirty True", "loaded " + id, "document all", "dirty True" }, raised);
        }

        [Theory]
        [InlineData(PredefinedFilterType.LinkedTable, 1)]        // table links only
        [InlineData(PredefinedFilterType.LinkedNarrative, 2)]    // single-cell links only
        [InlineData(PredefinedFilterType.LinkedAll, 3)]          // every linked block
        public void ReviewFilter_GivesTheLinkedBlocksItSelects_InDocumentOrder(PredefinedFilterType filterType, int expected)
        {
            // Four paragraphs are registered in the document noteblock; block 0 never gets a link,
            // so no filter lists it.
            var word = manager.GetOrCreateWordDocumentData(id);
            var noteblock = word.GetDocumentNoteblockInfo();
            var blocks = Enumerable.Range(0, 4).Select(i => new DetailParagraph()).ToList();
            blocks.ForEach(b => noteblock.DetailLevelBlocks.Add(b.BlockId, b));

            var header = new LibraryObjectHeader { ObjectName = "Book.xlsx", ObjectRelativeLocation = "/tmp/Book.xlsx" };
            var links = word.MyFolioProperties.MyLinks;
            // Block 1's source spans (1, 1) to (3, 3), a table. Blocks 2 and 3 each link a single
            // cell, (4, 2) and (5, 2). This gives the expected counts of 1 for tables, 2 for
            // narrative and 3 for all.
            links.AddLink(header, new SourceExcelLinkDetail { MyRangeName = "Table", MyTopLeftAddress = new CellAddress(1, 1), MyBottomRightAddress = new CellAddress(3, 3) }, blocks[1].BlockId, string.Empty);
            links.AddLink(header, new SourceExcelLinkDetail { MyRangeName = "Total", MyTopLeftAddress = new CellAddress(4, 2), MyBottomRightAddress = new CellAddress(4, 2) }, blocks[2].BlockId, string.Empty);
            links.AddLink(header, new SourceExcelLinkDetail { MyRangeName = "Share", MyTopLeftAddress = new CellAddress(5, 2), MyBottomRightAddress = new CellAddress(5, 2) }, blocks[3].BlockId, string.Empty);

            // In the document the blocks stand in the order 3, 0, 2, 1.
            var documentOrder = new List<string> { blocks[3].BlockId, blocks[0].BlockId, blocks[2].BlockId, blocks[1].BlockId };
            var tagger = new Mock<INoteTagger>();
            tagger.Setup(t => t.GetOrderedMarkupIds()).Returns(documentOrder);
            var taggerObject = tagger.Object;
            // The template yields the tagger for the Document sheet's DocumentNoteBlock, and
            // Document is its only sheet, so the manager takes the block order from the tagger.
            template.Setup(t => t.TryGetNoteblock("Document", "DocumentNoteBlock", out taggerObject)).Returns(true);
            template.Setup(t => t.GetSheetNames()).Returns(new[] { "Document" });

            var package = new FilterParameterPackage { PredefinedFilterType = filterType };
            // Both comparers are the plain ExplorerComparer here; the last one orders the note
            // blocks, as the reverse test below shows.
            var items = manager.GetExplorerItems(id, package, new ExplorerComparer(), new ExplorerComparer()).ToList();

            // The expected ids follow document order, 3, 2, 1 for LinkedAll, without the unlinked
            // block 0. LinkedTable keeps only block 1, and LinkedNarrative keeps blocks 3 and 2.
            var expectedIds = documentOrder.Where(b => b != blocks[0].BlockId)
                .Where(b => filterType != PredefinedFilterType.LinkedTable || b == blocks[1].BlockId)
                .Where(b => filterType != PredefinedFilterType.LinkedNarrative || b != blocks[1].BlockId);
            Assert.Equal(expected, items.Count);
            Assert.Equal(expectedIds, items.Select(i => i.RegionKey.MyBlockKey.DetailBlockId));
            Assert.All(items, i => Assert.Equal(ExplorerType.Noteblock, i.ExplorerType));
            Assert.All(items, i => Assert.Equal("Document", i.RegionKey.SheetName));
        }

        [Fact]
        public void DesignModeIndicators_InTaggingModeOnly_LeaveQueryModeOff()
        {
            var locations = LocationManager.Instance;
            // With DefaultValue.Mock, Moq returns mocks for the members of the location manager,
            // so the manager can call them without any setup.
            LocationManager.Instance = new Mock<ILocationManager> { DefaultValue = DefaultValue.Mock }.Object;
            var defaultId = new DocumentContainerIdentity(0);
            try
            {
                // The only design sheet has tagging turned on and is the active sheet, so tagging
                // mode shows and query mode stays off.
                var sheet = new WorksheetInfo("Sheet1") { TaggingCrossTracksOn = true };
                var excel = ExcelDocumentData.Create();
                excel.SetDesignSheets(new List<WorksheetInfo> { sheet });
                excel.ActiveDesignTemplateSheetName = sheet.Name;
                // The Excel data is stored under handle 0, not under this test's id, which is why
                // finally clears that container.
                manager.SetCrossfirePersistentData(defaultId, excel);

                Assert.True(manager.TryDisplayDesignModeIndicators());
                Assert.False(manager.MyQueryDesignModeOn);
                Assert.True(manager.MyTaggingDesignModeOn);
            }
            finally
            {
                manager.ClearDocument(defaultId);
                LocationManager.Instance = locations;
            }
        }

        private sealed class ReverseComparer : IComparer<IExplorerItem>
        {
            /// <summary>
            /// Reverses ExplorerComparer by swapping its arguments.
            /// </summary>
            public int Compare(IExplorerItem x, IExplorerItem y) => new ExplorerComparer().Compare(y, x);
        }

        [Fact]
        public void ReviewFilter_OrdersTheNoteBlocksWithTheNoteBlockComparerSupplied()
        {
            var word = manager.GetOrCreateWordDocumentData(id);
            var blocks = Enumerable.Range(0, 3).Select(i => new DetailParagraph()).ToList();
            blocks.ForEach(b => word.GetDocumentNoteblockInfo().DetailLevelBlocks.Add(b.BlockId, b));
            var header = new LibraryObjectHeader { ObjectName = "Book.xlsx", ObjectRelativeLocation = "/tmp/Book.xlsx" };
            // All three blocks get single-cell links, so LinkedAll lists them all; their document
            // order is 0, 1, 2 before sorting.
            blocks.ForEach(b => word.MyFolioProperties.MyLinks.AddLink(header, new SourceExcelLinkDetail { MyRangeName = "Total", MyTopLeftAddress = new CellAddress(4, 2), MyBottomRightAddress = new CellAddress(4, 2) }, b.BlockId, string.Empty));

            var documentOrder = blocks.Select(b => b.BlockId).ToList();
            var tagger = new Mock<INoteTagger>();
            tagger.Setup(t => t.GetOrderedMarkupIds()).Returns(documentOrder);
            var taggerObject = tagger.Object;
            template.Setup(t => t.TryGetNoteblock("Document", "DocumentNoteBlock", out taggerObject)).Returns(true);
            template.Setup(t => t.GetSheetNames()).Returns(new[] { "Document" });

            var package = new FilterParameterPackage { PredefinedFilterType = PredefinedFilterType.LinkedAll };
            // With the reverse comparer in the note block position, the items come out 2, 1, 0,
            // which shows the manager sorts with the comparer supplied instead of keeping document
            // order.
            var items = manager.GetExplorerItems(id, package, new ExplorerComparer(), new ReverseComparer());

            Assert.Equal(Enumerable.Reverse(documentOrder), items.Select(i => i.RegionKey.MyBlockKey.DetailBlockId));
        }
    }
}
