/*
 * Holds the document-level noteblock. It has a sheet name, a text value kept gzip-compressed, and
 * a dictionary of detail blocks keyed by block id. The dictionary itself is never serialized
 * directly. XML serialization goes through the SerializedDetailLevelNFCs array, and binary
 * serialization goes through a snapshot array filled and emptied by the OnSerializing,
 * OnSerialized and OnDeserialized callbacks. Lookups and markup collection check block keys
 * against the single static Id shared by every instance. Equality compares the sheet name, the
 * compressed bytes and then each detail block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using Jalvono.MAX.Common.DataModel.Tagging;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Runtime.Serialization;

namespace Jalvono.MAX.Common.Data.Folio
{
    [Serializable]
    [XmlInclude(typeof(DetailTable))]
    [XmlInclude(typeof(DetailParagraph))]
    public class NoteblockInfo : INoteblockInfo, ICloneable
    {
        #region Members

        /// <summary>
        /// Properties
        /// 
        /// Sheet Name and Document NB is a new feature
        /// </summary>
        private const string DocumentSheetName = "Document";
        private const string DocumentNoteBlockName = "DocumentNoteBlock";

        /// <summary>
        /// A new instance targets the "Document" sheet until SheetName is assigned.
        /// </summary>
        private string sheetName = DocumentSheetName;
        /// <summary>
        /// Static and constant, so every instance reports the same id, and TryGetNuggetFolioCache
        /// and GetAllMarkupByRegion match keys against it.
        /// </summary>
        public static string Id
        {
            get
            {
                return DocumentNoteBlockName;
            }
        }

        public string SheetName
        {
            get
            {
                return this.sheetName;
            }
            set
            {
                this.sheetName = value;
            }
        }

        private CellAddress originalNoteblockCellAddressCreatedByQuery;
        public CellAddress OriginalNoteblockCellAddressCreatedByQuery
        {
            get
            {
                return this.originalNoteblockCellAddressCreatedByQuery;
            }
            set
            {
                this.originalNoteblockCellAddressCreatedByQuery = value;
            }
        }

        /// <summary>
        /// Only the compressed bytes are stored, so each read of Value decompresses again and each
        /// write recompresses.
        /// </summary>
        private byte[] compressedValue;
        public string Value
        {
            get
            {
                return Utilities.GZipDecompressToString(compressedValue);
            }
            set
            {
                compressedValue = Utilities.GZipCompressString(value);
            }
        }

        /// <summary>
        /// The Mapping of detail levels to noteblocks.  Using strings as key to allow generic sheet naming
        /// </summary>
        [NonSerialized]
        private Dictionary<string, DetailBlock> detailLevelBlocks = new Dictionary<string, DetailBlock>(); 
        /// <summary>
        /// Hidden from XML; the dictionary reaches XML through SerializedDetailLevelNFCs and binary
        /// streams through the serialization callbacks below.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, DetailBlock> DetailLevelBlocks
        {
            get
            {
                return detailLevelBlocks;
            }
            set
            {
                detailLevelBlocks = value;
            }
        }
        
        /// <summary>
        /// Serialized version of detail level NFCs. Do not alter
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DetailBlock[] SerializedDetailLevelNFCs
        {
            get
            {
                int i = 0;
                // A new array is built on every read, in the dictionary's enumeration order, so
                // changing the returned array does not change the dictionary.
                DetailBlock[] serializedArray = new DetailBlock[detailLevelBlocks.Count];
                foreach (string l in detailLevelBlocks.Keys)
                {
                    serializedArray[i++] = detailLevelBlocks[l];
                }
                return serializedArray;
            }
            set
            {
                // The setter replaces the whole dictionary. A repeated BlockId keeps the last
                // block instead of throwing: for blocks with ids A, B, A, the dictionary ends with
                // the second A and B.
                detailLevelBlocks.Clear();
                foreach (DetailBlock r in value)
                {
                    if (detailLevelBlocks.ContainsKey(r.BlockId))
                    {
                        detailLevelBlocks[r.BlockId] = r;
                    }
                    else
                    {
                        detailLevelBlocks.Add(r.BlockId, r);
                    }
                }
            }
        }
        #endregion

        #region Constructors

        public NoteblockInfo()
        {
        }

        public NoteblockInfo(NoteblockInfo copy)
        {
            this.sheetName = copy.sheetName;
            // The new instance fills its own dictionary, created by the field initializer, with a
            // Clone of each of the source's detail blocks.
            this.compressedValue = Utilities.CloneArray(copy.compressedValue, typeof(byte)) as byte[];

            foreach (string l in copy.detailLevelBlocks.Keys)
            {
                this.detailLevelBlocks.Add(l, copy.detailLevelBlocks[l].Clone());
            }
        }

        public object Clone()
        {
            return new NoteblockInfo(this);
        }

        #endregion

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // The dictionary is NonSerialized, so its values are snapshotted into this array
            // field, which the binary formatter does write.
            binarySerializationOnlyDetailBlocks = new List<DetailBlock>(detailLevelBlocks.Values).ToArray();
        }

        [OnSerialized]
        internal void OnSerializedMethod(StreamingContext context)
        {
            // The snapshot is dropped once it has been written, so it does not linger beside the
            // live dictionary.
            binarySerializationOnlyDetailBlocks = null;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Binary deserialization does not run field initializers, so the dictionary must be
            // rebuilt here. Unlike the XML setter, Add throws on a repeated BlockId.
            detailLevelBlocks = new Dictionary<string, DetailBlock>();
            if (binarySerializationOnlyDetailBlocks != null)
            {
                foreach (DetailBlock r in binarySerializationOnlyDetailBlocks)
                {
                    detailLevelBlocks.Add(r.BlockId, r);
                }
            }
            binarySerializationOnlyDetailBlocks = null;
        }

        private DetailBlock[] binarySerializationOnlyDetailBlocks;

        public bool TryGetNuggetFolioCache(DetailBlockKey blockKey, out DocumentNuggetFolioCache nfc)
        {
            nfc = null;
            // A null key, or a key aimed at another noteblock, falls through to false with nfc
            // left null.
            if (blockKey != null && Id == blockKey.NoteblockId)
            {
                // An empty DetailBlockId addresses the noteblock itself. This counts as success
                // with a null cache, so callers must accept true alongside a null nfc.
                if (string.IsNullOrEmpty(blockKey.DetailBlockId))
                {
                    nfc = null;
                    return true;
                }

                // Known block ids delegate to that block's own lookup; an unknown id falls through
                // to false.
                if (DetailLevelBlocks.ContainsKey(blockKey.DetailBlockId))
                {
                    return DetailLevelBlocks[blockKey.DetailBlockId].TryGetNuggetFolioCache(blockKey, out nfc);
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the sheet name, then the raw compressed bytes, then the detail blocks through
        /// MarkupEquals; the cell address is not part of equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            NoteblockInfo objNBI = obj as NoteblockInfo;
            if (objNBI == null)
            {
                return false;
            }
            else
            {
                //excluding ID check here due to cross app challenges
                if (this.sheetName != objNBI.sheetName)
                {
                    return false;
                }
                else if (!Utilities.CheckEquals(this.compressedValue, objNBI.compressedValue))
                {
                    return false;
                }
                return this.MarkupEquals(objNBI);
            }
        }

        /// <summary>
        /// Equal counts, together with every key of this instance being found in the other, mean
        /// both key sets are identical; each pair of blocks must then be Equal.
        /// </summary>
        public bool MarkupEquals(INoteblockInfo nbInfo)
        {//Not checking the obj's serialization status, won't make sense when the objects will be normally constructed i.e. IsSerialized = false
            NoteblockInfo objNBI = nbInfo as NoteblockInfo;
            if (objNBI == null)
            {
                return false;
            }
            else
            {
                //excluding ID check here due to cross app challenges
                if (this.detailLevelBlocks.Count != objNBI.detailLevelBlocks.Count)
                {
                    return false;
                }
                else
                {
                    foreach (string detailBlockId in this.detailLevelBlocks.Keys)
                    {
                        if (!objNBI.detailLevelBlocks.ContainsKey(detailBlockId))
                        {
                            return false;
                        }
                        else
                        {
                            if (!this.detailLevelBlocks[detailBlockId].Equals(objNBI.detailLevelBlocks[detailBlockId]))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Every detail block adds its entries into the same results dictionary, which is passed by
        /// ref along with the noteblock Id.
        /// </summary>
        public Dictionary<RegionKey, DocumentNuggetFolioCache> GetAllMarkupByRegion()
        {
            Dictionary<RegionKey, DocumentNuggetFolioCache> results = new Dictionary<RegionKey, DocumentNuggetFolioCache>();

            foreach (DetailBlock db in detailLevelBlocks.Values)
            {
                db.GetAllMarkupByRegion(Id, ref results);
            }
            return results;
        }
    }
}
