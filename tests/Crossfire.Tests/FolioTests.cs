using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Linking;
using Xunit;

namespace Crossfire.Tests
{
    public class FolioTests
    {
        private static NuggetFolio NewFolio()
        {
            var folio = new NuggetFolio("Annual report", 1);
            folio.MyFolioProperties = new FolioProperties { Name = "Annual report", Description = "FY", FolioDate = new DateTime(2026, 12, 31) };
            var section = new ContentSection("Notes") { Index = 1 };
            // A child's ParentId holds its parent's RecId as a string.
            section.Children = new List<ContentSection> { new ContentSection("Note 1") { ParentId = section.RecId.ToString() } };
            folio.MyFolioProperties.ContentSections = new List<ContentSection> { section, new ContentSection("Statements") { Index = 2 } };

            var header = new LibraryObjectHeader { ObjectName = "Book.xlsx", ObjectRelativeLocation = "/tmp/Book.xlsx", MyObjectType = ObjectType.LocalFolio };
            // Top-left and bottom-right differ, so the link reads back as a table link.
            var source = new SourceExcelLinkDetail
            {
                MyRangeName = "Revenue",
                MySheetName = "Sheet1",
                MyTopLeftAddress = new CellAddress(2, 2),
                MyBottomRightAddress = new CellAddress(5, 4),
            };
            folio.MyFolioProperties.MyLinks.AddLink(header, source, Guid.NewGuid().ToString(), string.Empty);
            return folio;
        }

        // The folio's saved part (sections and links) is its FolioProperties; its calculated results
        // are not saved (the document data that holds a folio leaves them out of the XML).
        private static FolioProperties SaveAndRead(FolioProperties properties)
        {
            var compressed = Utilities.GZipCompressString(Utilities.XmlSerializeObjectToString(properties));
            return (FolioProperties)Utilities.XmlDeserializeStringToObject(Utilities.GZipDecompressToString(compressed), typeof(FolioProperties));
        }

        [Fact]
        public void Folio_WithSectionsAndLinks_SurvivesXmlAndGZipRoundTrip()
        {
            var folio = NewFolio();

            var read = SaveAndRead(folio.MyFolioProperties);

            // FolioProperties compare by value, so a deserialized copy can equal the original.
            Assert.Equal(folio.MyFolioProperties, read);
            Assert.Equal(2, read.ContentSections.Count);
            Assert.Equal("Note 1", read.ContentSections[0].Children[0].Name);
            var link = Assert.Single(read.MyLinks.MyLinks);
            Assert.Equal("Revenue", ((SourceExcelLinkDetail)Assert.Single(link.SourceLinks)).MyRangeName);
            Assert.True(((SourceExcelLinkDetail)link.SourceLinks[0]).IsTableLink);
        }

        [Fact]
        public void Folio_ChangedAfterSaving_NoLongerEqualsTheSavedCopy()
        {
            var folio = NewFolio();
            var read = SaveAndRead(folio.MyFolioProperties);

            // Equality reaches into section names, so one renamed section is enough to differ.
            read.ContentSections[1].Name = "Changed";

            Assert.NotEqual(folio.MyFolioProperties, read);
        }

        [Fact]
        public void Clone_CopiesLinksDeeply_AndCloneArrayListRejectsNonCloneableItems()
        {
            var folio = NewFolio();
            // Clone copies down to the source link details; changing the clone's range name must
            // leave the original alone.
            var clone = (NuggetFolio)folio.Clone();
            Assert.Equal(folio, clone);

            ((SourceExcelLinkDetail)clone.MyFolioProperties.MyLinks.MyLinks[0].SourceLinks[0]).MyRangeName = "Other";
            Assert.Equal("Revenue", ((SourceExcelLinkDetail)folio.MyFolioProperties.MyLinks.MyLinks[0].SourceLinks[0]).MyRangeName);
            Assert.NotEqual(folio, clone);

            // A plain object is not cloneable, so CloneArrayList throws.
            Assert.ThrowsAny<Exception>(() => Utilities.CloneArrayList(new System.Collections.ArrayList { new object() }));
        }

        [Fact]
        public void GZip_RoundTripsTextWhoseCompressedFormIsOverAMillionBytes()
        {
            // Random letters hardly compress: 2,000,000 of them give well over the 1,000,000 compressed bytes
            // past which the decompression reads in separate blocks.
            var random = new Random(7);
            // A fixed seed keeps the compressed size, and so the block-wise path, the same on
            // every run.
            var letters = new char[2000000];
            for (int i = 0; i < letters.Length; i++)
            {
                letters[i] = (char)('a' + random.Next(26));
            }
            // The non-ASCII tail checks that the text's encoding survives the block-wise read.
            var text = new string(letters) + "\u00e9 end";

            var compressed = Utilities.GZipCompressString(text);

            Assert.True(compressed.Length > 1000000);
            Assert.Equal(text, Utilities.GZipDecompressToString(compressed));
        }
    }
}
