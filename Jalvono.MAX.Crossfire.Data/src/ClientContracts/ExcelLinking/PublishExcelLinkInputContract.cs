/*
 * Input for publishing an Excel link: the library header, range and sheet names, a local temporary
 * file path, and an optional single-cell value.
 */
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.Data.ClientContracts.ExcelLinking
{
    public class PublishExcelLinkInputContract
    {
        public LibraryObjectHeader MyHeader;
        public string MyRangeName;
        public string MySheetName;
        public string LocalTempFileLocation { get; set; }

        public bool IsCellLevelLink;
        public string CellLevelDataValue;
    }
}
