using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a component of problem space in which an exploration <see cref="Analysis"/> takes place.
    /// </summary>
    /// <seealso cref="System.IEquatable{ReportElementType}" />
    [DebuggerDisplay("Name:{" + nameof(Name) + "}")]
    public class ReportElementType : IEquatable<ReportElementType>
    {
        /// <summary>
        /// Indicates that the type name has not been initialized.
        /// </summary>
        public const string UninitializedTypeName = "##NotSet##";

        /// <summary>
        /// The identity is the sole basis of equality and hashing; the name is not compared.
        /// </summary>
        private readonly EntityIdentity id;

        private readonly string name;

        /// <summary>
        /// Gets a value indicating whether this instance can be added as a grouping.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be added as a grouping; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// Default value is <c>true</c>.
        /// </remarks>
        public virtual bool CanGroup { get; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementType" /> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="name">The type name.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="identity" /> is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException">Value can't be null or empty. - name</exception>
        public ReportElementType(EntityIdentity identity, string name)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // An empty name is rejected as well as null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            // Name and the other virtual properties may be overridden by derived types; none of
            // them take part in equality.
            this.id = identity;
            this.name = name;
        }

        /// <summary>
        /// Gets the identity.
        /// </summary>
        /// <value>
        /// The identity.
        /// </value>
        public EntityIdentity Id => this.id;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public virtual string Name => this.name;

        /// <summary>
        /// Gets a value indicating whether the report element type is required to be explored in every query explicitly.
        /// </summary>
        /// <value>
        /// <c>true</c> if this report element is required to be explored; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsRequiredToExplore { get; }

        /// <summary>
        /// Gets the supported members.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public virtual IEnumerable<ReportElementLabelDefinition> SupportedLabels => Enumerable.Empty<ReportElementLabelDefinition>();

        /// <summary>
        /// Gets a value indicating whether to prevent more than once when exploring an analysis.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has restrictions on usage per coordinate; otherwise, <c>false</c>.
        /// </value>
        public virtual bool PreventMultiplePerCoordinate { get; }

        /// <summary>
        /// Gets display name for the specified identity.
        /// </summary>
        /// <param name="id">The identity.</param>
        /// <returns>Display name of the member identified by <paramref name="id" />.</returns>
        public virtual string GetLabelDisplayName(int id)
        {
            // The base type has no labels, so every id maps to an empty string. Types that return
            // SupportedLabels override this.
            return string.Empty;
        }

        /// <summary>
        /// Gets the sort order.
        /// </summary>
        /// <value>
        /// The sort order.
        /// </value>
        /// <remarks>
        /// The default value is <see cref="int.MaxValue"/>.
        /// </remarks>
        public virtual int SortOrder { get; } = int.MaxValue;

        /// <summary>
        /// Gets a value indicating whether this <see cref="ReportElementType"/> is restricted from being added directly by a user.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is restricted; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsRestricted { get; } = false;

        /// <summary>
        /// Gets the required element type set information.
        /// </summary>
        /// <value>
        /// The required element information.
        /// </value>
        public virtual RequiredElementTypeSetInfo RequiredTypeSetInfo { get; } = null;

        /// <summary>
        /// Gets the known type of the element.
        /// </summary>
        /// <value>
        /// The type of the element.
        /// </value>
        public virtual KnownElementType KnownElementType { get; } = KnownElementType.None;

        /// <summary>
        /// Determines whether the specified <see cref="ReportElementType" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ReportElementType" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ReportElementType" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ReportElementType other)
        {
            if (other == null)
            {
                return false;
            }

            // Types with the same id are equal even if their names or runtime classes differ.
            return this.id.Equals(other.id);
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
            // The as cast accepts any subclass, so equality does not depend on the runtime type.
            var other = obj as ReportElementType;

            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the id only, matching Equals; the HashSet in ReportElementIdentityCollection
            // depends on this.
            return this.id.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(ReportElementType left, ReportElementType right)
        {
            // A null left operand is equal only to a null right operand. ReferenceEquals avoids
            // re-entering this operator, and a null right operand makes Equals return false.
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(ReportElementType left, ReportElementType right)
        {
            // Defined through == so the two operators cannot disagree.
            return !(left == right);
        }
    }
}
