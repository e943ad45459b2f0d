/*
 * Declares the identifiers that locate a block: noteblock, detail block and section ids, plus a
 * detail cell address.
 */
using System;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    public interface IBlockKey
    {
        String NoteblockId { get; set; }
        String DetailBlockId { get; set; }
        CellAddress DetailCellAddress { get; set; }
        String SectionId { get; set; }
    }
}
