/*
 * Declares a cloneable worksheet region key: sheet name, cell address and block key, flags
 * classifying the region as noteblock, row, column, cell, sheet-only or value region, and short
 * and long descriptions. Separate WCF-named properties hold the address and a concrete
 * DetailBlockKey.
 */
using System;
using System.Drawing;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    public interface IRegionKey : ICloneable
    {
        String SheetName { get; set; }
        CellAddress MyCellAddress { get; set; }
        IBlockKey MyBlockKey { get; set; }
        String GetRegionDescription();
        String GetLongRegionDescription();
        Boolean IsNoteblockRegion { get; }
        Boolean IsRow { get; }
        Boolean IsColumn { get; }
        Boolean IsCell { get; }
        Boolean IsSheetOnly { get; }
        Boolean IsValueRegion { get; }
        Point BlockLocation { get; set; }
        CellAddress MyCellAddressWCF { get; set; }
        DetailBlockKey MyBlockKeyWCF { get; set; }
    }
}
