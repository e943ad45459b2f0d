using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// The tree built by <see cref="TreeHelper"/> and the items in it that were marked selected.
    /// </summary>
    public class BuildTreeResult
    {
        public BuildTreeResult(ObservableCollection<TreeItem> treeItems, IEnumerable<TreeItem> selectedTreeItems)
        {
            TreeItems = treeItems ?? throw new ArgumentNullException(nameof(treeItems));
            SelectedTreeItems = new ReadOnlyCollection<TreeItem>(new List<TreeItem>(selectedTreeItems ?? throw new ArgumentNullException(nameof(selectedTreeItems))));
        }

        public ObservableCollection<TreeItem> TreeItems { get; }

        public ReadOnlyCollection<TreeItem> SelectedTreeItems { get; }
    }
}
