/*
 * Tests saving Word design documents, merging nugget data into paragraph markup, the two undo
 * stacks and the binary file that stores undo items. NewDocument builds a document with content
 * sections, two tagged paragraphs in a noteblock for the document sheet, and an Excel range link
 * to the first paragraph. The round-trip test writes that document through DocumentDataWrapper and
 * compares the copy read back with the original. Temporary files are deleted in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace CrossfireData.Tests
{
    public class CrossfireDocumentTests
    {
        /// <summary>
        /// A Word design document with two content sections, two tagged paragraphs and a table link
        /// to the first of them.
        /// </summary>
        internal static WordDocumentData NewDocument(out DetailParagraph[] paragraphs)
        {
            var doc = WordDocumentData.Create();
            doc.MyFolioProperties.Name = "Annual report";
            doc.MyFolioProperties.ContentSections = new List<ContentSection>
            {
                new ContentSection("Statements") { Index = 0 },
                new ContentSection("Notes") { Index = 1 },
            };

            paragraphs = new[] { new DetailParagraph(), new DetailParagraph() };
            var noteblock = new NoteblockInfo { SheetName = WordDocumentData.DocumentSheetName };
            foreach (var paragraph in paragraphs)
            {
                // Each paragraph is registered under its own BlockId, the same id the link below
                // targets.
                noteblock.DetailLevelBlocks.Add(paragraph.BlockId, paragraph);
            }
            doc.LinkDocument.Noteblocks[NoteblockInfo.Id] = noteblock;

            var header = new LibraryObjectHeader { ObjectName = "Book.xlsx", ObjectRelativeLocation = "/tmp/Book.xlsx", MyObjectType = ObjectType.ExcelFile };
            // The source range runs from (2, 2) to (5, 4), so it spans several cells; AddLink
            // points it at the first paragraph's BlockId.
            var table = new SourceExcelLinkDetail { MyRangeName = "Revenue", MySheetName = "Sheet1", MyTopLeftAddress = new CellAddress(2, 2), MyBottomRightAddress = new CellAddress(5, 4) };
            doc.MyFolioProperties.MyLinks.AddLink(header, table, paragraphs[0].BlockId, string.Empty);
            return doc;
        }

        [Fact]
        public void WordDocument_WrittenCompressed_ReadsBackEqual()
        {
            var doc = NewDocument(out var paragraphs);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                new DocumentDataWrapper<WordDocumentData>(doc).WriteToFile(path);

                // The raw text is checked for the layout: the FolioIdentifier element is written
                // in the clear.
                string saved = File.ReadAllText(path);
                Assert.Contains("<FolioIdentifier>", saved);
                Assert.DoesNotContain("Annual report", saved);  // the folio is gzip-compressed

                WordDocumentData read;
                using (var stream = File.OpenRead(path))
                {
                    // FromStream reads the wrapper back, and Folio gives the document inside it.
                    read = DocumentDataWrapper.FromStream<WordDocumentData>(stream).Folio;
                }

                Assert.Equal(doc.MyFolioProperties, read.MyFolioProperties);
                Assert.Equal(new[] { "Statements", "Notes" }, read.MyFolioProperties.ContentSections.ConvertAll(s => s.Name));
                var link = Assert.Single(read.MyFolioProperties.MyLinks.MyLinks);
                // The link has one destination, a Word link that carries the first paragraph's
                // BlockId as set in NewDocument.
                Assert.Equal(paragraphs[0].BlockId, ((DestinationWordLinkDetail)Assert.Single(link.DestinationLinks)).MyBlockId);
                Assert.Equal(doc.GetDocumentNoteblockInfo(), read.GetDocumentNoteblockInfo());
                // Comparing the full XML catches any field that the narrower checks above miss.
                Assert.Equal(doc.GetXmlString(), read.GetXmlString());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MergingANuggetIntoParagraphMarkup_KeepsTheNugget()
        {
            // Adding a nugget to a paragraph without replacing its markup merges it into a copy of
            // the paragraph's markup.
            var markup = new DocumentNuggetFolioCache(new DetailParagraph().MyNuggetFolioCache);
            var criteria = new ReportCriteria();
            // Criteria holding one calendar data instance, so the nugget carries real data.
            criteria.AddElementSet(new DataInstance(new SimpleCalendarIdentity("Actuals"), "Actuals", 1));
            var nugget = new DocumentNuggetFolioCache { MyCategoryNuggetContainers = new[] { new CategoryNuggetContainer(new NuggetData { Criteria = criteria }) } };

            // MergeNFC returns false here. The markup copy then holds exactly one container, which
            // shares the very criteria object instead of a copy.
            Assert.False(markup.MergeNFC(nugget));  // the document is affected
            Assert.False(markup.IsEmpty());
            Assert.Same(criteria, Assert.Single(markup.MyCategoryNuggetContainers).NuggetData.Criteria);
        }

        [Fact]
        public void UndoStack_KeepsTheNewest50()
        {
            // The bounded stack keeps only 50 of the 60 pushes, and the ten oldest, 0 to 9, are
            // dropped.
            var undo = new BriterelStack();
            for (int i = 0; i < 60; i++)
            {
                undo.Push(i);
            }

            Assert.Equal(50, undo.Size);
            // Pops come newest first: 59, then 48 more pops take 58 down to 11, so 10 is the last
            // item and Pop then returns null on the empty stack.
            Assert.Equal(59, undo.Pop());
            for (int i = 0; i < 48; i++)
            {
                undo.Pop();
            }
            Assert.Equal(10, undo.Pop());
            Assert.Null(undo.Pop());
        }

        [Fact]
        public void UnlimitedUndoStack_PopsInOrderAcrossItemsFlushedToDisc()
        {
            // Per its name, the test relies on 23 pushes flushing some items to disc; pops must
            // still return 22 down to 0 with none lost, then null.
            var undo = new BriterelStackUnlimited();
            for (int i = 0; i < 23; i++)
            {
                undo.Push(i);
            }

            Assert.Equal(23, undo.Size);
            for (int i = 22; i >= 0; i--)
            {
                Assert.Equal(i, undo.Pop());
            }
            Assert.Null(undo.Pop());
        }

        [Serializable]
        private sealed class NoteCmd : BriterelCmd
        {
            protected override bool ExecuteStep() => true;
            public override bool Undo() => true;
            public override bool Redo() => true;
        }

        [Fact]
        public void UndoItemsFile_ReadsBackValuesAndCommands_AndRefusesOtherTypes()
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var file = new FileStream(path, FileMode.Create))
                    Utilities.BinarySerializeObjectToFile(file, new ArrayList { 1, "two", Guid.Empty, new NoteCmd { Description = "note" } });
                using (var file = new FileStream(path, FileMode.Open))
                {
                    var items = (ArrayList)Utilities.BinaryDeserializeObjectFromFile(file);
                    Assert.Equal(new object[] { 1, "two", Guid.Empty }, items.GetRange(0, 3).ToArray());
                    Assert.Equal("note", Assert.IsType<NoteCmd>(items[3]).Description);
                }

                using (var file = new FileStream(path, FileMode.Create))
                    Utilities.BinarySerializeObjectToFile(file, new Hashtable());
                using (var file = new FileStream(path, FileMode.Open))
                    Assert.Throws<SerializationException>(() => Utilities.BinaryDeserializeObjectFromFile(file));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
