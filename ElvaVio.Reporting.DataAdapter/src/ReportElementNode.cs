using System;
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a node within the element tree of a particular data instance.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IEnumerable{ReportElementNode}" />
    /// <seealso cref="System.IEquatable{ReportElementNode}" />
    public class ReportElementNode : IEnumerable<ReportElementNode>, IEquatable<ReportElementNode>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public IReportElement<EntityIdentity> Value { get; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public ReportElementNode Parent { get; private set; }

        /// <summary>
        /// Gets the first child.
        /// </summary>
        /// <value>
        /// The first child.
        /// </value>
        public ReportElementNode FirstChild { get; private set; }

        /// <summary>
        /// Gets the last child.
        /// </summary>
        /// <value>
        /// The last child.
        /// </value>
        internal ReportElementNode LastChild { get; private set; }

        /// <summary>
        /// Gets the last sibling.
        /// </summary>
        /// <value>
        /// The last sibling.
        /// </value>
        internal ReportElementNode LastSibling
        {
            get
            {
                // A node with no following sibling is its own last sibling.
                if (NextSibling == null)
                {
                    return this;
                }

                // With a parent, this relies on Parent.LastChild, which AppendChild keeps current,
                // instead of walking the chain.
                if (Parent != null)
                {
                    return Parent.LastChild;
                }

                // Top-level nodes have no parent to cache the last node, so the chain is walked,
                // O(n) in the number of following siblings.
                var last = NextSibling;

                while (last.NextSibling != null)
                {
                    last = last.NextSibling;
                }

                return last;
            }
        }

        /// <summary>
        /// Gets the next sibling.
        /// </summary>
        /// <value>
        /// The next sibling.
        /// </value>
        public ReportElementNode NextSibling { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has children; otherwise, <c>false</c>.
        /// </value>
        public bool HasChildren => FirstChild != null;

        /// <summary>
        /// Gets a value indicating whether this instance has siblings.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has siblings; otherwise, <c>false</c>.
        /// </value>
        public bool HasSiblings => NextSibling != null;

        /// <summary>
        /// Gets a value indicating whether this instance is top level node.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has no parent; otherwise, <c>false</c>.
        /// </value>
        public bool IsTopLevelNode => Parent == null;

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public IEnumerable<ReportElementNode> Children
        {
            get
            {
                // Yields lazily along the NextSibling chain, so changes to the tree during
                // enumeration are seen.
                var child = FirstChild;

                while (child != null)
                {
                    yield return child;
                    child = child.NextSibling;
                }
            }
        }

        /// <summary>
        /// Gets the descendants.
        /// </summary>
        /// <value>
        /// The descendants.
        /// </value>
        public IEnumerable<ReportElementNode> Descendants => Enumerate(false);

        /// <summary>
        /// Gets the siblings.
        /// </summary>
        /// <value>
        /// The siblings.
        /// </value>
        public IEnumerable<ReportElementNode> Siblings
        {
            get
            {
                // Yields only the siblings after this node; earlier siblings and this node are not
                // included.
                var sibling = NextSibling;

                while (sibling != null)
                {
                    yield return sibling;
                    sibling = sibling.NextSibling;
                }
            }
        }

        /// <summary>
        /// Gets the sort order.
        /// </summary>
        /// <value>
        /// The sort order.
        /// </value>
        public int SortOrder { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementNode"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public ReportElementNode(IReportElement<EntityIdentity> node) : this(node, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementNode"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="parent">The parent.</param>
        public ReportElementNode(IReportElement<EntityIdentity> node, ReportElementNode parent)
        {
            // A null parent is allowed and makes a top-level node. Setting Parent here does not
            // link this node into the parent's children; AppendChild does that.
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            Value = node;
            Parent = parent;
        }

        internal ReportElementNode CreateFirstChild(IReportElement<EntityIdentity> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Replaces any existing FirstChild. AppendChild calls this only when there is no child
            // yet.
            FirstChild = new ReportElementNode(value, this);
            LastChild = FirstChild;

            return FirstChild;
        }

        internal ReportElementNode CreateFirstChild(ReportElementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Expects node to have no following siblings: LastChild is set to node itself, and
            // only node's Parent is rewritten.
            node.Parent = this;
            FirstChild = node;
            LastChild = FirstChild;

            return FirstChild;
        }

        internal ReportElementNode CreateNextSibling(IReportElement<EntityIdentity> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The new sibling shares this node's parent. Any existing NextSibling is replaced, so
            // this is meant for the last node of a chain.
            NextSibling = new ReportElementNode(value, Parent);
            return NextSibling;
        }

        internal ReportElementNode CreateNextSibling(ReportElementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Only node's Parent is rewritten; any siblings already following node keep theirs.
            node.Parent = Parent;
            NextSibling = node;

            return NextSibling;
        }

        /// <summary>
        /// Appends a new child node to this instance.
        /// </summary>
        /// <param name="value">The value to be appended.</param>
        /// <returns>The newly created node of <paramref name="value"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        public ReportElementNode AppendChild(IReportElement<EntityIdentity> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // LastChild is null exactly when there are no children yet.
            if (LastChild == null)
            {
                return CreateFirstChild(value);
            }

            // Appending through the cached last child keeps the cost constant, and LastChild then
            // moves to the new node.
            LastChild = LastChild.CreateNextSibling(value);
            return LastChild;
        }
        
        /// <summary>
        /// Appends the specified node as a child node to this instance.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The appended node.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        public ReportElementNode AppendChild(ReportElementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (LastChild == null)
            {
                return CreateFirstChild(node);
            }

            LastChild = LastChild.CreateNextSibling(node);
            return LastChild;
        }

        /// <summary>
        /// Appends a new sibling node to this instance.
        /// </summary>
        /// <param name="value">The value to be appended.</param>
        /// <returns>The newly created node of <paramref name="value"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        public ReportElementNode AppendSibling(IReportElement<EntityIdentity> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Going through the parent keeps Parent.LastChild current, so the new node becomes the
            // parent's last child.
            if (Parent != null)
            {
                return Parent.AppendChild(value);
            }

            // A top-level node has no LastChild cache, so LastSibling walks to the end of the
            // chain before appending.
            return LastSibling.CreateNextSibling(value);
        }

        /// <summary>
        /// Appends the specified node as a sibling node to this instance.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The appended node.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is <c>null</c>.</exception>
        public ReportElementNode AppendSibling(ReportElementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (Parent != null)
            {
                return Parent.AppendChild(node);
            }

            return LastSibling.CreateNextSibling(node);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<ReportElementNode> GetEnumerator()
        {
            // Includes this node; Descendants is the same walk without it.
            foreach (var node in Enumerate(true))
            {
                yield return node;
            }
        }

        private IEnumerable<ReportElementNode> Enumerate(bool includeSelf)
        {
            var stack = new Stack<ReportElementNode>();
            // Only this node's subtree is walked; the NextSibling of this node itself is never
            // followed. With includeSelf false and no children, null is pushed and nothing is
            // yielded.
            var current = includeSelf ? this : FirstChild;

            stack.Push(current);

            while (stack.Count > 0)
            {
                current = stack.Pop();

                // Depth-first preorder: descend through FirstChild and push each NextSibling to
                // resume after the subtree. Example: R with children A (child B) and C yields R,
                // A, B, C.
                while (current != null)
                {
                    yield return current;

                    if (current.NextSibling != null && !ReferenceEquals(current, this))
                    {
                        stack.Push(current.NextSibling);
                    }

                    current = current.FirstChild;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Value is never null because the constructor rejects it.
            return Value.Name;
        }

        /// <summary>
        /// Determines whether the specified <see cref="ReportElementNode" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ReportElementNode" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ReportElementNode" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ReportElementNode other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality uses Value only: two nodes with equal values are equal regardless of
            // parent, position or children.
            return Value.Equals(other.Value);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a derived node never equals a base node through
            // this overload, even when the values are equal.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ReportElementNode)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes Value only, matching Equals.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(ReportElementNode left, ReportElementNode right)
        {
            // Static object.Equals: true when both are null, false when only one is, and otherwise
            // Equals(object), so == also requires matching runtime types.
            return Equals(left, right);
        }
        
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(ReportElementNode left, ReportElementNode right)
        {
            return !Equals(left, right);
        }
    }
}
