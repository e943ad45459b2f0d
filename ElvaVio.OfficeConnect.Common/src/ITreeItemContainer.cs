/*
 * Lets a container select a given tree item or clear its selection.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.Common
{
    public interface ITreeItemContainer
    {
        void SetSelectedItem(TreeItem searchItem);
        void ClearSelectedItem();
    }
}
