/*
 * Abstract base for folio objects built on Nugget. Each constructor only forwards to the matching
 * Nugget constructor. The class adds folio-level state: a change flag, report criteria, a filter
 * switch and folio properties. Subclasses must supply the design sheet lookup by sheet key and the
 * folio result data. MyNuggetKey and MyHeaderInfo read and write the inherited nugget info and
 * keep no storage of their own.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Common.DataModel.Tagging;

namespace Jalvono.MAX.Common.Data.Folio
{
    [Serializable]
    public abstract class BaseFolio : Nugget, IFolio
    {
        #region Data Members
        
        /// <summary>
        /// Only FolioChanged reads or writes this flag, and nothing in this class sets it by
        /// itself, so callers must raise and clear it.
        /// </summary>
        private bool folioChanged;

        #endregion
        public BaseFolio(string name, byte aauId) : base(name, aauId)
        { 
        }

        public BaseFolio(string name, byte aauId, ushort categoryId) : base(name, aauId, categoryId)
        {
        }

        public BaseFolio(NuggetKey key) : base(key)
        {
        }

        public BaseFolio(NuggetInfo info) : base(info)
        {
        }

        public BaseFolio() : base()
        {
        }

        public BaseFolio(Nugget a) : base(a)
        {
        }

        [XmlIgnore]
        public bool FolioChanged
        {
            get { return folioChanged; }
            set { folioChanged = value; }
        }

        [XmlIgnore]
        public NuggetKey MyNuggetKey
        {
            get { return Info.Key; }
        }

        [XmlIgnore()]
        public virtual ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Unlike the properties around it, this one has no XmlIgnore, so XML serialization writes
        /// and reads it.
        /// </summary>
        public bool AreFiltersEnabled { get; set; }

        //DO NOT CHANGE THIS TO A BASE CLASS AUTO PROPERTY
        protected FolioProperties folioProperties = new FolioProperties();
        /// <summary>
        /// The backing field starts as a new FolioProperties, but the setter accepts any value,
        /// including null.
        /// </summary>
        [XmlIgnore]
        public virtual FolioProperties MyFolioProperties
        {
            get { return folioProperties; }
            set { folioProperties = value; }
        }

        /// <summary>
        /// Looks for design sheet with the specified guid
        /// </summary>
        /// <param name="sheetKey"></param>
        /// <param name="designSheet"></param>
        /// <returns></returns>
        public abstract bool TryGetDesignSheet(Guid sheetKey, out BaseDesignSheetInfo designSheet);

        [XmlIgnore]
        public abstract FolioResult FolioResultData { get; set; }

        [XmlIgnore]
        public LibraryHeaderBase MyHeaderInfo
        {
            get { return MyNuggetInfo; }
            // Because of the 'as' cast, a header that is not a NuggetInfo is stored as null
            // instead of throwing.
            set { MyNuggetInfo = value as NuggetInfo; }
        }
    }
}
