/*
 * Keeps a list of folio links and edits it. Each entry ties a library object header to source
 * Excel ranges and to destination blocks, and each destination points at a source by
 * MySourceLinkId. AddLink finds or creates the entry for a header, then upserts the source by
 * range name and the destination by block id while keeping existing ids. DeleteLink removes a
 * destination and prunes its source, and then the entry, once they are unused.
 * UpdateHeaderByBlockId moves a block by chaining DeleteLink and AddLink on clones, and the TryGet
 * and BuildLinks methods return filtered copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

using ElvaVio.OfficeConnect.Spreadsheet;


using Aspose.Words;
using ElvaVio.Reporting.Common;

using System.ServiceModel.Channels;
using System.Runtime.Serialization;


namespace Jalvono.MAX.Common.Data.Linking
{
    [Serializable]
    public class FolioLinks : ICloneable
    {
        /// <summary>
        /// Each entry groups one header's sources and destinations; AddLink and
        /// UpdateHeaderByBlockId create or retarget an entry only when no existing entry's header
        /// SpecialEquals the new one.
        /// </summary>
        [NonSerialized, XmlIgnore] //For XML Serialization and Binary serialization.
        public List<LinkedFolioInfo> MyLinks = new List<LinkedFolioInfo>();

        public FolioLinks()
        {
        }

        /// <summary>
        /// Clone delegates here; the new instance's list is built with Utilities.CloneList from the
        /// copied instance's list.
        /// </summary>
        public FolioLinks(FolioLinks copy)
        {
            MyLinks = Utilities.CloneList(copy.MyLinks);
        }

        /// <summary>
        /// Carries MyLinks through binary serialization, since MyLinks itself is NonSerialized; it
        /// is filled just before serializing and cleared after deserializing.
        /// </summary>
        private LinkedFolioInfo[] binarySerializationOnly;

        /// <summary>
        /// Snapshots the list into the array that the binary formatter writes.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            this.binarySerializationOnly = this.MyLinks.ToArray();
        }

        /// <summary>
        /// Binary deserialization does not run field initializers, so MyLinks must be rebuilt here;
        /// the else branch keeps it non-null.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // An old payload without the array gets an empty list.
            if (binarySerializationOnly != null)
                this.MyLinks = new List<LinkedFolioInfo>(binarySerializationOnly);
            else
                this.MyLinks = new List<LinkedFolioInfo>();
            // Dropping the array leaves MyLinks as the only holder of the data.
            binarySerializationOnly = null;
        }

        /// <summary>
        /// Scans every entry for the destination with this id and stamps its status and time,
        /// stopping at the first hit. An empty message is stored as "success"; any other value,
        /// including null, is stored as given. If no destination matches, nothing changes.
        /// SingleOrDefault throws if one entry holds two destinations with the same id.
        /// </summary>
        public void SetDestinationStatus(DateTime dateLastUpdated, string message, Guid destinationLinkId)
        {
            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                DestinationWordLinkDetail dest = (DestinationWordLinkDetail)myLink.DestinationLinks.Where(a => a.MyId == destinationLinkId).SingleOrDefault();
                if (dest != null)
                {
                    dest.MyStatus = (message == string.Empty) ? "success" : message;
                    dest.DateLastUpdate = dateLastUpdated;
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces the destination whose block matches dwld.MyBlockId inside entry folioLinkId.
        /// dwld takes over the old MySourceLinkId, so it still resolves to the same source, and it
        /// ends up last in the list. If the entry or the block is absent, nothing happens.
        /// </summary>
        public void UpdateDestination(DestinationWordLinkDetail dwld, Guid folioLinkId, Guid sourceId)
        {
            LinkedFolioInfo myLink = MyLinks.Where(a => a.MyId == folioLinkId).SingleOrDefault();

            if (myLink != null)
            {
                DestinationWordLinkDetail dest = (DestinationWordLinkDetail)myLink.DestinationLinks.Where(a => a.Found(dwld.MyBlockId)).SingleOrDefault();

                if (dest != null)
                {
                    myLink.DestinationLinks.Remove(dest);

                    dwld.MySourceLinkId = dest.MySourceLinkId;

                    myLink.DestinationLinks.Add(dwld);
                }
            }
        }


        /// <summary>
        /// Moves the link for a block to the given header. If no entry has that header yet, the
        /// entry holding the block is simply relabelled, which relabels all of its other blocks
        /// too. Otherwise the block's destination and source are cloned and deleted from their old
        /// entry, which prunes that entry if it empties. They are then re-added under the matching
        /// entry through AddLink.
        /// </summary>
        public void UpdateHeaderByBlockId(Guid blockId, LibraryObjectHeader header)
        {
            DestinationWordLinkDetail dest = null;
            SourceExcelLinkDetail source = null;
            Guid oldGuid = Guid.Empty;
            
            // This match uses SpecialEquals on the header, like AddLink.
            LinkedFolioInfo folioLink = MyLinks.Where(a =>a.MyHeader.SpecialEquals(header)).FirstOrDefault();
            // Finds the entry holding the block; if none does, dest stays null and nothing
            // changes.
            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                dest = (DestinationWordLinkDetail)myLink.DestinationLinks.Where(a => a.Found(blockId.ToString())).SingleOrDefault();

                if (dest != null)
                {
                    // if moving folio links from one header to another, detach links created for the target header and create new links for selected header.
                    if (folioLink == null)
                    {
                        myLink.MyHeader = header;
                        break;
                    }
                    else
                    {
                        oldGuid = myLink.MyId;
                        // Resolves the source this destination reads from; if it is missing,
                        // source stays null and the move below is skipped, leaving the block where
                        // it was.
                        source = myLink.SourceLinks.Where(a => a.MyId == dest.MySourceLinkId).FirstOrDefault() as SourceExcelLinkDetail;
                        break;
                    }
                }
            }

            if ((source != null) && (dest != null))
            {
                // The clones detach these objects from the old entry's lists before DeleteLink
                // removes them and AddLink reassigns their ids.
                source = Utilities.GetClone(source);
                dest = Utilities.GetClone(dest);
                // The password only matters if AddLink has to create an entry. That happens, for
                // example, when the block already sat under the target header and DeleteLink
                // removed that entry because it emptied.
                string pass = (folioLink != null)? folioLink.MyPassword : string.Empty;

                DeleteLink(blockId.ToString(), oldGuid);
                AddLink(header, source, dest, pass);
            }
        }

        /// <summary>
        /// Removes the destination for blockId from entry folioLinkId, then cascades: the source
        /// goes once no destination there still references it, and the entry goes once it has no
        /// sources left. Example: with source S and destinations D1 and D2, deleting D1 keeps S.
        /// Deleting D2 then drops S and, if S was the last source, the whole entry.
        /// </summary>
        public void DeleteLink(string blockId, Guid folioLinkId)
        {
            LinkedFolioInfo myLink = MyLinks.Where(a => a.MyId == folioLinkId).SingleOrDefault();

            if (myLink != null)
            {
                DestinationWordLinkDetail dest = (DestinationWordLinkDetail)myLink.DestinationLinks.Where(a => a.Found(blockId)).SingleOrDefault();

                if (dest != null)
                {
                    myLink.DestinationLinks.Remove(dest);

                    SourceExcelLinkDetail source = (SourceExcelLinkDetail)myLink.SourceLinks.Where(a => a.MyId == dest.MySourceLinkId).SingleOrDefault();

                    if ((source != null) && (!myLink.DestinationLinks.Where(a => a.MySourceLinkId == source.MyId).Any()))
                    {
                        myLink.SourceLinks.Remove(source);

                        if (myLink.SourceLinks.Count == 0)
                        {
                            MyLinks.Remove(myLink);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Links block nfcId to the source range under header, creating the entry with this
        /// password if none matches; an existing entry keeps its own password. A source with the
        /// same range name is replaced, but its Id is carried over onto source, so other
        /// destinations pointing at it still resolve. The destination for nfcId is replaced the
        /// same way, keeping its Id, with UseDestinationFormating off.
        /// </summary>
        public void AddLink(LibraryObjectHeader header, SourceExcelLinkDetail source, string nfcId, string password)
        {
            LinkedFolioInfo myLink = MyLinks.Where(a => a.MyHeader.SpecialEquals(header)).FirstOrDefault();

            if (myLink == null)
            {
                myLink = new LinkedFolioInfo();
                myLink.MyHeader = header;
                myLink.MyPassword = password;
                MyLinks.Add(myLink);
            }

            SourceExcelLinkDetail existingSource = myLink.SourceLinks.Where(a => a.Found(source.MyRangeName)).FirstOrDefault() as SourceExcelLinkDetail;

            if (existingSource != null)
            {
                source.MyId = existingSource.MyId;
                myLink.SourceLinks.Remove(existingSource);
            }

            myLink.SourceLinks.Add(source);

            DestinationWordLinkDetail dest = new DestinationWordLinkDetail();
            dest.MyBlockId = nfcId;
            dest.MySourceLinkId = source.MyId;
            dest.DateLastUpdate = DateTime.UtcNow;

            DestinationWordLinkDetail existingDest = myLink.DestinationLinks.Where(a => a.Found(dest.MyBlockId)).FirstOrDefault() as DestinationWordLinkDetail;

            if (existingDest != null)
            {
                dest.MyId = existingDest.MyId;
                myLink.DestinationLinks.Remove(existingDest);
            }

            dest.UseDestinationFormating = false;
            myLink.DestinationLinks.Add(dest);
        }


        /// <summary>
        /// Performs the same upsert as the block-id overload but stores the caller's destination
        /// object, filling in its source id and time, plus the old Id when a destination is reused.
        /// UseDestinationFormating is forced on only for single-cell sources; for table links,
        /// whatever value dest already carries is kept.
        /// </summary>
        public void AddLink(LibraryObjectHeader header, SourceExcelLinkDetail source, DestinationWordLinkDetail dest, string password)
        {
            LinkedFolioInfo myLink = MyLinks.Where(a => a.MyHeader.SpecialEquals(header)).FirstOrDefault();

            if (myLink == null)
            {
                myLink = new LinkedFolioInfo();
                myLink.MyHeader = header;
                myLink.MyPassword = password;
                MyLinks.Add(myLink);
            }

            SourceExcelLinkDetail existingSource = myLink.SourceLinks.Where(a => a.Found(source.MyRangeName)).FirstOrDefault() as SourceExcelLinkDetail;

            if (existingSource != null)
            {
                source.MyId = existingSource.MyId;
                myLink.SourceLinks.Remove(existingSource);
            }

            myLink.SourceLinks.Add(source);


            DestinationWordLinkDetail existingDest = myLink.DestinationLinks.Where(a => a.Found(dest.MyBlockId)).FirstOrDefault() as DestinationWordLinkDetail;

            if (existingDest != null)
            {
                dest.MyId = existingDest.MyId;
                myLink.DestinationLinks.Remove(existingDest);
            }

            // This runs after the range-name match, so it picks up any Id carried over from a
            // replaced source.
            dest.MySourceLinkId = source.MyId;
            dest.DateLastUpdate = DateTime.UtcNow;

            if (!source.IsTableLink)
                dest.UseDestinationFormating = true;  //Setup up to use destination formatting.
                    
            myLink.DestinationLinks.Add(dest);
        }

        /// <summary>
        /// Returns the header of the first entry whose destinations include blockId, or null when
        /// no entry has that block.
        /// </summary>
        public LibraryObjectHeader GetSourceHeader(string blockId)
        {
            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                DestinationWordLinkDetail curDest = myLink.DestinationLinks.Where(a => a.Found(blockId)).FirstOrDefault() as DestinationWordLinkDetail;

                if (curDest != null)
                {
                    if (myLink.SourceLinks.Where(a => a.MyId.Equals(curDest.MySourceLinkId)) != null)
                        return myLink.MyHeader;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a copy of the entry holding blockId, narrowed to that block's source and every
        /// destination sharing it. The loop does not stop at a match, so if several entries hold
        /// the block, the last one wins. When no entry holds it, the method returns false and lki
        /// stays null.
        /// </summary>
        public bool TryGetLinkInfoToUpdate(string blockId, out LinkedFolioInfo lki)
        {
            lki = null;

            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                DestinationWordLinkDetail curDest = myLink.DestinationLinks.Where(a => a.Found(blockId)).FirstOrDefault() as DestinationWordLinkDetail;

                if (curDest != null)
                {
                    lki = myLink.Clone() as LinkedFolioInfo;

                    // The filtered items come from the original entry, not from the clone, which
                    // is why a second CloneList pass follows.
                    lki.DestinationLinks = new List<DestinationLinkDetailBase>( myLink.DestinationLinks.Where(a => a.MySourceLinkId.Equals(curDest.MySourceLinkId)));
                    lki.SourceLinks = new List<SourceLinkDetailBase>(myLink.SourceLinks.Where(a => a.MyId.Equals(curDest.MySourceLinkId)));

                    lki.DestinationLinks = Utilities.CloneList(lki.DestinationLinks);
                    lki.SourceLinks = Utilities.CloneList(lki.SourceLinks);
                }
            }
            return lki != null;
        }

        /// <summary>
        /// Builds a new FolioLinks holding either all destinations (includeAll true, and then
        /// blockIds is never read) or only those whose block is in blockIds. If either ignore flag
        /// is set, destinations whose source is missing are dropped, as are table links under
        /// ignoreTables and single-cell links under ignoreNaratives. Each kept entry gets copied
        /// destinations, only the sources they reference, and the original header and password.
        /// Entries left with no destinations are omitted.
        /// </summary>
        public FolioLinks BuildLinks(bool includeAll, List<string> blockIds, bool ignoreTables, bool ignoreNaratives)
        {
            FolioLinks myFolioLinks = new FolioLinks();
            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                List<DestinationLinkDetailBase> newLinks = new List<DestinationLinkDetailBase>();
                List<Guid> sourceGuids = new List<Guid>();

                foreach (DestinationWordLinkDetail dest in myLink.DestinationLinks)
                {
                    if (includeAll || blockIds.Contains(dest.MyBlockId))
                    {
                        if (ignoreTables || ignoreNaratives)
                        {
                            SourceExcelLinkDetail source = myLink.SourceLinks.FirstOrDefault(a => a.MyId.Equals(dest.MySourceLinkId)) as SourceExcelLinkDetail;

                            if (source == null) continue;

                            if ((source.IsTableLink && ignoreTables)  || (!source.IsTableLink && ignoreNaratives)) continue;
                        }

                        newLinks.Add(new DestinationWordLinkDetail(dest));

                        if (!sourceGuids.Contains(dest.MySourceLinkId))
                            sourceGuids.Add(dest.MySourceLinkId);
                    }
                }
                if (newLinks.Count > 0)
                {
                    LinkedFolioInfo linkInfo = new LinkedFolioInfo();
                    linkInfo.MyHeader = myLink.MyHeader;
                    linkInfo.MyPassword = myLink.MyPassword;
                    linkInfo.DestinationLinks = new List<DestinationLinkDetailBase>(newLinks);
                    
                    linkInfo.SourceLinks = new List<SourceLinkDetailBase>(myLink.SourceLinks.Where(a => sourceGuids.Contains(a.MyId)));
                    linkInfo.SourceLinks = Utilities.CloneList(linkInfo.SourceLinks);
                    myFolioLinks.MyLinks.Add(linkInfo);
                }
            }
            return myFolioLinks;
        }


        /// <summary>
        /// Works like TryGetLinkInfoToUpdate but is keyed by source id: the copy holds that source
        /// and every destination reading from it, and the last matching entry wins.
        /// </summary>
        public bool TryGetLinkInfoToUpdateBySourceId(Guid mySourceLinkId, out LinkedFolioInfo lki)
        {
            lki = null;

            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                SourceExcelLinkDetail curSource = myLink.SourceLinks.Where(a => a.MyId == mySourceLinkId).FirstOrDefault() as SourceExcelLinkDetail;

                if (curSource != null)
                {
                    lki = myLink.Clone() as LinkedFolioInfo;

                    lki.DestinationLinks = new List<DestinationLinkDetailBase>(myLink.DestinationLinks.Where(a => a.MySourceLinkId.Equals(mySourceLinkId)));
                    lki.SourceLinks = new List<SourceLinkDetailBase>(myLink.SourceLinks.Where(a => a.MyId.Equals(mySourceLinkId)));

                    lki.DestinationLinks = Utilities.CloneList(lki.DestinationLinks);
                    lki.SourceLinks = Utilities.CloneList(lki.SourceLinks);
                    
                }
            }
            return lki != null;
        }

        /// <summary>
        /// Keyed by block, matched on the Guid's default string form: the copy holds only that
        /// block's destinations and the source referenced by the first one found.
        /// </summary>
        public bool TryGetLinkInfoToUpdateByBlockId(Guid myBlockId, out LinkedFolioInfo lki)
        {
            lki = null;

            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                DestinationLinkDetailBase curDestLink = myLink.DestinationLinks.Where(a => a.Found(myBlockId.ToString())).FirstOrDefault();

                if (curDestLink != null)
                {
                    lki = myLink.Clone() as LinkedFolioInfo;

                    lki.DestinationLinks = new List<DestinationLinkDetailBase>(myLink.DestinationLinks.Where(a => a.Found(myBlockId.ToString())));
                    lki.SourceLinks = new List<SourceLinkDetailBase>(myLink.SourceLinks.Where(a => a.MyId.Equals(curDestLink.MySourceLinkId)));

                    lki.DestinationLinks = Utilities.CloneList(lki.DestinationLinks);
                    lki.SourceLinks = Utilities.CloneList(lki.SourceLinks);
                }
            }
            return lki != null;
        }


        /// <summary>
        /// Returns true as soon as any entry has a destination for blockId.
        /// </summary>
        public bool IsValidBlockId(string blockId)
        {
            foreach (LinkedFolioInfo myLink in MyLinks)
            {
                DestinationLinkDetailBase curDest = myLink.DestinationLinks.Where(a => a.Found(blockId)).FirstOrDefault();

                if (curDest != null)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Counts destinations, across all entries, that read from the source named rangeName.
        /// Example: the range is a source in two entries, with two destinations in one and one in
        /// the other, giving 3. SingleOrDefault throws if one entry holds two sources with that
        /// name; AddLink's replace-by-range-name keeps them unique.
        /// </summary>
        public int RangeInUseCount(string rangeName)
        {
            int count = 0;

            foreach (LinkedFolioInfo lfi in MyLinks)
            {
                SourceExcelLinkDetail seld = (SourceExcelLinkDetail)lfi.SourceLinks.Where(a => a.Found(rangeName)).SingleOrDefault();
                if (seld != null)
                    count += lfi.DestinationLinks.Where(a => a.MySourceLinkId == seld.MyId).Count();
            }
            return count;
        }


        /// <summary>
        /// XmlSerializer writes this public array because MyLinks is XmlIgnore; the setter rebuilds
        /// the list when XML is loaded.
        /// </summary>
        public LinkedFolioInfo[] MyXMLSerOnly
        {
            get
            {
                return MyLinks.ToArray();
            }
            set
            {
                MyLinks = new List<LinkedFolioInfo>(value);
            }
        }

        /// <summary>
        /// Equal only when obj is a FolioLinks whose list passes Utilities.CheckEquals against this
        /// one.
        /// </summary>
        public override bool Equals(object obj)
        {
            FolioLinks fl = obj as FolioLinks;
            if (fl == null)
            {
                return false;
            }
            if (!Utilities.CheckEquals(MyLinks, fl.MyLinks))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region ICloneable Members

        public object Clone()
        {
            return new FolioLinks(this);
        }
        #endregion
    }
}
