/*
 * Defines the abstract serializable document model over a folio, together with a static routine
 * that clears report definitions from a worksheet. Subclasses supply the active design sheet and
 * the preparation step before serialization. GetXmlString serializes the whole object using the
 * element names set by the XmlRoot and XmlElement attributes. ClearReportDefinition sorts the
 * given locations into whole rows, whole columns and single cells, and gathers the spreadsheet
 * cells behind those rows and columns. It then builds a template region and, when asked to delete,
 * removes the data and clears that region through the shared design template.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvono.MAX.Common.Data;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Common;
using Jalvono.MAX.Crossfire.Data.Document;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data.Folio;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using System.Xml.Serialization;



namespace Jalvono.MAX.Crossfire.Data
{
    [Serializable]
    [XmlRoot("DD")]
    public abstract class DocumentData : BaseFolio
    {

        /// <summary>
        /// Static, so one template is shared by every instance.
        /// ClientDesignSheetInfo.DesignTemplate falls back to it and
        /// ClientDesignSheetInfoByIndexSorter reads it, so it must be set before those run. The
        /// DesignTemplate property below simply returns it.
        /// </summary>
        public static IDesignTemplate MyDesignTemplate;

        public string ActiveDesignTemplateSheetName { get; set; } = string.Empty;

        public abstract bool IsLatestVersion { get; }

        public int CurrentVersion { get; set; }
        public int CurrentRevision { get; set; }

        /// <summary>
        /// Overridden only to give the folio properties the short XML element name FP; get and set
        /// pass straight through to the base.
        /// </summary>
        [XmlElement("FP")]
        public override FolioProperties MyFolioProperties
        {
            get { return base.MyFolioProperties; }
            set { base.MyFolioProperties = value; } 
        }

        public IDesignTemplate DesignTemplate { get { return MyDesignTemplate; } }

        public abstract ClientDesignSheetInfo GetActiveDesignSheetInfo();
        public abstract void PrepareDocumentForSerialization();

        protected DocumentData()
        {
            MyNuggetInfo.MyObjectType = ObjectType.DocumentData;
        }

        public string GetXmlString()
        {
            return Utilities.XmlSerializeObjectToString(this);
        }
        [XmlIgnore]
        public override FolioResult FolioResultData { get; set; } = new FolioResult();

        /// <summary>
        /// Cloning is not supported.
        /// </summary>
        /// <returns>Never returns; always throws.</returns>
        public override object Clone()
        {
            throw new ApplicationException("Unable to clone");
        }

        /// <summary>
        /// Clear the report definition information.
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="locations"></param>
        /// <param name="delete"></param>
        /// <param name="deleteCellsForRowCol"></param>
        /// <param name="isLabelSuppressionOnly"></param>
        /// <returns></returns>
        public static IEnumerable<Location> ClearReportDefinition(WorksheetInfo sheet, IEnumerable<Location> locations, bool delete, bool deleteCellsForRowCol,  bool isLabelSuppressionOnly)
        {
            // The sheet is checked before the locations, so a null sheet throws even when there is
            // nothing to clear.
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (locations.IsNullOrEmpty())
            {
                return Enumerable.Empty<Location>();
            }
            TemplateRegion region = new TemplateRegion { SheetName = sheet.Name };
            List<int> rows = new List<int>();
            List<int> cols = new List<int>();
            var touchedRegions = new HashSet<CellAddress>();

            // A location in column 0 stands for a whole row, and one in row 0 for a whole column.
            // For example, (5,0) adds row 5 and (0,3) adds column 3, while (2,4) is kept as a
            // single cell both in touchedRegions and in the region to clear.
            foreach (Location location in locations)
            {
                CellAddress cell = location.GetCellAddress();
                if (cell.Column == 0)
                {
                    rows.Add(cell.Row);
                }
                else if (cell.Row == 0)
                {
                    cols.Add(cell.Column);
                }
                else
                {
                    touchedRegions.Add(cell);
                    region.MyRegions.Add(new SelectionInfo(cell));
                }
            }

            // Every input location is deleted later; cells found for the chosen rows and columns
            // join this list only when deleteCellsForRowCol is true.
            var locationsToDelete = new List<Location>(locations);
            var samRows = new HashSet<CellAddress>();
            foreach (SpreadsheetCellData cellData in sheet.GetSpreadsheetCells(rows, cols))
            {
                CellAddress cellAddress = cellData.Location.GetCellAddress();
                // When row and column cells are kept, they are flagged design-dirty and remembered
                // in samRows, so the region loops below leave them out of what gets cleared.
                if (!deleteCellsForRowCol)
                {
                    //      DesignMode will look at the design bool to determine what values should be shown.
                    //      This set us to use the sam model.
                    cellData.MyNuggetFolioCache.IsDesignDirty = true;
                    samRows.Add(cellAddress);
                }
                else
                {
                    locationsToDelete.Add(cellData.Location);
                    touchedRegions.Add(cellAddress);
                }

            }

            if (rows.Count > 0 || cols.Count > 0)
            {
                // Now setup the region to be cleared
                foreach (int irow in rows)
                {
                    // Each row header is crossed with the column of every column-data entry. With
                    // isLabelSuppressionOnly set, no row cells enter the region, while the column
                    // loop below adds its cells regardless.
                    foreach (SpreadsheetCellData cella in sheet.SpreadsheetColumnDataList)
                    {
                        if (!samRows.Contains(new CellAddress(irow, cella.MyNuggetFolioCache.Column)))
                            if (!isLabelSuppressionOnly)
                                region.MyRegions.Add(new SelectionInfo(irow, cella.MyNuggetFolioCache.Column));
                    }
                }
                foreach (int col in cols)
                {
                    foreach (SpreadsheetCellData cella in sheet.SpreadsheetRowDataList)
                    {
                        if (!samRows.Contains(new CellAddress(cella.MyNuggetFolioCache.Row, col)))
                            region.MyRegions.Add(new SelectionInfo(cella.MyNuggetFolioCache.Row, col));
                    }
                }
            }

            // Without delete, the design-dirty flags set above are the only change made, and an
            // empty sequence is returned.
            if (!delete)
            {
                return Enumerable.Empty<Location>();
            }

            //      Delete block and nugget ids
            sheet.DeleteSpreadsheetData(locationsToDelete);
            // Rows and columns touched by deleted single cells or deleted row/column cells are
            // marked design-dirty.
            foreach (var rowOrColumn in sheet.GetSpreadsheetRowsAndColumns(touchedRegions))
            {
                rowOrColumn.IsDesignDirty = true;
            }

            //      Now remove the font and interior - i.e. clear the region
            MyDesignTemplate.ClearValue(region);
            return locationsToDelete;
        }
    }
}
