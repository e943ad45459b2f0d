/*
 * Models one folio link and its source side. LinkedFolioInfo holds an id, a library object header,
 * a password, the source links and the destination links, which point at a source through
 * MySourceLinkId. Both lists are excluded from the serializers and travel as arrays: through the
 * OnSerializing and OnDeserialized hooks for binary, and through the public array properties for
 * XML. SourceLinkDetailBase gives each source a Guid identity and a name match;
 * SourceExcelLinkDetail matches on range name and treats a range whose corners differ as a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ElvaVio.OfficeConnect.Common;
using System.Runtime.Serialization;

namespace Jalvono.MAX.Common.Data.Linking 
{
    [Serializable]
    public class LinkedFolioInfo: ICloneable
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; the copy constructor keeps it, and FolioLinks looks
        /// entries up by it.
        /// </summary>
        public Guid MyId = Guid.NewGuid();

        /// <summary>
        /// Holds SourceLinks during binary serialization.
        /// </summary>
        private SourceLinkDetailBase[] binarySerializationOnlyPLs;
        /// <summary>
        /// Holds DestinationLinks during binary serialization.
        /// </summary>
        private DestinationLinkDetailBase[] binarySerializationOnlySLs;

        public LibraryObjectHeader MyHeader;
        public string MyPassword = string.Empty;


        [NonSerialized, XmlIgnore]
        public List<SourceLinkDetailBase> SourceLinks = new List<SourceLinkDetailBase>();
        [NonSerialized, XmlIgnore]
        public List<DestinationLinkDetailBase> DestinationLinks = new List<DestinationLinkDetailBase>();

        public LinkedFolioInfo() { }

        /// <summary>
        /// Copies the id and password, builds a new header from the original through its copy
        /// constructor, and clones both link lists.
        /// </summary>
        public LinkedFolioInfo(LinkedFolioInfo copy)
        {
            MyId = copy.MyId;
            MyHeader = new LibraryObjectHeader(copy.MyHeader);
            MyPassword = copy.MyPassword;

            SourceLinks = Utilities.CloneList(copy.SourceLinks);
            DestinationLinks = Utilities.CloneList(copy.DestinationLinks);
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            this.binarySerializationOnlyPLs = this.SourceLinks.ToArray();
            this.binarySerializationOnlySLs = this.DestinationLinks.ToArray();
        }

        /// <summary>
        /// Rebuilds the lists from the arrays written by OnSerializingMethod, then drops the
        /// arrays.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (binarySerializationOnlyPLs != null)
                this.SourceLinks = new List<SourceLinkDetailBase>(binarySerializationOnlyPLs);

            if (binarySerializationOnlySLs != null)
                DestinationLinks = new List<DestinationLinkDetailBase>(binarySerializationOnlySLs);

            binarySerializationOnlyPLs = null;
            binarySerializationOnlySLs = null;
        }

        /// <summary>
        /// XmlSerializer round-trips SourceLinks through this array, because the list itself is
        /// XmlIgnore.
        /// </summary>
        public SourceLinkDetailBase[] MyXMLSerOnlyPLs
        {
            get
            {
                return SourceLinks.ToArray();
            }
            set
            {
                SourceLinks = new List<SourceLinkDetailBase>(value);
            }
        }

        /// <summary>
        /// XmlSerializer round-trips DestinationLinks through this array, because the list itself
        /// is XmlIgnore.
        /// </summary>
        public DestinationLinkDetailBase[] MyXMLSerOnlySLs
        {
            get
            {
                return DestinationLinks.ToArray();
            }
            set
            {
                DestinationLinks = new List<DestinationLinkDetailBase>(value);
            }
        }

        #region Object Overrides

        /// <summary>
        /// Equal only when the id, the header (by SpecialEquals), the password and both link lists
        /// all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            LinkedFolioInfo lfi = obj as LinkedFolioInfo;
            if (lfi == null)
            {
                return false;
            }
            if (!this.MyId.Equals(lfi.MyId))
            {
                return false;
            }
            if (!this.MyHeader.SpecialEquals(lfi.MyHeader))
            {
                return false;
            }
            if (!this.MyPassword.Equals(lfi.MyPassword))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.SourceLinks, lfi.SourceLinks))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.DestinationLinks, lfi.DestinationLinks))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new LinkedFolioInfo(this);
        }
        #endregion
    }


    #region Source Links
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read SourceExcelLinkDetail objects held in
    /// base-typed arrays. Equality at this level is by MyId alone.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SourceExcelLinkDetail))]
    public abstract class SourceLinkDetailBase : ICloneable
    {

        /// <summary>
        /// Destinations refer to a source by this id, so copies and replacements carry it over.
        /// </summary>
        public Guid MyId = Guid.NewGuid();

        protected SourceLinkDetailBase() { }

        /// <summary>
        /// Tells whether this source answers to name; FolioLinks uses it to find sources by range
        /// name.
        /// </summary>
        public abstract bool Found(string name);

        public override bool Equals(object obj)
        {
            SourceLinkDetailBase lid = obj as SourceLinkDetailBase;
            if (lid == null)
            {
                return false;
            }
            if (!this.MyId.Equals(lid.MyId))
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return  base.GetHashCode();
        }

        #region ICloneable Members

        public abstract object Clone();
        #endregion
    }

    [Serializable]
    public class SourceExcelLinkDetail : SourceLinkDetailBase, ICloneable
    {
        public string MyRangeName;
        public string MySheetName;
        public CellAddress MyTopLeftAddress;
        public CellAddress MyBottomRightAddress;
        public bool IsLocked;

        /// <summary>
        /// A range whose top-left and bottom-right corners are equal is a single cell; any other
        /// range is a table. FolioLinks uses this to choose formatting and to filter tables from
        /// narratives.
        /// </summary>
        [XmlIgnore]
        public bool IsTableLink { get { return !MyTopLeftAddress.Equals(MyBottomRightAddress); } }

        public SourceExcelLinkDetail() { }

        /// <summary>
        /// Keeps MyId, so a copy still matches the destinations that reference the original.
        /// </summary>
        public SourceExcelLinkDetail(SourceExcelLinkDetail copy)
        {
            MyId = copy.MyId;
            MyRangeName = copy.MyRangeName;
            MySheetName = copy.MySheetName;
            MyTopLeftAddress = copy.MyTopLeftAddress;
            MyBottomRightAddress = copy.MyBottomRightAddress;
            IsLocked = copy.IsLocked;
        }


        #region Object Overrides

        /// <summary>
        /// Compares range, sheet, corners and lock flag, then the id through the base class. Sheet
        /// names go through the static String.Equals, so two null sheet names count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SourceExcelLinkDetail eld = obj as SourceExcelLinkDetail;
            if (eld == null)
            {
                return false;
            }
            if (!this.MyRangeName.Equals(eld.MyRangeName))
            {
                return false;
            }
            if (!String.Equals(this.MySheetName, eld.MySheetName))
            {
                return false;
            }
            if (!this.MyTopLeftAddress.Equals(eld.MyTopLeftAddress))
            {
                return false;
            }
            if (!this.MyBottomRightAddress.Equals(eld.MyBottomRightAddress))
            {
                return false;
            }
            if (!this.IsLocked.Equals(eld.IsLocked))
            {
                return false;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override object Clone()
        {
            return new SourceExcelLinkDetail(this);
        }

        #endregion

        /// <summary>
        /// An ordinal, case-sensitive match on the range name.
        /// </summary>
        public override bool Found(string name)
        {
            return string.Equals(MyRangeName, name);
        }

    }
    #endregion
}
