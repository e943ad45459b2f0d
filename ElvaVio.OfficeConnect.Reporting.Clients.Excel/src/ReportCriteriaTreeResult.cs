/*
 * Holds the result of building an element tree: the top-level items, the nodes to show as
 * selected, and the nodes a validator may inspect.
 */
using ElvaVio.OfficeConnect.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    internal class ReportCriteriaTreeResult
    {
        public IEnumerable<TreeItem> Items { get; }

        public IEnumerable<TreeItem> SelectedItems { get; }

        public IEnumerable<TreeItem> SelectableItems { get; }

        /// <summary>
        /// This constructor sets only Items. SelectedItems and SelectableItems stay null unless the
        /// three-argument constructor is used.
        /// </summary>
        public ReportCriteriaTreeResult(IEnumerable<TreeItem> items)
        {
            this.Items = items;
        }

        public ReportCriteriaTreeResult(IEnumerable<TreeItem> items, IEnumerable<TreeItem> selectedItems, IEnumerable<TreeItem> selectableItems):this(items)
        {
            this.SelectedItems = selectedItems ?? throw new ArgumentNullException(nameof(selectedItems));
            this.SelectableItems = selectableItems ?? throw new ArgumentNullException(nameof(selectableItems));
        }
    }
}
