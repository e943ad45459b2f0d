namespace ElvaVio.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represends a set where each element is part of a hierarchy
    /// and can have from zero to many children.
    /// </summary>
    /// <typeparam name="T">The type of member in the collection.</typeparam>
    public class HierarchicalSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// The same comparer is used by both dictionaries and by the ancestor check, so two items
        /// count as one member only when this comparer says so.
        /// </summary>
        private readonly IEqualityComparer<T> comparer;
        /// <summary>
        /// Holds every item that has a parent; an item with no parent is absent here.
        /// </summary>
        private readonly Dictionary<T, ParentItem> parentByItem;
        /// <summary>
        /// Holds every item that has at least one child; an item is never kept here with an empty
        /// child set, because Remove drops the entry once it empties.
        /// </summary>
        private readonly Dictionary<T, ChildrenItem> childrenByItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchicalSet{T}"/> class.
        /// </summary>
        public HierarchicalSet()
            : this(EqualityComparer<T>.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchicalSet{T}"/> class.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        public HierarchicalSet(IEqualityComparer<T> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            this.comparer = comparer;
            this.parentByItem = new Dictionary<T, ParentItem>(this.comparer);
            this.childrenByItem = new Dictionary<T, ChildrenItem>(this.comparer);
        }

        /// <summary>
        /// Gets the parents.
        /// </summary>
        /// <value>
        /// The parents.
        /// </value>
        public IEnumerable<T> Parents
        {
            // Parents means items that have children, so a lone leaf is never in this list.
            get { return this.childrenByItem.Keys; }
        }

        /// <summary>
        /// Gets the roots.
        /// </summary>
        /// <value>
        /// The roots.
        /// </value>
        public IEnumerable<T> Roots
        {
            // A root is a parent with no parent of its own; an item added only as a leaf never
            // appears here.
            get { return this.Parents.Where(p => !this.parentByItem.ContainsKey(p)); }
        }

        /// <summary>
        /// Adds the specified item to the set.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="children">The children.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        /// <exception cref="System.ArgumentException">
        /// Value can't be null or empty.;children.
        /// </exception>
        /// <exception cref="System.ArgumentException">Item already has assigned children.;item.</exception>
        /// <exception cref="System.ArgumentException">An item can't have itself or an ancestor as a child.</exception>
        public void Add(T item, IEnumerable<T> children)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // An item can only enter the set together with at least one child, because a parent
            // with no children would break the rule that childrenByItem never holds an empty set.
            if (children.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(children));
            }

            // Children are given once per item; adding more later means removing the item's
            // descendants first.
            if (this.childrenByItem.ContainsKey(item))
            {
                throw new ArgumentException("Item already has assigned children.", nameof(item));
            }

            var childrenSet = new HashSet<T>(this.comparer);
            try
            {
                foreach (var child in children)
                {
                    // The check runs before each child is linked; if it throws partway, children
                    // linked earlier in the same call are unlinked again below.
                    if (this.ChildIsAncestor(item, child))
                    {
                        throw new ArgumentException("An item can't have itself or an ancestor as a child.");
                    }

                    // Dictionary.Add throws when the child already has a parent, so a child can belong
                    // to one parent only.
                    this.parentByItem.Add(child, new ParentItem(child, item));
                    childrenSet.Add(child);
                }
            }
            catch
            {
                foreach (var linked in childrenSet)
                {
                    this.parentByItem.Remove(linked);
                }

                throw;
            }

            ParentItem parentByItemItem;
            // When the item is already someone's child, its parent entry is rebuilt with the same
            // parent, so the stored Item becomes the instance just passed in.
            if (this.parentByItem.TryGetValue(item, out parentByItemItem))
            {
                this.parentByItem[item] = new ParentItem(item, parentByItemItem.Parent);
            }

            // Set last, so the children entry exists only after every child has been linked.
            this.childrenByItem[item] = new ChildrenItem(item, childrenSet);
        }

        /// <summary>
        /// Determines whether the specified item has a parent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if the specified item has a parent; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public bool HasParent(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return this.parentByItem.ContainsKey(item);
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The parent of the specified item or null if not parent is found.</returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public T GetParent(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            ParentItem parentItem;
            this.parentByItem.TryGetValue(item, out parentItem);
            // For a value type T, default(T) is also returned for a missing parent, which can look
            // like a real item.
            return parentItem != null ? parentItem.Parent : default(T);
        }

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// The root of the specified item or the default value if the item isn't in the set.
        /// </returns>
        public T GetRoot(T item)
        {
            ParentItem parentItem;
            // An item with no parent is its own root when it has children; an unknown item yields
            // default(T).
            if (!this.parentByItem.TryGetValue(item, out parentItem))
            {
                return this.childrenByItem.ContainsKey(item) ? item : default(T);
            }

            var parent = parentItem.Parent;
            // Climbs until an item has no parent entry; the ancestor check in Add keeps this loop
            // from cycling.
            while (this.parentByItem.TryGetValue(parent, out parentItem))
            {
                parent = parentItem.Parent;
            }

            return parent;
        }

        /// <summary>
        /// Determines whether the specified item has children.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if the specified item has children; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public bool HasChildren(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return this.childrenByItem.ContainsKey(item);
        }

        /// <summary>
        /// Gets the children directly below the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The children of the specified item.</returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public IEnumerable<T> GetChildren(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            ChildrenItem children;
            return !this.childrenByItem.TryGetValue(item, out children) ? Enumerable.Empty<T>() : children.Children;
        }

        /// <summary>
        /// Gets all descendants of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>All descendants.</returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public IEnumerable<T> GetDescendants(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return this.EnumerateDescendants(item);
        }

        /// <summary>
        /// Gets the number of children that the specified item has.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The number of children.</returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public int GetChildrenCount(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return this.GetChildren(item).Count();
        }

        /// <summary>
        /// Gets the descendants count.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The number descendants.</returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public int GetDescendantsCount(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return GetDescendantsInternal(item);

            // Each level counts its direct children and then adds every child's own descendants;
            // for a root with children A and B, where A has two children, the total is 2 + 2 + 0 =
            // 4.
            int GetDescendantsInternal(T internalItem)
            {
                var total = GetChildrenCount(internalItem);
                if (this.childrenByItem.TryGetValue(internalItem, out ChildrenItem children))
                {
                    foreach (var child in children.Children)
                    {
                        total += GetDescendantsInternal(child);
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Removes the descendants of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public void RemoveDescendants(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Depth first, so grandchildren are unlinked before their parent's children entry is
            // removed.
            foreach (var child in this.GetChildren(item))
            {
                this.RemoveDescendants(child);
            }

            this.RemoveChildren(item);
        }

        /// <summary>
        /// Removes the specified item from the set.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        /// <exception cref="System.InvalidOperationException">A parent in the child to parent collection wasn't found in the parent to children collection.</exception>
        public void Remove(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Descendants go first so no item is left pointing at a parent that no longer exists
            // in the set.
            this.RemoveDescendants(item);

            ParentItem parentItem;
            if (this.parentByItem.TryGetValue(item, out parentItem))
            {
                this.parentByItem.Remove(item);
                ChildrenItem siblings;
                if (!this.childrenByItem.TryGetValue(parentItem.Parent, out siblings))
                {
                    throw new InvalidOperationException("A parent in the child to parent collection wasn't found in the parent to children collection.");
                }

                siblings.Children.Remove(item);
                // Dropping the emptied set keeps the rule that every parent has at least one
                // child, so a parent losing its last child becomes a leaf or leaves the set.
                if (siblings.Children.Count == 0)
                {
                    this.childrenByItem.Remove(parentItem.Parent);
                }
            }
        }

        /// <summary>
        /// Moves both links of item onto newItem and keeps its position and children; if item is
        /// unknown nothing changes, and it is not checked that newItem is already in the set.
        /// </summary>
        public void Replace(T item, T newItem)
        {
            if (this.parentByItem.TryGetValue(item, out var parentItem))
            {
                this.parentByItem.Remove(item);
                this.parentByItem[newItem] = new ParentItem(newItem, parentItem.Parent);

                if (this.childrenByItem.TryGetValue(parentItem.Parent, out var siblings))
                {
                    if (siblings.Children.Remove(item))
                    {
                        siblings.Children.Add(newItem);
                    }
                }
            }

            if (this.childrenByItem.TryGetValue(item, out var children))
            {
                this.childrenByItem.Remove(item);
                this.childrenByItem[newItem] = new ChildrenItem(newItem, children.Children);

                foreach (var child in children.Children)
                {
                    this.parentByItem[child] = new ParentItem(child, newItem);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified item is contained in the set.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if the specified item contains; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public bool Contains(T item)
        {
            return this.parentByItem.ContainsKey(item) || this.childrenByItem.ContainsKey(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An enumerator that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Every child is listed once through its parent entry, and roots are added after, so
            // each member appears exactly once.
            foreach (var child in this.parentByItem.Keys)
            {
                yield return child;
            }

            foreach (var parent in this.Roots)
            {
                yield return parent;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Tries to get item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="actualItem">The actual item, contains search item's walue, if found; T's default value otherwise.</param>
        /// <returns>True - if specifeed item is found; false otherwise.</returns>
        public bool TryGetItem(T item, out T actualItem)
        {
            // Returns the stored instance, which may differ from the search key when the comparer
            // treats different objects as equal.
            if (this.parentByItem.TryGetValue(item, out var parentByItemItem))
            {
                actualItem = parentByItemItem.Item;
                return true;
            }

            if (this.childrenByItem.TryGetValue(item, out var childrenByItemItem))
            {
                actualItem = childrenByItemItem.Item;
                return true;
            }

            actualItem = default(T);
            return false;
        }

        /// <summary>
        /// Pre-order, lazily evaluated: each child is yielded before its own subtree, and changing
        /// the set while enumerating will break the loop.
        /// </summary>
        private IEnumerable<T> EnumerateDescendants(T item)
        {
            foreach (var child in this.GetChildren(item))
            {
                yield return child;
                foreach (var descendant in this.GetDescendants(child))
                {
                    yield return descendant;
                }
            }
        }

        private void RemoveChildren(T item)
        {
            foreach (var child in this.GetChildren(item))
            {
                this.parentByItem.Remove(child);
            }

            this.childrenByItem.Remove(item);
        }

        /// <summary>
        /// Walks up from the proposed parent; finding the child anywhere on that chain, including
        /// the parent itself, means linking would make a cycle.
        /// </summary>
        private bool ChildIsAncestor(T parent, T child)
        {
            // A temporary entry is made so that the first check compares the parent itself with
            // the child.
            var ancestor = new ParentItem(child, parent);
            do
            {
                if (this.comparer.Equals(ancestor.Parent, child))
                {
                    return true;
                }
            }
            while (this.parentByItem.TryGetValue(ancestor.Parent, out ancestor));

            return false;
        }

        private class ParentItem
        {
            public ParentItem(T item, T parent)
            {
                this.Item = item;
                this.Parent = parent;
            }

            public T Item { get; }

            public T Parent { get; }
        }

        private class ChildrenItem
        {
            public ChildrenItem(T item, HashSet<T> children)
            {
                this.Item = item;
                this.Children = children;
            }

            public T Item { get; }

            public HashSet<T> Children { get; }
        }
    }
}
