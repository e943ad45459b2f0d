/*
 * Options for building an element tree over items of type T: content flags, the selection type,
 * whether root nodes expand, and a fixed set of items that start expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ElementTreeOptions<T>
    {
        public ElementTreeContentOptions TreeOptions { get; set; }
        public ElementTreeSelectionType SelectionType { get; set; }
        public bool ExpandRootNodes { get; set; }

        /// <summary>
        /// Initial items for the tree that should be expanded.
        /// </summary>
        public IEnumerable<T> ExpandedItems { get; }

        /// <summary>
        /// Starts with an empty sequence of expanded items rather than null.
        /// </summary>
        public ElementTreeOptions()
            : this(Enumerable.Empty<T>())
        {
        }

        public ElementTreeOptions(IEnumerable<T> treeItems)
        {
            // The reference is kept as given, without copying, and has no setter.
            this.ExpandedItems = treeItems ?? throw new ArgumentNullException(nameof(treeItems));
        }
    }
}
