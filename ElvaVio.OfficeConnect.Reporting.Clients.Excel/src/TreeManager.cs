/*
 * Tracks how a tree selection differs from the selection the manager was created with, and builds
 * the tree with the current selection marked. GetTree gathers the expanded items and the current
 * selection into helper options and passes them to GetTreeInternal. Subclasses supply tree
 * building and the mapping from items to identities. AddSelectedItem and RemoveSelectedItem only
 * record differences from the original set, so undoing a change leaves no trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    internal abstract class TreeManager<T> : ITreeManager<T>
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards, so the added and removed sets
        /// are always measured against it.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> originalSelectedIdentities;
        /// <summary>
        /// Holds only identities not in the original set, while the removed set holds only original
        /// ones, so the two never overlap.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> addedIdentities = new HashSet<ReportElementIdentity>();
        private readonly HashSet<ReportElementIdentity> removedIdentities = new HashSet<ReportElementIdentity>();

        protected TreeManager()
            :this(Enumerable.Empty<ReportElementIdentity>())
        {
        }

        protected TreeManager(IEnumerable<ReportElementIdentity> selectedIdentities)
        {
            if(selectedIdentities == null)
            {
                throw new ArgumentNullException(nameof(selectedIdentities));
            }

            this.originalSelectedIdentities = new HashSet<ReportElementIdentity>(selectedIdentities);
        }

        public ICollection<T> GetTree(ElementTreeBuildInfo treeBuildInfo, ElementTreeOptions<T> treeCreationOptions)
        {
            if(treeBuildInfo == null)
            {
                throw new ArgumentNullException(nameof(treeBuildInfo));
            }

            if(treeCreationOptions == null)
            {
                throw new ArgumentNullException(nameof(treeCreationOptions));
            }

            ElementTreeHelperOptions treeOptions = new ElementTreeHelperOptions
            {
                TreeOptions = treeCreationOptions.TreeOptions,
                SelectionType = treeCreationOptions.SelectionType,
                ExpandRootNodes = treeCreationOptions.ExpandRootNodes
            };

            treeOptions.AddExpandedNodeIdentities(this.GetIdentities(treeCreationOptions.ExpandedItems));
            // The current selection is marked in the tree: the original selection without removed
            // items, plus items added since then.
            treeOptions.AddSelectedIdentities(new HashSet<ReportElementIdentity>(this.originalSelectedIdentities.Except(this.removedIdentities).Concat(this.addedIdentities)));

            return this.GetTreeInternal(treeOptions, treeBuildInfo);
        }

        public bool AddSelectedItem(T treeItem)
        {
            // The null check compares with default(T), so for a value type T its default value is
            // rejected as well.
            if(EqualityComparer<T>.Default.Equals(treeItem, default(T)))
            {
                throw new ArgumentNullException(nameof(treeItem));
            }

            ReportElementIdentity identity = this.GetElementIdentity(treeItem);

            // An item without an identity is ignored and returns false.
            if(identity != null)
            {
                // Selecting an original item that was removed only undoes the removal and returns
                // false. With original {A}, removing A and then adding A leaves both sets empty.
                this.removedIdentities.Remove(identity);

                if(!originalSelectedIdentities.Contains(identity))
                {
                    // Returns false if the identity was already added.
                    return this.addedIdentities.Add(identity);
                }
            }

            return false;
        }

        public bool HasSelectedItemsChanged()
        {
            // True only while the selection differs from the original, because undone changes
            // leave both sets.
            return this.addedIdentities.Count > 0 || this.removedIdentities.Count > 0;
        }

        public bool RemoveSelectedItem(T treeItem)
        {
            if(EqualityComparer<T>.Default.Equals(treeItem, default(T)))
            {
                throw new ArgumentNullException(nameof(treeItem));
            }

            ReportElementIdentity identity = this.GetElementIdentity(treeItem);

            if(identity != null)
            {
                // Deselecting an item added since creation just drops it from the added set; an
                // item that is neither original nor added returns false.
                this.addedIdentities.Remove(identity);

                if(this.originalSelectedIdentities.Contains(identity))
                {
                    return this.removedIdentities.Add(identity);
                }
            }

            return false;
        }

        protected abstract ICollection<T> GetTreeInternal(ElementTreeHelperOptions elementTreeHelperOptions, ElementTreeBuildInfo treeBuildInfo);
        protected abstract IEnumerable<EntityIdentity> GetIdentities(IEnumerable<T> treeItems);
        /// <summary>
        /// May return null, in which case AddSelectedItem and RemoveSelectedItem ignore the item
        /// and return false.
        /// </summary>
        protected abstract ReportElementIdentity GetElementIdentity(T treeItem);

        /// <summary>
        /// Returns the live sets rather than copies, so later add and remove calls change what they
        /// yield.
        /// </summary>
        public IEnumerable<ReportElementIdentity> AddedItems { get { return this.addedIdentities; } }
        public IEnumerable<ReportElementIdentity> RemovedItems { get { return this.removedIdentities; } }
    }
}
