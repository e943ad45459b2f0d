/*
 * Event data for a moved tree item. The constructor rejects null, so Item is never null.
 */
using System;

using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class TreeItemMovedEventArgs : EventArgs
    {
        public TreeItem Item { get; }

        public TreeItemMovedEventArgs(TreeItem item)
        {
            this.Item = item ?? throw new ArgumentNullException(nameof(item));
        }
    }
}
