namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ElvaVio.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// A collection of <see cref="ReportElementIdentity"/> instances that represent locations.
    /// </summary>
    public class PrimaryElementSet
        : IEquatable<PrimaryElementSet>,
          IEnumerable<ReportElementIdentity>,
          IDeepCloneable<PrimaryElementSet>
    {
        /// <summary>
        /// The set drops duplicate identities, so equality and hashing depend only on which
        /// elements are present, not on their order or count.
        /// </summary>
        private readonly HashSet<ReportElementIdentity> elements;

        /// <summary>
        /// Creates a new instance of the <see cref="PrimaryElementSet"/> class.
        /// </summary>
        /// <param name="elements">A collection of <see cref="ReportElementIdentity"/> instances that make up the location.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="elements"/> is null.</exception>
        public PrimaryElementSet(IEnumerable<ReportElementIdentity> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }
 
            // Copies the input into a new set, so later changes to the caller's sequence do not
            // affect this location.
            this.elements = new HashSet<ReportElementIdentity>(elements);
        }

        /// <summary>
        /// Determines if the element is contained within the location.
        /// </summary>
        public bool Contains(ReportElementIdentity element)
        {
            return this.elements.Contains(element);
        }

        /// <inheritdoc />
        public PrimaryElementSet DeepClone()
        {
            // The new set holds the same identity instances; only the container is new.
            return new PrimaryElementSet(this.elements);
        }

        /// <inheritdoc />
        public bool Equals(PrimaryElementSet other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares contents regardless of order, so two sets built from the same identities in
            // a different order are equal.
            return other.elements.SetEquals(this.elements);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as PrimaryElementSet);
        }

        /// <inheritdoc />
        public IEnumerator<ReportElementIdentity> GetEnumerator()
        {
            return this.elements.GetEnumerator();
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash must agree with SetEquals, so the combine has to give the same result
            // whatever order the set enumerates in.
            return GeneralUtility.CombineHashCodes(this.elements);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
