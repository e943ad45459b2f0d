/*
 * A detail block holding a single nugget folio cache in myNuggetFolioCache. The set, try-get and
 * try-remove methods act only when the key's DetailBlockId equals this block's BlockId; noteblock
 * id, cell and section in the key are ignored. GetAllMarkupByRegion adds the cache to a caller's
 * dictionary under a region key built from the given noteblock id and BlockId.
 */
using System;
using System.Collections.Generic;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class DetailParagraph : DetailBlock
    {
        /// <summary>
        /// DetilParagraph default constructor.
        /// </summary>
        public DetailParagraph()
            : base()
        { }
        /// <summary>
        /// DetailParagraph nugget folio cache constructor.
        /// </summary>
        /// <param name="nfc"></param>
        public DetailParagraph(DocumentNuggetFolioCache nfc)
        {
            // Keeps nfc itself, not a copy; it may be null.
            this.myNuggetFolioCache = nfc;
        }
        /// <summary>
        /// DetailParagraph copy constructor.
        /// </summary>
        /// <param name="copy"></param>
        public DetailParagraph(DetailParagraph copy)
        {
            // The copy gets its own DocumentNuggetFolioCache built from the source's, or none when
            // the source has none. No other state of copy is read here.
            if (copy.myNuggetFolioCache != null)
            {
                this.myNuggetFolioCache = new DocumentNuggetFolioCache(copy.myNuggetFolioCache);
            }
        }
        /// <summary>
        /// create a DetailBlock clone.
        /// </summary>
        /// <returns></returns>
        public override DetailBlock Clone()
        {
            return new DetailParagraph(this);
        }
        public override bool SetNuggetFolioCache(DetailBlockKey blockKey, DocumentNuggetFolioCache nfc)
        {
            // A null nfc is stored as well and still returns true.
            if (blockKey.DetailBlockId == BlockId)
            {
                this.myNuggetFolioCache = nfc;
                return true;
            }
            else
            {
                return false;
            }
        }
        public override bool TryGetNuggetFolioCache(DetailBlockKey blockKey, out DocumentNuggetFolioCache nfc)
        {
            nfc = null;
            if (blockKey.DetailBlockId == BlockId)
            {
                nfc = this.myNuggetFolioCache;
            }
            // True only when the ids match and a cache is present. A matching block without a
            // cache gives false with nfc null.
            return nfc != null;
        }
        public override bool TryRemoveNuggetFolioCache(DetailBlockKey blockKey)
        {
            if (blockKey.DetailBlockId == BlockId)
            {
                // Returns true on a matching id even when no cache was held.
                ClearMyNuggetFolioCache();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Gets all the markup by region.
        /// </summary>
        /// <param name="noteblockId">The noteblock identifier.</param>
        /// <param name="markups">The markups.</param>
        public override void GetAllMarkupByRegion(string noteblockId, ref Dictionary<RegionKey, DocumentNuggetFolioCache> markups)
        {
            if(markups == null)
            {
                // Replacing a null dictionary reaches the caller through the ref parameter.
                markups = new Dictionary<RegionKey,DocumentNuggetFolioCache>();
            }
            if (myNuggetFolioCache != null)
            {
                // The key carries only the noteblock and block ids. Its cell address and section
                // stay at their defaults.
                DetailBlockKey detailBlockKey = new DetailBlockKey(){NoteblockId = noteblockId, DetailBlockId = BlockId};
                RegionKey regionKey = new RegionKey(){MyBlockKey = detailBlockKey};
                // Indexer assignment replaces an entry already under an equal key instead of
                // throwing as Add would.
                markups[regionKey] = myNuggetFolioCache;
            }
        }
    }
}
