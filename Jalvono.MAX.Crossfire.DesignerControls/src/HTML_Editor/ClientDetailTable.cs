using System.Collections.Generic;
using System.Reflection;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls.HTML_Editor
{
    /// <summary>
    /// Client-side version of the detail table class
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ClientDetailTableBase
    {
        /// <summary>
        /// Copies made with the copy constructor share this table, so markup changes show in both
        /// copies.
        /// </summary>
        public DetailTable TheTable { get; protected set; }

        protected int numRows;
        protected int numColumns;
        public int NumRows { get { return this.numRows; } set { this.numRows = value; } }
        public int NumColumns { get { return this.numColumns; } set { this.numColumns = value; } }

        protected Dictionary<int, int> columnWidths = new Dictionary<int, int>();
        public Dictionary<int, int> ColumnWidths { get { return this.columnWidths; } }

        protected Dictionary<int, float> columnWidthsOriginal = new Dictionary<int, float>();
        public Dictionary<int, float> ColumnWidthsOriginal { get { return this.columnWidthsOriginal; } }

        protected Dictionary<int, int> rowHeights = new Dictionary<int, int>();
        public Dictionary<int, int> RowHeights { get { return this.rowHeights; } }

        protected Dictionary<CellAddress, ClientCellValue> cellValues = new Dictionary<CellAddress, ClientCellValue>();
        public Dictionary<CellAddress, ClientCellValue> CellValues { get { return this.cellValues; } }

        public ClientDetailTableBase()
        {
            TheTable = new DetailTable();
        }

        public ClientDetailTableBase(DetailTable dt)
        {
            TheTable = dt;
        }

        /// <summary>
        /// Widths, heights and cell values are copied into new dictionaries. Each ClientCellValue
        /// is duplicated, so edits to one copy's cells do not reach the other.
        /// </summary>
        public ClientDetailTableBase(ClientDetailTableBase clientTable)
        {
            TheTable = clientTable.TheTable; //Shallow copy

            numRows = clientTable.numRows;
            numColumns = clientTable.numColumns;

            foreach (var key in clientTable.columnWidths.Keys)
            {
                this.columnWidths[key] = clientTable.columnWidths[key];
            }
            foreach (var key in clientTable.rowHeights.Keys)
            {
                this.rowHeights[key] = clientTable.rowHeights[key];
            }

            foreach (var key in clientTable.cellValues.Keys)
            {
                this.cellValues[key] = new ClientCellValue(clientTable.cellValues[key]);
            }
        }

        public void SetDetailTable(DetailTable table)
        {
            TheTable = table;
        }

        /// <summary>
        /// Attempts to get the whole row label for the specified row.
        /// Will not work for rows that are inheriting labels from a placeholder.
        /// </summary>
        public bool TryGetRowLabel(int rowIdx, out string rowLabel)
        {
            rowLabel = string.Empty;

            //Out of bounds of the table
            if (rowIdx > this.numRows)
            {
                return false;
            }

            //Loop through the cells of the row until a non-empty label is found.
            //If we cannot find a label, give up.
            for (var i = 1; i <= NumColumns; i++)
            {
                var cellCoord = new CellAddress(rowIdx, i);
                if (this.CellValues.ContainsKey(cellCoord))
                {
                    rowLabel = this.CellValues[cellCoord].Value;
                }

                if (!string.IsNullOrEmpty(rowLabel))
                {
                    //If the found cell has markup this is not a row label, it is a data cell.
                    if (TheTable.HasMarkup(rowIdx, 0) && TheTable.HasMarkup(0, i))
                    {
                        rowLabel = string.Empty;
                    }
                    break;
                }
            }
            return !string.IsNullOrEmpty(rowLabel);
        }

        /// <summary>
        /// Returns the first row whose label matches exactly with ==, and -1 when no row matches.
        /// </summary>
        public bool TryFindRowWithLabel(string strLabel, out int rowIdx)
        {
            rowIdx = -1;
            for (var i = 1; i <= this.NumRows; ++i)
            {
                string rowLabel;
                if (TryGetRowLabel(i, out rowLabel) && rowLabel == strLabel)
                {
                    rowIdx = i;
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Attempts to get the whole column label for the specified column.
        /// Will not work for columns that are inheriting labels from a placeholder.
        /// </summary>
        public bool TryGetColumnLabel(int colIdx, out string colLabel)
        {
            colLabel = string.Empty;
            bool isInherited = false; //The first cell may be a placeholder cell, which has the property that it cannot be tagged
            bool isActual = false; //The first cell belongs to the actual cell names.

            //Out of bounds of the table
            if (colIdx > this.NumColumns)
            {
                return false;
            }

            //Loop through the cells of the column, collecting the label.
            //If we cannot find a label, give up.
            for (var i = 1; i <= this.NumRows; i++)
            {
                var entireWord = string.Empty;
                var cellCoord = new CellAddress(i, colIdx);
                if (this.CellValues.ContainsKey(cellCoord))
                {
                    entireWord = CellValues[cellCoord].Value;
                    isInherited = cellValues[cellCoord].IsInherited;
                }

                //Optimization, is it a blank cell being found? Have we found part of a word already?
                if (string.IsNullOrEmpty(entireWord) && !string.IsNullOrEmpty(colLabel) && !this.TheTable.HasMarkups())
                {
                    break;
                }

                if (!string.IsNullOrEmpty(entireWord))
                {
                    //If the found cell has markup this is not a column label, it is a data cell.
                    if (TheTable.HasMarkup(i, 0) && TheTable.HasMarkup(0, colIdx))
                    {
                        isActual = true;
                        entireWord = string.Empty;
                        break;
                    }
                    //If the table only has one row, any markup row cells will for sure be labels, since they are necessarily
                    //not tagged as data cells.
                    else if (TheTable.HasMarkup(i, colIdx) && numRows == 1)
                    {
                        isActual = true;
                    }
                    else if (TheTable.HasMarkup(i, colIdx))
                    {
                        // The loop ends before this cell's text is appended, so the label keeps
                        // only text from the cells above it.
                        isActual = true;
                        break;
                    }
                    else
                    {
                        //At this point, we have a candidate for the label, but the app still may not actually be using it.
                        //In the worst case, this could be a markup label which overlaps with data cells.
                        var colOneCoord = new CellAddress(i, 1);
                        // When column 1 of the same row holds non-blank text, the scan ends here
                        // without appending this cell.
                        if (CellValues.ContainsKey(colOneCoord) && !string.IsNullOrEmpty(CellValues[colOneCoord].Value) && !string.IsNullOrEmpty(CellValues[colOneCoord].Value.Trim()))
                        {
                            //Check if a potential data value is in the same column, if it is, than its probably a markup label
                            for (var j = i + 1; j < numRows; ++j)
                            {
                                var belowCoord = new CellAddress(j, colIdx);
                                decimal valueAddress;
                                if (CellValues.ContainsKey(new CellAddress(j, colIdx)) && !string.IsNullOrEmpty(CellValues[belowCoord].Value) && !string.IsNullOrEmpty(CellValues[belowCoord].Value.Trim()) && decimal.TryParse(CellValues[belowCoord].Value, out valueAddress))
                                {
                                    isActual = true;
                                }
                            }
                            break;
                        }
                    }

                    colLabel += entireWord.Trim();
                    // Without markups, the first non-inherited text found is the whole label.
                    if (!isInherited && !TheTable.HasMarkups()) break; //Only using markup labels at this time
                }
            }

            // When the table has markups, a label is kept only if a marked cell confirmed it.
            if (!isActual && this.TheTable.HasMarkups())
            {
                colLabel = string.Empty;
            }

            if (!string.IsNullOrEmpty(colLabel))
            {
                // For example, "Net\r\n Sales " becomes "NetSales". TryFindColumnWithLabel
                // compares with ==, so search labels must be given in this form.
                colLabel = colLabel.Replace(System.Environment.NewLine, "").Replace(" ", "");
                colLabel = colLabel.Trim();
            }

            return !string.IsNullOrEmpty(colLabel);
        }

        /// <summary>
        /// Attempts to find a column with the specified label. Does not work for columns which are inheriting labels from a placeholder.
        /// </summary>
        public bool TryFindColumnWithLabel(string strLabel, out int colIdx)
        {
            // Returns the first matching column, or -1 when no column matches.
            colIdx = -1;
            for (var i = 1; i <= numColumns; ++i)
            {
                string colLabel;
                if (TryGetColumnLabel(i, out colLabel) && colLabel == strLabel)
                {
                    colIdx = i;
                    return (true);
                }
            }
            return (false);
        }
    }

    /// <summary>
    /// A wrapper class for indicating whether a cell value is for display-only (inherited) or can be edited
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ClientCellValue
    {
        public string Value { get; set; }
        public bool IsInherited { get; set; } //Is the cell part of a placeholder?

        public ClientCellValue(string value, bool isInherited)
        {
            this.Value = value;
            this.IsInherited = isInherited;
        }

        public ClientCellValue(ClientCellValue other)
        {
            this.Value = other.Value;
            this.IsInherited = other.IsInherited;
        }
    }
}
