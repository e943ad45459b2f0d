using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace Jalvono.MAX.Common.DataModel.Tagging
{
    /// <summary>
    /// Tagging Event Arguements for the DetailsLoaded event.
    /// </summary>
    public class DetailsLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="detailType"></param>
        public DetailsLoadedEventArgs(DetailType detailType)
        {
            // Only the detail type is carried; handlers learn which detail finished loading but
            // get no data with it.
            this.DetailType = detailType;
        }

        /// <summary>
        /// Detail Type of the detail the was loaded
        /// </summary>
        public DetailType DetailType { get; set; }
    }

    /// <summary>
    /// Tagging Event Arguements for Inserting Rows.
    /// </summary>
    public class InsertRangeArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <param name="insertAfter"></param>
        /// <param name="sheetInfo"></param>
        public InsertRangeArgs(string tableId, int index, int count, bool insertAfter, SheetInfo sheetInfo)
        {
            // Index is where the insert was asked for, before any shift; with InsertedAfter the
            // new rows start just past it, otherwise at it.
            this.TableId = tableId;
            this.Index = index;
            this.Count = count;
            // Stored as InsertedAfter while the parameter is insertAfter; both mean the rows
            // follow Index.
            this.InsertedAfter = insertAfter;
            // SheetInfo has a private setter, so the constructor is the only place it is set.
            this.SheetInfo = sheetInfo;
        }

        /// <summary>
        /// Tagging Blockid the event ocurred on
        /// </summary>
        public string TableId { get; set; }

        /// <summary>
        /// Original Index the range was inserted at
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Count of new rows inserted
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// The rows were inserted after the index parameter, otherwise inserted before index parameter
        /// </summary>
        public bool InsertedAfter { get; set; }

        /// <summary>
        /// Sheetinfo, where the event occurred
        /// </summary>
        public SheetInfo SheetInfo { get; private set; }
    }

    /// <summary>
    /// Delete Range Event Arguments for Deleting Rows.
    /// </summary>
    public class DeleteRangeArgs : EventArgs
    {
        /// <summary>
        /// Tagging Blockid the event ocurred on.
        /// </summary>
        public string TableId { get; set; }
        /// <summary>
        /// Index where the rows are being deleted.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Number of rows to be deleted.
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Deleting User
        /// </summary>
        public string DeletingUser { get; set; }
        /// <summary>
        /// noteblock name
        /// </summary>
        public string NoteblockId { get; set; }
        /// <summary>
        /// section name
        /// </summary>
        public string SectionName { get; set; }
        /// <summary>
        /// Section identifier
        /// </summary>
        public string SectionId { get; set; }
        /// <summary>
        /// Sheetinfo, where the event occurred.
        /// </summary>
        public SheetInfo SheetInfo { get; private set; }

        /// <summary>
        /// Delete Start Index.
        /// </summary>
        public int DeleteStartIndex { get; set; }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <param name="deletingUser"></param>
        /// <param name="noteBlockId"></param>
        /// <param name="sectionName"></param>
        /// <param name="sectionId"></param>
        /// <param name="sheetInfo"></param>
        /// <param name="deleteStartIndex"></param>
        public DeleteRangeArgs(string tableId, int index, int count, string deletingUser, string noteBlockId, string sectionName, string sectionId, int deleteStartIndex, SheetInfo sheetInfo)
        {
            // Both Index and DeleteStartIndex are carried; they are separate values and may
            // differ, so handlers should not treat one as the other.
            this.TableId = tableId;
            this.Index = index;
            this.Count = count;
            this.DeletingUser = deletingUser;
            this.NoteblockId = noteBlockId;
            this.SectionName = sectionName;
            this.SectionId = sectionId;
            this.DeleteStartIndex = deleteStartIndex;
            this.SheetInfo = sheetInfo;
        }
    }

    /// <summary>
    /// Tagging Event Arguments for Inserting Rows, Columns and Cells.
    /// </summary>
    public class InsertCellArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="address"></param>
        /// <param name="count"></param>
        /// <param name="insertAfter"></param>
        /// <param name="shiftDown"></param>
        /// <param name="sheetInfo"></param>
        public InsertCellArgs(string tableId, CellAddress address, int count, bool insertAfter, bool shiftDown, SheetInfo sheetInfo)
        {
            // ShiftDown and InsertAfter are independent flags; together they say which way the
            // existing cells move and on which side of CellAddress the new ones go.
            this.TableId = tableId;
            this.CellAddress = address;
            this.Count = count;
            this.InsertAfter = insertAfter;
            this.ShiftDown = shiftDown;
            this.SheetInfo = sheetInfo;
        }

        /// <summary>
        /// Tagging Blockid the event ocurred on.
        /// </summary>
        public string TableId { get; set; }
        /// <summary>
        /// Cell Address where the event ocurred.
        /// </summary>
        public CellAddress CellAddress { get; set; }
        /// <summary>
        /// The shift down parameter for the cell insert event.
        /// </summary>
        public bool ShiftDown { get; set; }
        /// <summary>
        /// Indicates if the cell is inserted before or after.
        /// </summary>
        public bool InsertAfter { get; set; }
        /// <summary>
        /// Sheetinfo, where the event occurred.
        /// </summary>
        public SheetInfo SheetInfo { get; private set; }

        /// <summary>
        /// Count of new cells inserted.
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Tagging Event Arguments for Deleting Cells.
    /// </summary>
    public class DeleteCellArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="address"></param>
        /// <param name="count"></param>
        /// <param name="shiftUp"></param>
        /// <param name="sheetInfo"></param>
        public DeleteCellArgs(string tableId, CellAddress address, int count, bool shiftUp, SheetInfo sheetInfo)
        {
            // ShiftUp tells handlers whether the cells below move up to fill the gap; Count is the
            // number of cells removed from CellAddress.
            this.TableId = tableId;
            this.CellAddress = address;
            this.Count = count;
            this.ShiftUp = shiftUp;
            this.SheetInfo = sheetInfo;
        }

        /// <summary>
        /// Tagging Blockid the event ocurred on.
        /// </summary>
        public string TableId { get; set; }
        /// <summary>
        /// Cell Address where the event ocurred.
        /// </summary>
        public CellAddress CellAddress { get; set; }
        /// <summary>
        /// The shift up parameter for the cell delete event.
        /// </summary>
        public bool ShiftUp { get; set; }
        /// <summary>
        /// Sheetinfo, where the event occurred.
        /// </summary>
        public SheetInfo SheetInfo { get; private set; }

        /// <summary>
        /// Count of new cells removed.
        /// </summary>
        public int Count { get; set; }
    }
}
