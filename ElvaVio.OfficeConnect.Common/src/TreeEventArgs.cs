using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common
{
    public class ItemDoubleClickedEventArgs : EventArgs
    {
        public ItemDoubleClickedEventArgs(TreeItem item)
        {
            // The item may be null; it is stored as given.
            Item = item;
        }

        public TreeItem Item { get; }
    }

    public class SelectedItemsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The collection is passed on as it is, not copied.
        /// </summary>
        public SelectedItemsChangedEventArgs(ICollection<TreeItem> selectedItems)
        {
            // A null collection is kept as null, and later changes to the source show through to
            // handlers.
            SelectedItems = selectedItems;
        }

        public ICollection<TreeItem> SelectedItems { get; }
    }
}
