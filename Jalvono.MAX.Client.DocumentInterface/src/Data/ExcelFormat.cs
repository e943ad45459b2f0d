using System;
using System.Collections;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Holds a cell's colour together with the original formats of its range, keyed by cell
    /// address, so they can be compared and deep-copied.
    /// </summary>
    [Serializable]
    public class ExcelFormat : DesignDisplayBase, ICloneable
    {
        private int colorIndex;
        private int color;
        private Hashtable rangeOriginalFormats;

        public ExcelFormat()
        {
        }

        public ExcelFormat(ExcelFormat copy)
            : base(copy)
        {
            // ColorIndex is not copied, so a clone has index 0.
            Color = copy.Color;

            if (copy.rangeOriginalFormats != null)
            {
                rangeOriginalFormats = new Hashtable(copy.rangeOriginalFormats.Count);

                IDictionaryEnumerator enumerator = copy.rangeOriginalFormats.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Keys and values are both deep-copied, so editing the clone's table leaves
                    // the source untouched. Every value has to be an ExcelFormat, or the call on a
                    // null result throws.
                    rangeOriginalFormats[((CellAddress) enumerator.Key).DeepClone()] = (enumerator.Value as ExcelFormat).Clone();
                }
            }
        }

        public ExcelFormat(CellAddress cellAddr)
            : base(cellAddr)
        {
        }

        /// <summary>
        /// Accessor ColorIndex
        /// <para>
        /// Excel 16 color index: With Excel 2003 and earlier you could specify
        /// 56 different colors, which are in fact still available in Excel 2007.
        /// Microsoft has added a palette of 72 colors to Excel 2007 to allow for
        /// the importing of 'RGB' colors from charts created in 2007 which otherwise
        /// convert to incorrect colors.
        /// </para>
        /// </summary>
        public int ColorIndex
        {
            get { return colorIndex;}
            set 
            { 
                colorIndex = value;
            }
        }
        /// <summary>
        /// Accessor Color
        /// </summary>
        public int Color
        {
            get { return color;}
            set 
            {
                color = value;
            }
        }

        public Hashtable RangeOriginalFormats
        {
            get { return rangeOriginalFormats; }
            set { rangeOriginalFormats = value; }
        }

        /// <summary>
        /// Checks if the given object is equal to this object.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>true if the given object is equal to this object.</returns>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            ExcelFormat casteObj = obj as ExcelFormat;

            if (casteObj == null)
                return false;

            // Equality compares Color and the original formats but not ColorIndex.
            if (Color.CompareTo(casteObj.Color) != 0)
                return false;

            if (!Utilities.CheckEquals(rangeOriginalFormats, casteObj.rangeOriginalFormats))
                return false;

            return true;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region ICloneable Members

        public object Clone()
        {
            return new ExcelFormat(this);
        }

        #endregion
    }
}
