using System;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Items are ordered and found by cell address alone, but equality also compares the data type.
    /// </summary>
    [Serializable]
    public class DesignDisplayBase : IComparable<DesignDisplayBase>, IComparable
    {
        private CellAddress myCellAddress = CellAddress.Empty;
        private DataType myDataType = DataType.None;

        public DesignDisplayBase()
        {
        }

        public DesignDisplayBase(DesignDisplayBase copy)
        {
            // The address is copied by reference; whether that shares state depends on what
            // CellAddress is.
            myCellAddress = copy.myCellAddress;
            myDataType = copy.myDataType;
        }

        public DesignDisplayBase(CellAddress rangeNameCell)
        {
            myCellAddress = rangeNameCell;
        }

        public CellAddress MyCellAddress { get { return myCellAddress; } }

        public DataType MyDataType
        {
            get { return myDataType; }
            set { myDataType = value; }
        }

        #region Equal

        /// <summary>
        /// Determines whether the specified <paramref name="obj">Object</paramref> is equal to the
        /// current <see cref="DesignDisplayBase"/> object.
        /// </summary>
        /// <param name="obj">Other <see cref="Object"/>.</param>
        /// <returns>True if the specified <paramref name="obj">Object</paramref> is equal to the
        /// current <see cref="DesignDisplayBase"/> object.</returns>
        public override bool Equals(object obj)
        {
            // An object of another type, or null, is never equal.
            DesignDisplayBase castedObj = obj as DesignDisplayBase;
            if (castedObj == null)
                return false;

            if (!myCellAddress.Equals(castedObj.myCellAddress))
                return false;
            if (myDataType != castedObj.myDataType)
                return false;

            //have our own logic.
            return true;
        }

        /// <summary>
        /// The hash code is taken from the cell address, so two items that are equal share it.
        /// </summary>
        public override int GetHashCode()
        {
            return myCellAddress.GetHashCode();
        }

        #endregion Equal

        #region Comparable

        /// <summary>
        /// Only the address takes part, so two items at the same cell with different data types
        /// compare as the same position.
        /// </summary>
        public int CompareTo(DesignDisplayBase other)
        {
            return myCellAddress.CompareTo(other.myCellAddress);
        }

        public int CompareTo(object obj)
        {
            DesignDisplayBase objCast = (DesignDisplayBase) obj;
            return CompareTo(objCast);
        }

        #endregion Comparable

        #region Characteristics

        /// <summary>
        /// Gaps in the numbering keep the stored numbers fixed; the values are serialized, so none
        /// should be renumbered.
        /// </summary>
        public enum DataType
        {
            MetaData,
            Label,
            Value,
            LabelSuppression = 4,
            None = 7,
            FootNoteLink = 11,
            TaggingMetaData = 12,
            Review = 13,
            CalendarNugget = 14,
            Memo = 15
        }

        public bool IsLabel()
        {
            return myDataType == DataType.Label;
        }

        public bool IsMetaData()
        {
            return myDataType == DataType.MetaData;
        }

        public bool IsValue()
        {
            return myDataType == DataType.Value;
        }

        public bool IsFootnote()
        {
            return myDataType == DataType.FootNoteLink;
        }

        public bool IsTaggingMetaData()
        {
            return MyDataType == DataType.TaggingMetaData;
        }

        public bool IsReview()
        {
            return MyDataType == DataType.Review;
        }

        #endregion Characteristics
    }
}
