/*
 * Builds a tree of T from build info and options, and tracks a selection of items, reporting
 * whether that selection has changed.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ITreeManager<T>
    {
        ICollection<T> GetTree(ElementTreeBuildInfo treeBuildInfo, ElementTreeOptions<T> treeCreationOptions);

        bool AddSelectedItem(T treeItem);

        bool RemoveSelectedItem(T treeItem);

        bool HasSelectedItemsChanged();
    }
}
