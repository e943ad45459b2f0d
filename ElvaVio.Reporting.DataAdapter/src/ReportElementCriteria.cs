using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A set of element identities that selects one value, such as one account in one period. Two criteria are
    /// equal when they hold the same identities in any order.
    /// </summary>
    public sealed class ReportElementCriteria : IEquatable<ReportElementCriteria>
    {
        private readonly ReportElementIdentityCollection identities;

        private readonly Lazy<long> correlationId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementCriteria"/> class.
        /// </summary>
        /// <param name="identities">The identities; repeated identities are kept once.</param>
        /// <exception cref="ArgumentNullException"><paramref name="identities"/> is <c>null</c>.</exception>
        public ReportElementCriteria(IEnumerable<ReportElementIdentity> identities)
        {
            this.identities = new ReportElementIdentityCollection(identities);
            this.identities.Lock();
            // Sorted so that the order in which the identities are given doesn't change the id.
            this.correlationId = new Lazy<long>(() => GeneralUtility.CreateDeterministicUniqueIdentifier(
                this.identities.Select(i => i.GetDeterministicUniqueIdentifier()).OrderBy(i => i)));
        }

        /// <summary>
        /// Gets the identities.
        /// </summary>
        public IEnumerable<ReportElementIdentity> ElementIdentities => this.identities;

        /// <summary>
        /// Gets the element types of the identities, each once.
        /// </summary>
        public IEnumerable<ReportElementType> ElementTypes => this.identities.ElementTypes;

        /// <summary>
        /// Gets the id that ties a requested value to this criteria; equal criteria have equal ids.
        /// </summary>
        public long CorrelationId => this.correlationId.Value;

        /// <summary>
        /// Gets or sets the caller's tag, such as the location the value is for. It isn't part of equality.
        /// </summary>
        public IObjectTag Tag { get; set; }

        /// <summary>
        /// Gets the identities of the specified element type.
        /// </summary>
        public IEnumerable<ReportElementIdentity> OfType(ReportElementType elementType)
        {
            return this.identities.OfType(elementType);
        }

        /// <summary>
        /// Determines whether the criteria hold the specified identity.
        /// </summary>
        public bool Contains(ReportElementIdentity identity)
        {
            return this.identities.Contains(identity);
        }

        /// <summary>
        /// Determines whether the criteria hold an identity of the specified element type.
        /// </summary>
        public bool ContainsType(ReportElementType elementType)
        {
            return this.identities.Contains(elementType);
        }

        public bool Equals(ReportElementCriteria other)
        {
            return other != null && this.identities.SetEquals(other.identities);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ReportElementCriteria);
        }

        public override int GetHashCode()
        {
            // XOR doesn't depend on the order of the identities.
            return this.identities.Aggregate(0, (hash, identity) => hash ^ identity.GetHashCode());
        }
    }
}
