/*
 * Records the row and column indexes to add to or delete from a Word table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvono.MAX.Crossfire.Data
{
    [Serializable]
    public class WordTableChanges
    {
        public List<int> RowsToDelete = new List<int>();
        public List<int> ColsToDelete = new List<int>();
        public List<int> RowsToAdd = new List<int>();
        public List<int> ColsToAdd = new List<int>();

        /// <summary>
        /// True if any of the four lists has an entry; a list set to null counts as empty rather
        /// than throwing.
        /// </summary>
        public bool Any()
        {
            return this.RowsToDelete != null && this.RowsToDelete.Any()
                || this.ColsToDelete != null && this.ColsToDelete.Any()
                || this.ColsToAdd != null && this.ColsToAdd.Any()
                || this.RowsToAdd != null && this.RowsToAdd.Any();
        }
    }
}
