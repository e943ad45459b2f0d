using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// An <see cref="ITreeItem"/> that carries a typed value. TSelf is the derived item type, so a
    /// parent is always an item of the same kind.
    /// </summary>
    public abstract class ExtendedTreeItem<TValue, TSelf> : ITreeItem
        where TSelf : ExtendedTreeItem<TValue, TSelf>
    {
        protected ExtendedTreeItem(string name, int id, TValue value)
            : this(name, id, null, value)
        {
        }

        /// <summary>
        /// The parent is only recorded here; the caller adds the item to the parent's Children.
        /// </summary>
        protected ExtendedTreeItem(string name, int id, TSelf parent, TValue value)
        {
            Name = name;
            Id = id;
            Value = value;
            Parent = parent;
            ParentId = parent?.Id ?? 0;
            Children = new Collection<ITreeItem>();
        }

        public TValue Value { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int Id { get; set; }

        public int ParentId { get; set; }

        public bool AllowOnlySingleSelection { get; set; }

        public bool Selectable { get; set; }

        public bool SelectableGroup { get; set; }

        public bool Expanded { get; set; }

        public ToggleState ToggleState { get; set; }

        public bool Selected { get; set; }

        public Collection<ITreeItem> Children { get; }

        public ITreeItem Parent { get; set; }

        /// <summary>
        /// Items are equal when they carry equal values; items without a value are equal when
        /// their ids are.
        /// </summary>
        public bool Equals(ITreeItem other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (!(other is ExtendedTreeItem<TValue, TSelf> item))
                return false;

            if (Value == null || item.Value == null)
                return Value == null && item.Value == null && Id == item.Id;

            return EqualityComparer<TValue>.Default.Equals(Value, item.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ITreeItem);
        }

        public override int GetHashCode()
        {
            return Value == null ? Id.GetHashCode() : EqualityComparer<TValue>.Default.GetHashCode(Value);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
