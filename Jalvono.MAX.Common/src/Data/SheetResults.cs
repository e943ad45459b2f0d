using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Encaspulates serializable sheet results
    /// </summary>
    public class SheetResults : IComparable, ICloneable
    {
        /// <summary>
        /// Unique key of the sheet
        /// </summary>
        protected Guid sheetKey = Guid.NewGuid();

        /// <summary>
        /// Results collection
        /// </summary>
        private CellResult[] results;

        /// <summary>
        /// Gets or sets the SheetKey property.
        /// </summary>
        public Guid SheetKey
        {
            get { return this.sheetKey; }
            set { this.sheetKey = value; }
        }

        /// <summary>
        /// Gets or sets the Results property.
        /// </summary>
        public CellResult[] Results
        {
            get { return this.results; }
            set { this.results = value; }
        }

        /// <summary>
        /// public constructor
        /// </summary>
        public SheetResults()
        {
        }

        /// <summary>
        /// copy constructor.
        /// </summary>
        /// <param name="copy">the object to be copied</param>
        public SheetResults(SheetResults copy)
        {
            this.sheetKey = copy.sheetKey;
            this.results = Utilities.CloneArray(copy.results, typeof(CellResult)) as CellResult[];
        }

        /// <summary>
        /// Deletes a set of results from the current object
        /// </summary>
        /// <param name="row">the row id to delete</param>
        /// <param name="col">the col id to delete</param>
        public void DeleteResultSet(int row, int col)
        {
            // A column of 0 removes the whole row and a row of 0 removes the whole column; only
            // when both are non-zero is a single cell removed.
            if (col == 0)
            {
                DeleteRowResultSet(row);
            }
            else if (row == 0)
            {
                DeleteColResultSet(col);
            }
            else
            {
                List<CellResult> resultsList = new List<CellResult>(this.results);
                // Only the row and column of the probe matter to the search; the zero value is a
                // placeholder. The array must already be sorted.
                int index = resultsList.BinarySearch(new CellResult(col, row, decimal.Zero));
                if (index >= 0)
                {
                    resultsList.RemoveAt(index);
                    this.results = resultsList.ToArray();
                }
            }
        }

        /// <summary>
        /// Remove result sets from a column row.
        /// </summary>
        /// <param name="row">Row to remove result sets from.</param>
        private void DeleteRowResultSet(int row)
        {
            // Throws when results is null.
            var resultList = new List<CellResult>(this.results.Length);

            for (int i = 0; i < this.results.Length; i++)
            {
                if (this.results[i].RowId != row)
                {
                    resultList.Add(this.results[i]);
                }
            }

            this.results = resultList.ToArray();
        }

        /// <summary>
        /// Remove result sets from a column.
        /// </summary>
        /// <param name="col">Col to remove result sets from.</param>
        private void DeleteColResultSet(int col)
        {
            var resultList = new List<CellResult>(this.results.Length);

            for (int i = 0; i < this.results.Length; i++)
            {
                if (this.results[i].ColumnId != col)
                {
                    resultList.Add(this.results[i]);
                }
            }

            this.results = resultList.ToArray();
        }

        #region Overrides

        /// <summary>
        /// Overrides the base Equals
        /// </summary>
        /// <param name="obj">the object to compare</param>
        /// <returns>true if equal, false if not</returns>
        public override bool Equals(object obj)
        {
            SheetResults compare = obj as SheetResults;
            if (compare == null)
            {
                return false;
            }

            if (!this.sheetKey.Equals(compare.sheetKey))
            {
                return false;
            }

            if (!Utilities.CheckEquals(this.results, compare.results))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overrides the base GetHashCode
        /// </summary>
        /// <returns>the hashcode of the object</returns>
        public override int GetHashCode()
        {
            return this.sheetKey.GetHashCode();
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// IComparable.CompareTo
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>less than 0 if this is less, 0 if equal, greater than 0 if greater</returns>
        public int CompareTo(object obj)
        {
            SheetResults compare = obj as SheetResults;

            // Orders by sheet key only; a null or non-SheetResults argument throws.
            return this.sheetKey.CompareTo(compare.sheetKey);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copy operation
        /// </summary>
        /// <returns>copied object</returns>
        public object Clone()
        {
            return new SheetResults(this);
        }

        #endregion
    }
}
