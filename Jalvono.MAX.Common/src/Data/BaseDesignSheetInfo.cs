/*
 * Holds the settings every design sheet shares and exposes them through IReportSheet: identity
 * key, saved name, node id, criteria, hidden rows and columns, label column and query timestamp.
 * Subclasses supply nugget storage and lookup through the abstract members, and ReportParts simply
 * returns their Nuggets. The copy constructor keeps the same SheetKey, so a copy and its source
 * have the same identity. Equals compares the copied fields one by one, but not Criteria.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Location = ElvaVio.OfficeConnect.Locations.Location;
namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public abstract class BaseDesignSheetInfo : IReportSheet
    {
        /// <summary>
        /// Each new instance gets a fresh Guid unless it is set or copied. Key and SheetKey both
        /// read it, and DesignSheetInfo.CompareTo orders sheets by it.
        /// </summary>
        protected Guid sheetKey = Guid.NewGuid();
        protected string savedName = String.Empty;
        /// <summary>
        /// -1 matches the DefaultValue(-1) on NodeId, so XmlSerializer leaves the element out while
        /// it is unset.
        /// </summary>
        protected int nodeId = -1;
        /// <summary>
        /// Null and an empty array both mean nothing to hide; HasRowsOrColumnsToHide treats them
        /// the same.
        /// </summary>
        protected int[] rowsToHide;
        protected int[] colsToHide;
        protected int nodeLabelColumn = -1;

        /// <summary>
        /// Starts at DateTime.MinValue until it is set. Like the other fields, it is copied and
        /// compared.
        /// </summary>
        private DateTime queryDataTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Key, Name and ReportParts are IReportSheet views over SheetKey, SavedName and Nuggets.
        /// XmlIgnore stops the first two from being written twice.
        /// </summary>
        [XmlIgnore]
        public Guid Key
        {
            get { return SheetKey; }
        }

        [XmlIgnore]
        public string Name
        {
            get { return SavedName; }
            set { SavedName = value; }
        }

        [XmlIgnore]
        public IEnumerable<IReportPart> ReportParts
        {
            // In DesignSheetInfo this yields cell, then row, then column nuggets, and leaves out
            // the sheet-level nugget.
            get { return Nuggets; }
        }

        public abstract void ClearParts();
        public abstract void AddPart(IReportPart reportPart);
        public abstract IEnumerable<NuggetFolioCache> GetSortedNuggets();
        public abstract int GetFirstRowWithMetaData();
        public abstract bool TryGetNFC(IRegionKey key, out NuggetFolioCache nfc);
        public abstract NuggetFolioCache GetNugget(Location location);
        public abstract NuggetFolioCache GetCellNugget(CellAddress cell);
        public abstract NuggetFolioCache GetRowNugget(int row);
        public abstract NuggetFolioCache GetColumnNugget(int column);
        public abstract IEnumerable<NuggetFolioCache> Nuggets { get; }
        public abstract bool DeleteNugget(NuggetFolioCache nugget);

        public Guid SheetKey
        {
            get { return sheetKey; }
            set { sheetKey = value; }
        }

        public string SavedName
        {
            get { return savedName; }
            set { savedName = value; }
        }

        [DefaultValue(-1)]
        public int NodeId
        {
            get { return nodeId; }
            set { nodeId = value; }
        }

        [XmlElement("criteria")]
        public ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Null until DesignSheetInfo.BuildAdditionalPropertiesCellAddressList fills it. Because it
        /// is protected, XmlSerializer does not write it.
        /// </summary>
        protected IEnumerable<CellAddress> SuppressRoundingCellAddresses { get; set; }

        public int[] RowsToHide
        {
            get { return rowsToHide; }
            set { rowsToHide = value; }
        }

        public int[] ColsToHide
        {
            get { return colsToHide; }
            set { colsToHide = value; }
        }

        /// <summary>
        /// True when either array is non-null and has at least one element.
        /// </summary>
        public bool HasRowsOrColumnsToHide
        {
            get
            {
                if ((rowsToHide != null) && (rowsToHide.Length > 0))
                    return true;

                if ((colsToHide != null) && (colsToHide.Length > 0))
                    return true;

                return false;
            }
        }

        public int NodeLabelColumn
        {
            get { return nodeLabelColumn; }
            set { nodeLabelColumn = value; }
        }

        public DateTime QueryDataTimeStamp
        {
            get { return queryDataTimeStamp; }
            set { queryDataTimeStamp = value; }
        }

        protected BaseDesignSheetInfo()
        {
        }

        protected BaseDesignSheetInfo(BaseDesignSheetInfo copy)
            : this()
        {
            savedName = copy.savedName;
            sheetKey = copy.sheetKey;
            nodeId = copy.nodeId;
            Criteria = copy.Criteria != null ? (ReportCriteria)copy.Criteria.DeepClone() : null;
            // ToArray takes a snapshot, so later changes to the source's set do not reach the
            // copy.
            SuppressRoundingCellAddresses = copy.SuppressRoundingCellAddresses != null ? copy.SuppressRoundingCellAddresses.ToArray() : null;
            rowsToHide = Utilities.CloneArray(copy.rowsToHide, typeof (int)) as int[];
            colsToHide = Utilities.CloneArray(copy.colsToHide, typeof (int)) as int[];
            nodeLabelColumn = copy.nodeLabelColumn;
            queryDataTimeStamp = copy.queryDataTimeStamp;
        }

        /// <summary>
        /// Compares only the base fields and never checks the concrete type; DesignSheetInfo.Equals
        /// adds its own fields on top.
        /// </summary>
        public override bool Equals(object obj)
        {
            var copy = obj as BaseDesignSheetInfo;
            if (copy == null)
                return false;

            if (!Utilities.CheckEquals(sheetKey, copy.sheetKey))
                return false;
            if (!Utilities.CheckEquals(savedName, copy.savedName))
                return false;
            if (!Utilities.CheckEquals(nodeId, copy.nodeId))
                return false;
            if (!Utilities.CheckEquals(SuppressRoundingCellAddresses, copy.SuppressRoundingCellAddresses))
                return false;
            if (!Utilities.CheckEquals(rowsToHide, copy.rowsToHide))
                return false;
            if (!Utilities.CheckEquals(colsToHide, copy.colsToHide))
                return false;
            if (nodeLabelColumn != copy.nodeLabelColumn)
                return false;
            if (queryDataTimeStamp != copy.queryDataTimeStamp)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns false while the set has not been built. Otherwise Contains matches by
        /// CellAddress equality.
        /// </summary>
        public bool SuppressRoundingForLocation(CellAddress cellAddress)
        {
            if (SuppressRoundingCellAddresses == null)
                return false;
            
            return SuppressRoundingCellAddresses.Contains(cellAddress);
        }

        #region Serialization Bug Fix
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
        #endregion
    }
}
