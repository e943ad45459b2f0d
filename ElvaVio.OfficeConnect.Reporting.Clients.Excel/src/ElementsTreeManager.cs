using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// The element tree of the task pane and the find-and-replace pane: one
    /// <see cref="EntityIdentityTreeItem"/> per displayed element node.
    /// </summary>
    internal sealed class ElementsTreeManager : TreeManager<ITreeItem>
    {
        public ElementsTreeManager()
        {
        }

        public ElementsTreeManager(IEnumerable<ReportElementIdentity> selectedIdentities)
            : base(selectedIdentities)
        {
        }

        protected override ICollection<ITreeItem> GetTreeInternal(ElementTreeHelperOptions elementTreeHelperOptions, ElementTreeBuildInfo treeBuildInfo)
        {
            return ElementTreeHelper.CreateTree(treeBuildInfo, elementTreeHelperOptions);
        }

        /// <summary>
        /// Items that carry no identity (grouping nodes) are left out.
        /// </summary>
        protected override IEnumerable<EntityIdentity> GetIdentities(IEnumerable<ITreeItem> treeItems)
        {
            return (treeItems ?? Enumerable.Empty<ITreeItem>()).OfType<EntityIdentityTreeItem>().Select(i => i.Value).Where(v => v != null);
        }

        protected override ReportElementIdentity GetElementIdentity(ITreeItem treeItem)
        {
            return (treeItem as EntityIdentityTreeItem)?.Value as ReportElementIdentity;
        }
    }
}
