using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Indeterminate marks a group whose children are only partly on, so it is never a plain on or
    /// off.
    /// </summary>
    public enum ToggleState
    {
        Off,
        On,
        Indeterminate
    }

    /// <summary>
    /// Equality goes through IEquatable, so lookups in Children and the containers use that rather
    /// than reference identity.
    /// </summary>
    public interface ITreeItem : IEquatable<ITreeItem>
    {
        string Name { get; set; }
        string Description { get; set; }
        int Id { get; set; }
        int ParentId { get; set; }
        bool AllowOnlySingleSelection { get; set; }
        bool Selectable { get; set; }
        bool SelectableGroup { get; set; }
        bool Expanded { get; set; }
        ToggleState ToggleState { get; set; }
        bool Selected { get; set; }
        /// <summary>
        /// Children has only a getter, so callers change its contents and never replace the list.
        /// </summary>
        Collection<ITreeItem> Children { get; }
        ITreeItem Parent { get; set; }
    }
}

namespace ElvaVio.OfficeConnect.Common
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// A node of a tree shown in the element trees. It wraps the item it was made from (Value)
    /// and carries the check, selection and expansion state the views bind to.
    /// </summary>
    public class TreeItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Counts nested SuspendNotification calls across all items.
        /// </summary>
        private static int suspendCount;

        private string name;
        private string description;
        private bool allowOnlySingleSelection;
        private bool isSelectable = true;
        private bool isSelectableGroup;
        private bool isExpanded;
        private bool isChecked;
        private bool isSelected;
        private bool isVisible = true;

        public TreeItem(string name)
            : this(name, null, 0, null)
        {
        }

        public TreeItem(string name, TreeItem parent)
            : this(name, null, 0, parent)
        {
        }

        public TreeItem(string name, object value)
            : this(name, value, 0, null)
        {
        }

        public TreeItem(string name, object value, TreeItem parent)
            : this(name, value, 0, parent)
        {
        }

        public TreeItem(string name, object value, int index)
            : this(name, value, index, null)
        {
        }

        /// <summary>
        /// The parent is only recorded here; the caller adds the item to the parent's Children.
        /// </summary>
        public TreeItem(string name, object value, int index, TreeItem parent)
        {
            this.name = name;
            Value = value;
            Index = index;
            Parent = parent;
            Children = new ObservableCollection<TreeItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a value indicating whether property change notifications are suspended for all items.
        /// </summary>
        public static bool IsNotificationSuspended => Volatile.Read(ref suspendCount) > 0;

        public object Value { get; }

        public int Index { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item may be highlighted in the sheet; grouping nodes are not.
        /// </summary>
        public bool IsHighlightable { get; set; } = true;

        public TreeItem Parent { get; }

        public ObservableCollection<TreeItem> Children { get; }

        public TreeItem PreviousSibling { get; set; }

        public TreeItem NextSibling { get; set; }

        public IList<TreeItem> VisibleChildren => Children.Where(c => c.IsVisible).ToList();

        public bool HasVisibleChildren => Children.Any(c => c.IsVisible);

        public string Name
        {
            get => name;
            set => SetField(ref name, value);
        }

        public string Description
        {
            get => description;
            set => SetField(ref description, value);
        }

        /// <summary>
        /// When set, checking this item unchecks its checked siblings.
        /// </summary>
        public bool AllowOnlySingleSelection
        {
            get => allowOnlySingleSelection;
            set => SetField(ref allowOnlySingleSelection, value);
        }

        public bool IsSelectable
        {
            get => isSelectable;
            set => SetField(ref isSelectable, value);
        }

        public bool IsSelectableGroup
        {
            get => isSelectableGroup;
            set => SetField(ref isSelectableGroup, value);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetField(ref isExpanded, value);
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;

                isChecked = value;

                if (value && allowOnlySingleSelection)
                {
                    foreach (TreeItem sibling in GetSiblings().Where(s => s.IsChecked))
                    {
                        sibling.IsChecked = false;
                    }
                }

                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetField(ref isSelected, value);
        }

        /// <summary>
        /// False while a filter hides the item.
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            set => SetField(ref isVisible, value);
        }

        /// <summary>
        /// Stops PropertyChanged for all items until the matching ResumeNotification.
        /// </summary>
        public static void SuspendNotification()
        {
            Interlocked.Increment(ref suspendCount);
        }

        public static void ResumeNotification()
        {
            if (Interlocked.Decrement(ref suspendCount) < 0)
            {
                Interlocked.Exchange(ref suspendCount, 0);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The siblings are the parent's other children; items without a parent are linked
        /// through PreviousSibling and NextSibling.
        /// </summary>
        private IEnumerable<TreeItem> GetSiblings()
        {
            if (Parent != null)
            {
                return Parent.Children.Where(c => !ReferenceEquals(c, this)).ToList();
            }

            var siblings = new List<TreeItem>();
            for (TreeItem item = PreviousSibling; item != null; item = item.PreviousSibling)
            {
                siblings.Add(item);
            }

            for (TreeItem item = NextSibling; item != null; item = item.NextSibling)
            {
                siblings.Add(item);
            }

            return siblings;
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (IsNotificationSuspended)
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
