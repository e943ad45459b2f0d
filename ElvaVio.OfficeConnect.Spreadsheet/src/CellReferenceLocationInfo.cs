using System;
using System.Diagnostics;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// A persisted reference to a row, column or cell, kept by an <see cref="ICellReferenceInfoDataSource"/>
    /// under a <see cref="Key"/> so that it follows the cell when rows and columns move.
    /// A Key of 0 marks a reference that is not persisted.
    /// </summary>
    [DebuggerDisplay("CellReference:{Key} -> {CellLocationInfo.CellAddress}")]
    public class CellReferenceLocationInfo : LocationInfo
    {
        public override LocationInfoIdentity Identity
        {
            get { return CellReferenceLocationInfoIdentity; }
        }

        /// <summary>
        /// The identity of the row, column or cell referred to.
        /// </summary>
        public override LocationInfoIdentity TargetIdentity
        {
            get { return CellLocationInfo.Identity; }
        }

        /// <summary>
        /// The category of the row, column or cell referred to.
        /// </summary>
        public override LocationCategory Category
        {
            get { return CellLocationInfo.Category; }
        }

        /// <summary>
        /// The key of the persisted reference; 0 when not persisted.
        /// </summary>
        public int Key { get; }

        /// <summary>
        /// The row, column or cell referred to.
        /// </summary>
        public CellLocationInfo CellLocationInfo { get; }

        public CellReferenceLocationInfo(CellLocationInfo cellLocationInfo) : this(0, cellLocationInfo)
        {
        }

        public CellReferenceLocationInfo(int key, CellLocationInfo cellLocationInfo)
        {
            Key = key;
            CellLocationInfo = cellLocationInfo ?? throw new ArgumentNullException(nameof(cellLocationInfo));
        }

        /// <summary>
        /// Copies <paramref name="other"/>; the referred location info is shared, as it is not changed.
        /// </summary>
        public CellReferenceLocationInfo(CellReferenceLocationInfo other)
            : this((other ?? throw new ArgumentNullException(nameof(other))).Key, other.CellLocationInfo)
        {
        }
    }
}
