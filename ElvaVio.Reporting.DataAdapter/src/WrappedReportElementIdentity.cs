using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// An identity that wraps the identity of another element, so that an element can be told apart from the
    /// same element added another way (see the derived classes). It has the type of the wrapped element.
    /// </summary>
    public class WrappedReportElementIdentity : ReportElementIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WrappedReportElementIdentity"/> class.
        /// </summary>
        /// <param name="wrappedElementIdentity">The identity to wrap.</param>
        public WrappedReportElementIdentity(ReportElementIdentity wrappedElementIdentity)
            : base(GeneralUtility.CheckNotNull(wrappedElementIdentity, nameof(wrappedElementIdentity)).ElementType)
        {
            this.WrappedElementIdentity = wrappedElementIdentity;
        }

        /// <summary>
        /// Gets the wrapped identity.
        /// </summary>
        public ReportElementIdentity WrappedElementIdentity { get; }

        /// <summary>
        /// Equal to a wrapper of the same class around an equal identity; never equal to the unwrapped identity.
        /// </summary>
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            return identity is WrappedReportElementIdentity wrapped
                && wrapped.GetType() == this.GetType()
                && this.WrappedElementIdentity.Equals(wrapped.WrappedElementIdentity);
        }

        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.GetType().GetHashCode(), this.WrappedElementIdentity.GetHashCode());
        }

        protected override long GetDeterministicUniqueIdentifierInternal()
        {
            return this.WrappedElementIdentity.GetDeterministicUniqueIdentifier();
        }

        /// <summary>
        /// Writes the wrapped identity.
        /// </summary>
        public override XElement ToXml()
        {
            return this.WrappedElementIdentity.ToXml();
        }
    }
}
