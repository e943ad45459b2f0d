/*
 * Identifies a block location by four parts: noteblock id, detail block id, cell address and
 * section id. It gives that location value semantics. Equals, ==, != and GetHashCode all work on
 * the same four fields, so two separately built keys with the same parts match as dictionary keys.
 * CompareTo orders by noteblock id, then detail block id, then cell address. The copy and
 * IBlockKey constructors take over all four parts, and Clone goes through the copy constructor.
 */
using ElvaVio.OfficeConnect.Common;
using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class DetailBlockKey : ICloneable, IComparable<DetailBlockKey>, IBlockKey
    {
        /// <summary>
        /// A key to Noteblock
        /// </summary>
        public string NoteblockId
        {
            get { return noteblockId; }
            set { noteblockId = value; }
        }
        /// <summary>
        /// Starts as an empty string rather than null. The setter still accepts null, and Equals,
        /// GetHashCode and CompareTo each cope with a null id.
        /// </summary>
        private string noteblockId = string.Empty;

        /// <summary>
        /// A key to Detailblock
        /// </summary>
        public string DetailBlockId
        {
            get { return detailBlockId; }
            set { detailBlockId = value; }
        }
        private string detailBlockId = string.Empty;

        /// <summary>
        /// A key to the cell of where markup is found (less the worksheetname)
        /// </summary>
        public CellAddress DetailCellAddress
        {
            get { return detailCellAddress; }
            set { detailCellAddress = value; }
        }
        private CellAddress detailCellAddress = CellAddress.Empty;

        /// <summary>
        /// A key to the section
        /// </summary>
        public string SectionId
        {
            get { return sectionId; }
            set { sectionId = value; }
        }
        private string sectionId = string.Empty;

        /// <summary>
        /// DetailBlockKey constructor
        /// </summary>
        public DetailBlockKey()
        {

        }

        /// <summary>
        /// DetailBlockKey copy constructor
        /// </summary>
        /// <param name="copy"></param>
        public DetailBlockKey(DetailBlockKey copy)
        {
            noteblockId = copy.noteblockId;
            detailBlockId = copy.detailBlockId;
            detailCellAddress = copy.detailCellAddress;
            SectionId = copy.sectionId;
        }

        /// <summary>
        /// DetailBlockKey source constructor
        /// </summary>
        /// <param name="ikey">source block key</param>
        public DetailBlockKey(IBlockKey ikey)
        {
            noteblockId = ikey.NoteblockId;
            detailBlockId = ikey.DetailBlockId;
            DetailCellAddress = ikey.DetailCellAddress;
            SectionId = ikey.SectionId;
        }

        /// <summary>
        /// create a clone
        /// </summary>
        /// <returns>copy</returns>
        public object Clone()
        {
            // The clone has the same four parts, so it Equals the original and has the same hash.
            return new DetailBlockKey(this);
        }

        /// <summary>
        /// Are the two DetailBlockKeys equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            DetailBlockKey dbk = obj as DetailBlockKey;
            // Casting to object makes this a reference check, so the overloaded == below is not
            // called back into.
            if ((object)dbk == null)
            {
                return false;
            }
            // All four parts must match. String == compares by value and treats two nulls as
            // equal.
            return noteblockId == dbk.noteblockId && detailBlockId == dbk.detailBlockId && detailCellAddress == dbk.detailCellAddress && sectionId == dbk.sectionId;
        }

        /// <summary>
        /// == construct
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(DetailBlockKey a, DetailBlockKey b)
        {
            // Exactly one side null gives false. The object casts keep these checks from
            // re-entering this operator.
            if ((object)a == null && (object)b != null)
            {
                return false;
            }
            if ((object)b == null && (object)a != null)
            {
                return false;
            }
            // The same reference, including both null, gives true before a.Equals is reached, so a
            // null a is never dereferenced here.
            if ((object)a == (object)b)
            {
                return true;
            }
            return a.Equals(b);
        }

        /// <summary>
        /// != construct
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(DetailBlockKey a, DetailBlockKey b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Generate a HashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XORs the four part hashes, with null ids falling back to the fixed values 1, 2 and
            // 5. Equal keys always hash alike, since Equals uses the same parts. XOR ignores
            // order: noteblock "A" with block "B" hashes the same as noteblock "B" with block "A",
            // though the two keys are not equal.
            return (noteblockId == null ? 1 : noteblockId.GetHashCode()) ^
                (detailBlockId == null ? 2 : detailBlockId.GetHashCode()) ^
                detailCellAddress.GetHashCode() ^
                (sectionId == null ? 5 : sectionId.GetHashCode());
        }

        /// <summary>
        /// Display the DetailBlockKey
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Joins the parts with colons. For example, noteblock "N1", block "D2" and section
            // "S3" give "N1:D2:" followed by the cell text, then ":S3".
            return string.Format("{0}:{1}:{2}:{3}", noteblockId, detailBlockId, detailCellAddress.ToString(), SectionId);
        }

        #region IComparable<DetailBlockKey> Members

        /// <summary>
        /// Compare these two keys
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(DetailBlockKey other)
        {
            // string.Compare uses the current culture and sorts null before any string.
            int result = string.Compare(noteblockId, other.noteblockId);
            if (result != 0)
            {
                return result;
            }

            result = string.Compare(detailBlockId, other.detailBlockId);
            if (result != 0)
            {
                return result;
            }
            // Section id is never compared. Keys that differ only in section therefore sort as 0
            // while Equals reports them unequal.
            return detailCellAddress.CompareTo(other.detailCellAddress);
        }

        #endregion
        /// <summary>
        /// The explicit IBlockKey members forward to the public properties, so both views read and
        /// write the same fields.
        /// </summary>
        string IBlockKey.NoteblockId
        {
            get
            {
                return NoteblockId;
            }
            set
            {
                NoteblockId = value;
            }
        }
        string IBlockKey.DetailBlockId
        {
            get
            {
                return DetailBlockId;
            }
            set
            {
                DetailBlockId = value;
            }
        }
        CellAddress IBlockKey.DetailCellAddress
        {
            get
            {
                return DetailCellAddress;
            }
            set
            {
                // Unlike the public setter, this stores a new CellAddress built from the value's
                // Row and Column rather than the value passed in.
                DetailCellAddress = new CellAddress(value.Row, value.Column);
            }
        }
        string IBlockKey.SectionId
        {
            get
            {
                return SectionId;
            }
            set
            {
                SectionId = value;
            }
        }
    }
}
