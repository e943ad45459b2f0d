using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a collection of distinct report element identities.
    /// </summary>
    public sealed class ReportElementIdentityCollection : IEnumerable<ReportElementIdentity>
    {
        /// <summary>
        /// Every mutating method below keeps elementTypes in step with this: a type is present in
        /// elementTypes exactly when at least one identity here carries it.
        /// </summary>
        private readonly DistinctCollection<ReportElementIdentity> identities = new DistinctCollection<ReportElementIdentity>();        

        /// <summary>
        /// A HashSet, so each type appears once however many identities share it, and
        /// Contains(ReportElementType) is a hash lookup rather than a scan of identities.
        /// </summary>
        private readonly HashSet<ReportElementType> elementTypes = new HashSet<ReportElementType>();

        /// <summary>
        /// Gets a value indicating whether this instance is locked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is locked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Gets the element types represented in this instance.
        /// </summary>
        /// <value>
        /// The element types.
        /// </value>
        public IEnumerable<ReportElementType> ElementTypes => elementTypes;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementIdentityCollection"/> class.
        /// </summary>
        public ReportElementIdentityCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementIdentityCollection"/> class.
        /// </summary>
        /// <param name="identities">The identities.</param>
        public ReportElementIdentityCollection(IEnumerable<ReportElementIdentity> identities)
        {
            // A new instance is never locked, so only a null sequence can make this throw
            // (ArgumentNullException).
            AddRange(identities);
        }

        /// <summary>
        /// Adds the specified identity.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="identity"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">The instance has been locked and therefore no more items can be added.</exception>
        public void Add(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // The null check comes first, so a null argument on a locked collection reports
            // ArgumentNullException, not InvalidOperationException.
            if (IsLocked)
            {
                throw new InvalidOperationException("New identities can't be added after the collection has been locked.");
            }

            this.identities.Add(identity);
            // Recorded on every add; the HashSet ignores a type that is already present.
            this.elementTypes.Add(identity.ElementType);
        }

        /// <summary>
        /// Adds the range of identities to this collection.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="identities"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">The instance has been locked and therefore no more items can be added.</exception>
        public void AddRange(IEnumerable<ReportElementIdentity> identities)
        {
            if (identities == null)
            {
                throw new ArgumentNullException(nameof(identities));
            }

            // Checked before enumerating, so a locked collection throws without reading the
            // sequence at all.
            if (IsLocked)
            {
                throw new InvalidOperationException("New identities can't be added after the collection has been locked.");
            }

            foreach (var identification in identities)
            {
                // Items go through Add one by one, so a null element throws partway through and
                // the items before it stay added.
                Add(identification);
            }
        }

        /// <summary>
        /// Removes all identities from this collection.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The instance has been locked and therefore no more items can be cleared.</exception>
        public void Clear()
        {
            if (IsLocked)
            {
                throw new InvalidOperationException("The collection can't be cleared after it has been locked.");
            }

            // Both are cleared together so ElementTypes never reports a type with no identity.
            this.identities.Clear();
            this.elementTypes.Clear();
        }

        /// <summary>
        /// Removes the specified identity.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="identity"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">The instance has been locked and therefore no more items can be removed.</exception>
        public void Remove(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            if (IsLocked)
            {
                throw new InvalidOperationException("Identities can't be removed after the collection has been locked.");
            }

            this.identities.Remove(identity);

            // The type is dropped only when no remaining identity has it. This scans every
            // identity, so the cost grows with Count. An identity that was not present still
            // clears its type if no identity of that type remains.
            if (this.identities.Any(id => id.ElementType.Equals(identity.ElementType)) == false)
            {
                this.elementTypes.Remove(identity.ElementType);
            }
        }

        /// <summary>
        /// Removes the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="type"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException">The instance has been locked and therefore no more items can be removed.</exception>
        public void Remove(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (IsLocked)
            {
                throw new InvalidOperationException("Identities can't be removed after the collection has been locked.");
            }

            // Removes every identity of the type and then the type itself, keeping both sets in
            // step.
            this.identities.RemoveAll(id => id.ElementType.Equals(type));
            this.elementTypes.Remove(type);
        }

        /// <summary>
        /// Determines whether this instance contains the specified identity.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>
        ///   <c>true</c> if this instance contain the specified identity; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="identity"/> is <c>null</c>.</exception>
        public bool Contains(ReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            return this.identities.Contains(identity);
        }

        /// <summary>
        /// Determines whether this instance contains the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if this instance contain the specified type; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="type"/> is <c>null</c>.</exception>
        public bool Contains(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Answered from elementTypes, so it stays accurate only while the two sets are kept in
            // step.
            return this.elementTypes.Contains(type);
        }

        /// <summary>
        /// Gets the identity of the specified <see paramref="elementType" />.
        /// </summary>
        /// <param name="elementType">The element type.</param>
        /// <returns>The collection</returns>
        public IEnumerable<ReportElementIdentity> OfType(ReportElementType elementType)
        {
            // Lazily evaluated, so the result reflects the collection at enumeration time. A null
            // elementType yields an empty sequence rather than throwing, because
            // ReportElementType.Equals returns false for null.
            return this.identities.Where(e => e.ElementType.Equals(elementType));
        }

        /// <summary>
        /// Gets the number of identities in this instance.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count => this.identities.Count;

        /// <summary>
        /// Locks this instance.
        /// </summary>
        /// <remarks>
        /// Freezes this instance and prevents any adding of identities after this method is called once.
        /// </remarks>
        public void Lock()
        {
            // One-way: nothing in this class sets IsLocked back to false. Reads, Contains and
            // enumeration still work after locking.
            this.IsLocked = true;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<ReportElementIdentity> GetEnumerator()
        {
            return this.identities.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.identities.GetEnumerator();
        }

        /// <summary>
        /// Determines whether the specified instance is equal to the current instance, disregarding order.
        /// </summary>
        /// <param name="other">The instance to compare with</param>
        /// <returns>True if the specified instance's <see cref="identities"/> are equal to this instance's <see cref="identities"/>.</returns>
        public bool SetEquals(ReportElementIdentityCollection other)
        {
            if (other == null)
            {
                // Null compares as unequal rather than throwing.
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            
            // Lock state is not part of the comparison. The count check rejects collections of
            // different size before the element-by-element comparison.
            return this.identities.Count == other.identities.Count && this.identities.SetEquals(other.identities);
        }
    }
}
