using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.DataModel.Tagging;

namespace Jalvono.MAX.Crossfire.Data.Document
{
    /// <summary>
    /// The design sheet of a word-processor report: the whole document is one sheet, named
    /// "Document", whose tagged content lives in its note blocks (detail paragraphs and tables)
    /// rather than in cell, row or column nuggets.
    /// </summary>
    [Serializable]
    [XmlRoot("ClientDesignSheetInfo")]
    public class DocumentInfo : ClientDesignSheetInfo
    {
        private Dictionary<string, INoteblockInfo> noteblocks = new Dictionary<string, INoteblockInfo>();

        public DocumentInfo()
            : base(WordDocumentData.DocumentSheetName)
        {
        }

        /// <summary>
        /// The note blocks of the document, keyed by note block id.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, INoteblockInfo> Noteblocks
        {
            get { return noteblocks; }
        }

        /// <summary>
        /// Serialized form of <see cref="Noteblocks"/>; each block is stored back under its id.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NoteblockInfo[] SerializedNoteblocks
        {
            // Only NoteblockInfo values are written out; any other INoteblockInfo held in
            // Noteblocks is lost after a save and reload.
            get { return noteblocks.Values.OfType<NoteblockInfo>().ToArray(); }
            set
            {
                // Setting replaces rather than merges, so a reloaded sheet holds only the
                // serialized blocks; a null array leaves it empty.
                noteblocks.Clear();
                foreach (NoteblockInfo noteblock in value ?? new NoteblockInfo[0])
                {
                    noteblocks[NoteblockInfo.Id] = noteblock;
                }
            }
        }

        /// <summary>
        /// Collects one tagging entry per markup of the note blocks. With block-id filtering only
        /// the listed blocks are kept, in the order of the list; with linking only, only markups
        /// linked to a workbook range.
        /// </summary>
        public override void GetAllLinkingInfos(ref List<TaggingInfo> taggingInfoItems, TaggingListFilter taggingListFilter)
        {
            // A null list is replaced with a new one and a null filter with a default filter, so
            // callers may pass either.
            if (taggingInfoItems == null)
            {
                taggingInfoItems = new List<TaggingInfo>();
            }
            if (taggingListFilter == null)
            {
                taggingListFilter = new TaggingListFilter();
            }

            var found = new List<TaggingInfo>();
            foreach (NoteblockInfo noteblock in noteblocks.Values.OfType<NoteblockInfo>())
            {
                foreach (KeyValuePair<RegionKey, DocumentNuggetFolioCache> markup in noteblock.GetAllMarkupByRegion())
                {
                    // A markup with no folio cache is dropped only when linking-only is set;
                    // otherwise it is still listed.
                    if (taggingListFilter.IncludeLinkingOnly && (markup.Value == null || !markup.Value.HasExcelLinkingProperties()))
                    {
                        continue;
                    }

                    string blockId = markup.Key.MyBlockKey.DetailBlockId;
                    // The index is taken even without block-id filtering, so listed blocks still
                    // sort first. A block id listed twice takes its first position.
                    int index = taggingListFilter.OrderedBlockIds.IndexOf(blockId);
                    if (taggingListFilter.FilterByBlockIds && index < 0)
                    {
                        continue;
                    }

                    // Stamps this sheet's name onto the region key object the note block hands
                    // out, so the entry's key names the sheet.
                    markup.Key.SheetName = Name;
                    string sectionId = markup.Key.MyBlockKey.SectionId;
                    found.Add(new TaggingInfo
                    {
                        MarkupId = blockId,
                        RegionKey = markup.Key,
                        DimensionMemberIds = Enumerable.Empty<string>(),
                        ParentSectionIds = taggingListFilter.IncludeSectionInfo && !string.IsNullOrEmpty(sectionId)
                            ? new[] { sectionId }
                            : Enumerable.Empty<string>(),
                        DocumentSortIndex = index < 0 ? (int?)null : index
                    });
                }
            }

            // OrderBy is stable: listed blocks follow the list order, and unlisted ones (no index,
            // sorted as int.MaxValue) come last in note block order. Entries already in the list
            // stay ahead of the new ones.
            taggingInfoItems.AddRange(found.OrderBy(t => t.DocumentSortIndex ?? int.MaxValue));
        }

        /// <summary>
        /// A document sheet never reports changes, and the dirty flag is ignored.
        /// </summary>
        protected override bool HasChanges()
        {
            return false;
        }

        protected override void SetDirtyStatus(bool isDirty)
        {
        }

        #region BaseDesignSheetInfo: a document holds no cell, row or column nuggets

        public override IEnumerable<NuggetFolioCache> Nuggets
        {
            get { return Enumerable.Empty<NuggetFolioCache>(); }
        }

        public override void ClearParts()
        {
        }

        public override void AddPart(IReportPart reportPart)
        {
            throw new NotSupportedException("A document design sheet holds no report parts.");
        }

        public override IEnumerable<NuggetFolioCache> GetSortedNuggets()
        {
            return Nuggets;
        }

        /// <summary>
        /// -1 means no row carries metadata.
        /// </summary>
        public override int GetFirstRowWithMetaData()
        {
            return -1;
        }

        public override bool TryGetNFC(IRegionKey key, out NuggetFolioCache nfc)
        {
            nfc = null;
            return false;
        }

        public override NuggetFolioCache GetNugget(Location location)
        {
            return null;
        }

        public override NuggetFolioCache GetCellNugget(CellAddress cell)
        {
            return null;
        }

        public override NuggetFolioCache GetRowNugget(int row)
        {
            return null;
        }

        public override NuggetFolioCache GetColumnNugget(int column)
        {
            return null;
        }

        public override bool DeleteNugget(NuggetFolioCache nugget)
        {
            return false;
        }

        #endregion
    }
}
