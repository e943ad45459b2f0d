/*
 * Builds a selectable tree of instances for data binding and records every item by identity, so a
 * selection can later be set from an identity alone. The constructor walks the instance hierarchy
 * recursively and selects the item whose instance matches the current one as it goes. Changing the
 * selection raises property notifications and then starts each SelectedInstanceChanged handler
 * asynchronously. When a handler marks the shared event args as canceled, the completion callback
 * reselects the old instance by its identity.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElvaVio.OfficeConnect.ViewModels
{
    public class InstanceTreeViewModel<T> : INotifyPropertyChanged where T : Instance<T>
    {
        /// <summary>
        /// Filled while the tree is built. Dictionary.Add throws on a duplicate key, so every
        /// instance Id in the hierarchy must be unique.
        /// </summary>
        private readonly Dictionary<Identity, TreeItem> itemsLookup = new Dictionary<Identity, TreeItem>();

        private TreeItem selectedItem;

        private bool isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<InstanceChangedEventArgs<T>> SelectedInstanceChanged;

        public ObservableCollection<TreeItem> Instances { get; }

        public TreeItem SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem != value)
                {
                    // Captured before the field changes so that handlers receive both the previous
                    // and the new instance.
                    var oldInstance = SelectedInstance;
                    selectedItem = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedInstance));
                    OnInstanceChanged(oldInstance, SelectedInstance);
                }
            }
        }

        /// <summary>
        /// The instance held by the selected tree item, or null when nothing is selected.
        /// </summary>
        public T SelectedInstance => selectedItem?.Value as T;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public InstanceTreeViewModel(IEnumerable<Instance<T>> instances, Instance<T> currentInstance)
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            // The ObservableCollection constructor enumerates the lazy iterator here, so the
            // lookup and the initial selection are filled before construction ends.
            Instances = new ObservableCollection<TreeItem>(GetInstancesTree(instances, currentInstance));
        }

        /// <summary>
        /// Sets the selected item in the tree based on the instance identity.
        /// </summary>
        public void SetSelectedItem(Identity instanceIdentity)
        {
            // An identity that is not in the tree leaves the selection unchanged.
            if (itemsLookup.TryGetValue(instanceIdentity, out var item))
            {
                SelectedItem = item;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnInstanceChanged(T oldInstance, T newInstance)
        {
            if (SelectedInstanceChanged == null)
            {
                return;
            }

            var context = new InstanceChangedEventArgs<T>(oldInstance, newInstance);
            // Each handler is started on its own with the same args object, so any one of them can
            // set the cancel state that the completion callback reads.
            foreach (EventHandler<InstanceChangedEventArgs<T>> handler in SelectedInstanceChanged.GetInvocationList())
            {
                handler?.BeginInvoke(this, context, OnInstanceChangedCompleted, context);
            }
        }

        /// <summary>
        /// Undoes only a canceled change that had a previous instance. Reselecting goes through
        /// SelectedItem again, so notifications and handlers run once more with old and new
        /// swapped.
        /// </summary>
        private void OnInstanceChangedCompleted(IAsyncResult asyncResult)
        {
            var context = asyncResult.AsyncState as InstanceChangedEventArgs<T>;
            if (context != null && context.IsCanceled && context.OldInstance != null)
            {
                // Restore selection to old instance
                SetSelectedItem(context.OldInstance.Id);
            }
        }

        private IEnumerable<TreeItem> GetInstancesTree(IEnumerable<Instance<T>> instances, Instance<T> currentInstance, TreeItem parent = null)
        {
            foreach (var instance in instances)
            {
                var item = parent == null
                    ? new TreeItem(instance.Name, instance)
                    : new TreeItem(instance.Name, instance, parent);

                this.itemsLookup.Add(instance.Id, item);

                // When more than one instance matches, the last one visited stays selected.
                if (instance == currentInstance)
                {
                    this.SelectedItem = item;
                }

                // The subtree is built depth-first with this item as its parent before the item is
                // yielded.
                foreach (var child in GetInstancesTree(instance.Children, currentInstance, item))
                {
                    item.Children.Add(child);
                }

                yield return item;
            }
        }
    }
}
