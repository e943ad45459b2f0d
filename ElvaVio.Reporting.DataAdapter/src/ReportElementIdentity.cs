using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides the base class for identities of report elements: an identity within the element type it belongs to.
    /// </summary>
    public abstract class ReportElementIdentity : EntityIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementIdentity"/> class.
        /// </summary>
        /// <param name="elementType">The type of the element with this identity.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elementType"/> is <c>null</c>.</exception>
        protected ReportElementIdentity(ReportElementType elementType)
        {
            this.ElementType = elementType ?? throw new ArgumentNullException(nameof(elementType));
        }

        /// <summary>
        /// Gets the type of the element with this identity.
        /// </summary>
        public ReportElementType ElementType { get; }

        /// <summary>
        /// Identities are equal when their element types are equal and the derived class finds them equal.
        /// </summary>
        public sealed override bool Equals(Identity other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other is ReportElementIdentity identity
                && this.ElementType.Equals(identity.ElementType)
                && this.EqualsInternal(identity);
        }

        /// <summary>
        /// When implemented in a derived class, checks if this identity equals another identity of the same element type.
        /// </summary>
        protected abstract bool EqualsInternal(ReportElementIdentity identity);

        /// <summary>
        /// Gets a number that identifies the element and that doesn't change between runs of the program.
        /// </summary>
        public long GetDeterministicUniqueIdentifier()
        {
            return this.GetDeterministicUniqueIdentifierInternal();
        }

        /// <summary>
        /// When overridden in a derived class, computes the deterministic unique identifier. The base uses the hash code.
        /// </summary>
        protected virtual long GetDeterministicUniqueIdentifierInternal()
        {
            return this.GetHashCode();
        }
    }
}
