using System;
using System.Drawing;
using System.Globalization;
using System.ServiceModel;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// RegionKey.
    /// </summary>
    [Serializable]
    [ServiceKnownType(typeof (CellAddress))]
    [ServiceKnownType(typeof (DetailBlockKey))]
    public class RegionKey : DataModel.ReviewersGuide.IRegionKey, ICloneable, IComparable
    {
        /// <summary>
        /// Gets or sets the sheet name.
        /// </summary>
        /// <value>The name of the sheet.</value>
        public string SheetName { get; set; }

        /// <summary>
        /// Gets or sets my cell address.
        /// </summary>
        /// <value>My cell address.</value>
        [XmlIgnore]
        public CellAddress MyCellAddress
        {
            // Returns the stored instance itself, while the setter stores a new CellAddress built
            // from the given row and column.
            get { return MyCellAddressWCF; }
            // The value is copied, so later changes to the caller's address object do not reach
            // this key.
            set { MyCellAddressWCF = new CellAddress(value.Row, value.Column); }
        }

        /// <summary>
        /// Gets or sets my block key.
        /// </summary>
        /// <value>My block key.</value>
        [XmlIgnore]
        public DataModel.ReviewersGuide.IBlockKey MyBlockKey
        {
            get { return MyBlockKeyWCF; }
            set
            {
                // A non-null key is rebuilt as a concrete DetailBlockKey, with its own
                // CellAddress, so the serialized MyBlockKeyWCF property always holds the concrete
                // type and never shares the caller's instance.
                if (value != null)
                {
                    MyBlockKeyWCF = new DetailBlockKey {
                        NoteblockId = value.NoteblockId,
                        DetailBlockId = value.DetailBlockId,
                        DetailCellAddress = new CellAddress(value.DetailCellAddress.Row, value.DetailCellAddress.Column),
                        SectionId = value.SectionId
                    };
                }
                else
                {
                    // This branch runs only when value is null, so the cast just stores null and
                    // clears the block key.
                    MyBlockKeyWCF = (DetailBlockKey) value;
                }
            }
        }

        /// <summary>
        /// Gets or sets my cell address WCF.
        /// </summary>
        /// <value>My cell address WCF.</value>
        public CellAddress MyCellAddressWCF { get; set; }

        /// <summary>
        /// Gets or sets my block key WCF.
        /// </summary>
        /// <value>My block key WCF.</value>
        public DetailBlockKey MyBlockKeyWCF { get; set; }

        private Point blockLocation = Point.Empty;

        /// <summary>
        /// Gets or sets the block location.
        /// </summary>
        /// <value>The block location.</value>
        public Point BlockLocation
        {
            get { return blockLocation; }
            set { blockLocation = value; }
        }

        /// <summary>
        /// Gets my region type.
        /// </summary>
        /// <value>My type of the region.</value>
        public DataModel.RegionType MyRegionType
        {
            get
            {
                // A non-empty cell address wins over a block key. A key holding both reports
                // Range, never Noteblock.
                if (!MyCellAddressWCF.IsEmpty)
                {
                    return DataModel.RegionType.Range;
                }

                // A block key counts only when it has a NoteblockId; a key with an empty
                // NoteblockId gives None.
                if ((MyBlockKeyWCF != null) && (!string.IsNullOrEmpty(MyBlockKeyWCF.NoteblockId)))
                {
                    return DataModel.RegionType.Noteblock;
                }

                return DataModel.RegionType.None;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this Region is a noteblock
        /// </summary>
        /// <value><c>true</c> if this instance is noteblock region; otherwise, <c>false</c>.</value>
        public bool IsNoteblockRegion
        {
            get { return MyRegionType == DataModel.RegionType.Noteblock; }
        }

        /// <summary>
        /// Gets a value indicating whether this Region is a Row Region.
        /// </summary>
        /// <value><c>true</c> if this instance is row region; otherwise, <c>false</c>.</value>
        public bool IsRow
        {
            get { return MyCellAddress.Row > 0 && MyCellAddress.Column == 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this Region is a column region.
        /// </summary>
        /// <value><c>true</c> if this instance is column; otherwise, <c>false</c>.</value>
        public bool IsColumn
        {
            get { return MyCellAddress.Row == 0 && MyCellAddress.Column > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cell.
        /// </summary>
        /// <value><c>true</c> if this instance is cell; otherwise, <c>false</c>.</value>
        public bool IsCell
        {
            get { return MyCellAddress.Row > 0 && MyCellAddress.Column > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is sheetOnly region.
        /// </summary>
        /// <value><c>true</c> if this instance is sheet only; otherwise, <c>false</c>.</value>
        public bool IsSheetOnly
        {
            // A sheet-only key has no block key and an empty cell address. Any block key, even one
            // without a NoteblockId, makes this false.
            get { return MyBlockKey == null ? MyCellAddress.IsEmpty : false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is value region, i.e. not a row, column, or sheet.
        /// </summary>
        /// <value><c>true</c> if this instance is value region; otherwise, <c>false</c>.</value>
        public bool IsValueRegion
        {
            get
            {
                // For noteblocks the test uses the detail address inside the block key, not
                // MyCellAddress.
                if (IsNoteblockRegion)
                {
                    // A noteblock region with an empty detail address counts as a value region.
                    if (MyBlockKey.DetailCellAddress.IsEmpty)
                    {
                        return true;
                    }

                    // Inside a noteblock only a detail address with both row and column above zero
                    // is a value. Detail rows and columns are not.
                    if (MyBlockKey.DetailCellAddress.Row > 0 && MyBlockKey.DetailCellAddress.Column > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (MyCellAddress.Row > 0 && MyCellAddress.Column > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the name of this region along with the row and column or cell address, if applicable.
        /// </summary>
        /// <returns>'Cell', 'Row', etc. The long name of the region type.</returns>
        public string GetLongRegionDescription()
        {
            return this.GetRegionDescription(true);
        }

        /// <summary>
        /// Returns the short name of this region.
        /// </summary>
        /// <returns>'Cell', 'Row', etc. The short name of the region type.</returns>
        public string GetRegionDescription()
        {
            return this.GetRegionDescription(false);
        }

        /// <summary>
        /// Returns the name of this region along with the row and column or cell address, if applicable.
        /// </summary>
        /// <param name="returnLongDesc"></param>
        /// <returns>'Cell', 'Row', etc. The long name of the region type if returnLongDesc is true.</returns>
        private string GetRegionDescription(bool returnLongDesc)
        {
            // Checks run from most to least specific: cell (row and column both above zero), then
            // row, then column. Anything else falls through to an empty string.
            if (MyRegionType == DataModel.RegionType.Range)
            {
                if (MyCellAddress.Row > 0 && MyCellAddress.Column > 0)
                {
                    // Long form is the localized label, a space, then row:column in invariant
                    // digits. For example, row 3 and column 7 give the Cell label followed by "
                    // 3:7".
                    return returnLongDesc ? (Resources.StringResourceUtility.GetString("Crossfire.Cell") + " " + MyCellAddress.Row.ToString(CultureInfo.InvariantCulture) + ":" + MyCellAddress.Column.ToString(CultureInfo.InvariantCulture)) : Resources.StringResourceUtility.GetString("Crossfire.Cell");
                }

                if (MyCellAddress.Row > 0)
                {
                    return returnLongDesc ? (Resources.StringResourceUtility.GetString("Crossfire.Row") + " " + MyCellAddress.Row.ToString(CultureInfo.InvariantCulture)) : Resources.StringResourceUtility.GetString("Crossfire.Row");
                }

                if (MyCellAddress.Column > 0)
                {
                    return returnLongDesc ? (Resources.StringResourceUtility.GetString("Crossfire.Column") + " " + MyCellAddress.Column.ToString(CultureInfo.InvariantCulture)) : Resources.StringResourceUtility.GetString("Crossfire.Column");
                }
            }
            else if (MyRegionType == DataModel.RegionType.Noteblock)
            {
                // A noteblock without a DetailBlockId is described as the whole noteblock. This
                // text and Paragraph are the same in the long and short forms.
                if (string.IsNullOrEmpty(MyBlockKey.DetailBlockId))
                {
                    return Resources.StringResourceUtility.GetString("Crossfire.Noteblock");
                }

                // A detail block with an empty detail address is a paragraph.
                if (MyBlockKey.DetailCellAddress.IsEmpty)
                {
                    return Resources.StringResourceUtility.GetString("Crossfire.Paragraph");
                }

                if (MyBlockKey.DetailCellAddress.Row > 0 && MyBlockKey.DetailCellAddress.Column > 0)
                {
                    return returnLongDesc ? (Resources.StringResourceUtility.GetString("Crossfire.Cell") + " " + MyBlockKey.DetailCellAddress.Row.ToString(CultureInfo.InvariantCulture) + ":" + MyBlockKey.DetailCellAddress.Column.ToString(CultureInfo.InvariantCulture)) : Resources.StringResourceUtility.GetString("Crossfire.Cell");
                }

                if (MyBlockKey.DetailCellAddress.Row > 0)
                {
                    return returnLongDesc ? (Resources.StringResourceUtility.GetString("Crossfire.Row") + " " + MyBlockKey.DetailCellAddress.Row.ToString(CultureInfo.InvariantCulture)) : Resources.StringResourceUtility.GetString("Crossfire.Row");
                }

                if (MyBlockKey.DetailCellAddress.Column > 0)
                {
                    return returnLongDesc ? (Resources.StringResourceUtility.GetString("Crossfire.Column") + " " + MyBlockKey.DetailCellAddress.Column.ToString(CultureInfo.InvariantCulture)) : Resources.StringResourceUtility.GetString("Crossfire.Column");
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionKey"/> class.
        /// </summary>
        public RegionKey()
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RegionKey"/> class.
        /// </summary>
        /// <param name="ca">Cell address.</param>
        public RegionKey(CellAddress ca)
        {
            MyCellAddress = ca;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionKey"/> class.
        /// </summary>
        /// <param name="ca">The cell address.</param>
        /// <param name="sheet">The sheet.</param>
        public RegionKey(CellAddress ca, string sheet)
        {
            MyCellAddress = ca;
            SheetName = sheet;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionKey"/> class.
        /// </summary>
        /// <param name="blockKey">The block key.</param>
        public RegionKey(DataModel.ReviewersGuide.IBlockKey blockKey)
        {
            MyBlockKey = blockKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionKey"/> class.
        /// </summary>
        /// <param name="blockKey">The block key.</param>
        /// <param name="sheet">The sheet.</param>
        public RegionKey(DataModel.ReviewersGuide.IBlockKey blockKey, string sheet)
        {
            MyBlockKey = blockKey;
            SheetName = sheet;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionKey"/> class.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public RegionKey(RegionKey copy)
        {
            if (copy != null)
            {
                // Copies the address and block key into new objects, so the copy shares neither
                // with the source. BlockLocation is not copied and starts as Point.Empty.
                MyCellAddress = new CellAddress(copy.MyCellAddress.Row, copy.MyCellAddress.Column);
                SheetName = copy.SheetName;
                if (copy.MyBlockKey != null)
                {
                    MyBlockKey = new DetailBlockKey(copy.MyBlockKey);
                }
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A deep clone of this instance.</returns>
        public object Clone()
        {
            // Clone relies on the copy constructor, so BlockLocation is reset in the clone.
            return new RegionKey(this);
        }
        
        /// <summary>
        /// Equalses the specified obj.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>True if the objects are equal and false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var comparisonObject = obj as RegionKey;
            if (comparisonObject == null)
            {
                return false;
            }

            // Compares names ordinally and case-sensitively. Two null sheet names are equal.
            if (!string.Equals(SheetName, comparisonObject.SheetName))
            {
                return false;
            }

            if (!MyCellAddress.Equals(comparisonObject.MyCellAddress))
            {
                return false;
            }

            // Two keys without block keys are equal once sheet and address match. BlockLocation
            // never takes part in equality, unlike in CompareTo.
            if (MyBlockKey == null && comparisonObject.MyBlockKey == null)
            {
                return true;
            }

            if (MyBlockKey == null || comparisonObject.MyBlockKey == null)
            {
                return false;
            }

            return MyBlockKey.Equals(comparisonObject.MyBlockKey);

        }
        
        /// <summary> 
        /// Converts the value of this instance to a string.
        /// </summary> 
        /// <returns>The cell address if there is one, otherwise the block key, otherwise an empty string.</returns>
        public override string ToString()
        {
            // An address takes precedence over a block key, matching the order used in
            // MyRegionType.
            if (!MyCellAddress.IsEmpty)
            {
                return MyCellAddress.ToString();
            }

            if (MyBlockKey != null)
            {
                return MyBlockKey.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The hash is built from the sheet name and ToString. For example, sheet "S1" with an
            // address hashes the text "S1:" followed by the address text. BlockLocation is left
            // out, as it is in Equals.
            return string.Format("{0}:{1}", SheetName, ToString()).GetHashCode();
        }
        
        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance 
        /// precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. </returns>
        public int CompareTo(object obj)
        {
            var value = obj as RegionKey;
            if (value == null)
            {
                // A non-RegionKey or null argument sorts before this instance.
                return 1;
            }

            // Sheet names compare with the current culture, and a null name sorts before any other
            // name.
            int result = string.Compare(SheetName, value.SheetName);
            if (result != 0)
            {
                return result;
            }

            result = MyCellAddress.CompareTo(value.MyCellAddress);
            if (result != 0)
            {
                return result;
            }

            // Ordering runs through sheet, address, block key and BlockLocation, each step used
            // only to break a tie in the one before.
            if (MyBlockKey == null && value.MyBlockKey == null)
            {
                return 0;
            }

            // A key with a block key sorts after a key without one.
            if (value.MyBlockKey == null)
            {
                return 1;
            }

            if (MyBlockKey == null)
            {
                return -1;
            }

            // Both block keys are cast to DetailBlockKey. The MyBlockKey setter always stores that
            // type, so the casts hold.
            result = ((DetailBlockKey) MyBlockKey).CompareTo((DetailBlockKey) value.MyBlockKey);
            if (result != 0)
            {
                return result;
            }

            // Point.Empty marks an unset location, and an unset location sorts before any set one.
            if (BlockLocation == Point.Empty && value.BlockLocation == Point.Empty)
            {
                return 0;
            }

            if (value.BlockLocation == Point.Empty)
            {
                return 1;
            }

            if (BlockLocation == Point.Empty)
            {
                return -1;
            }

            // Y is compared before X, so locations order by row and then column. For example,
            // (X=9, Y=1) precedes (X=0, Y=2).
            result = BlockLocation.Y.CompareTo(value.BlockLocation.Y);
            if (result != 0)
            {
                return result;
            }

            result = BlockLocation.X.CompareTo(value.BlockLocation.X);
            if (result != 0)
            {
                return result;
            }

            return 0;
        }
    }
}
