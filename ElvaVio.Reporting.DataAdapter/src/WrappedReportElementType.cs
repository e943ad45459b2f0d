using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents an unknown element type that can be replaced with a known one.
    /// </summary>
    public class WrappedReportElementType : ReportElementType
    {
        /// <summary>
        /// Stays null until Resolve succeeds; every override falls back to the base type while it
        /// is null.
        /// </summary>
        private ReportElementType wrappedType;

        /// <summary>
        /// Gets a value indicating whether this instance has been resolved and the
        /// unknown type has been replaced.
        /// </summary>
        public bool IsResolved { get; private set; }

        /// <summary>
        /// Gets the wrapped type identifier.
        /// </summary>
        public EntityIdentity WrappedTypeId { get; }

        /// <summary>
        /// Gets the name of the wrapped type, or the uninitialized type name if
        /// the type has not been resolved yet.
        /// </summary>
        public override string Name => this.wrappedType?.Name ?? UninitializedTypeName;

        /// <summary>
        /// The base name is a placeholder; Name reports UninitializedTypeName until the wrapped
        /// type is resolved.
        /// </summary>
        public WrappedReportElementType(EntityIdentity typeIdentity, EntityIdentity wrappedTypeIdentity)
            : base(typeIdentity, "##NotSet##")
        {
            if (wrappedTypeIdentity == null)
            {
                throw new ArgumentNullException(nameof(wrappedTypeIdentity));
            }

            this.WrappedTypeId = wrappedTypeIdentity;
        }

        /// <summary>
        /// Resolves the specified type by replacing the wrapped unknown type with a known one.
        /// The value must have a matching identifier with the type used to created this object.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is null. </exception>
        /// <exception cref="ArgumentException"><paramref name="type"/> has another identifier than
        /// the one used to create this object. </exception>
        public void Resolve(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Resolution happens once; later calls return without checking the identity, so a
            // mismatched type is ignored rather than rejected.
            if (this.wrappedType != null)
            {
                return;
            }

            // Identity is compared with Equals, so the resolved type must carry exactly the
            // identity given at construction.
            if (!type.Id.Equals(this.WrappedTypeId))
            {
                throw new ArgumentException("The value refers to a different type than the one wrapped by this object.", nameof(type));
            }

            this.wrappedType = type;
            this.IsResolved = true;
        }

        /// <summary>
        /// Gets the label display name for a specific label ID.
        /// </summary>
        /// <param name="id">A label ID.</param>
        /// <returns>The display name of the label or null if the label does not exist.</returns>
        public override string GetLabelDisplayName(int id)
        {
            // A null from the wrapped type also falls back to the base lookup, not only an
            // unresolved wrapper.
            return this.wrappedType?.GetLabelDisplayName(id) ?? base.GetLabelDisplayName(id);
        }

        /// <summary>
        /// Unresolved wrappers report None, the same value used for unknown types.
        /// </summary>
        public override KnownElementType KnownElementType => this.wrappedType?.KnownElementType ?? KnownElementType.None;

        public override IEnumerable<ReportElementLabelDefinition> SupportedLabels => this.wrappedType?.SupportedLabels ?? base.SupportedLabels;

        public override RequiredElementTypeSetInfo RequiredTypeSetInfo => this.wrappedType?.RequiredTypeSetInfo ?? base.RequiredTypeSetInfo;

        /// <summary>
        /// Before resolution, sorting and restriction checks see base defaults, so results can
        /// change once Resolve runs.
        /// </summary>
        public override int SortOrder => this.wrappedType?.SortOrder ?? base.SortOrder;

        public override bool IsRestricted => this.wrappedType?.IsRestricted ?? base.IsRestricted;

        public override bool IsRequiredToExplore => this.wrappedType?.IsRequiredToExplore ?? base.IsRequiredToExplore;

        public override bool PreventMultiplePerCoordinate => this.wrappedType?.PreventMultiplePerCoordinate ?? base.PreventMultiplePerCoordinate;

    }
}
