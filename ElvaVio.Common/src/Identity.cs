using System;
using System.Xml.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// Identity object common for all systems.
    /// </summary>
    public abstract class Identity : IEquatable<Identity>
    {
        /// <summary>
        /// Cached at the first call, so a derived identity must not change any field its hash
        /// depends on after that, or dictionary lookups fail.
        /// </summary>
        private int? hashCode;

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public sealed override int GetHashCode()
        {
            if (!this.hashCode.HasValue)
            {
                this.hashCode = this.GetHashCodeInternal();
            }

            return this.hashCode.Value;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public sealed override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Non-identity objects are never equal; the typed comparison is left to the derived
            // class.
            return (obj as Identity) != null && this.Equals((Identity)obj);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(Identity left, Identity right)
        {
            // Casting to object avoids calling this operator again; two nulls are equal, one null
            // is not.
            if ((object)left == null)
            {
                return (object)right == null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(Identity left, Identity right)
        {
            return !(left == right);
        }

        /// <summary>
        /// When implemented in a derived class provides custom implementation for GetHashCode.
        /// This method is called only once.
        /// </summary>
        /// <returns>The hash code for the identity.</returns>
        protected abstract int GetHashCodeInternal();

        /// <summary>
        /// When implemented in a derived class checks if the identity equals the other specified identity.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>True - if this identity equals the one specified; false otherwise.</returns>
        public abstract bool Equals(Identity other);

        /// <summary>
        /// Returns an XElement that represents the identity.
        /// </summary>
        /// <returns>The XML representation of the identity.</returns>
        public abstract XElement ToXml();
    }
}
