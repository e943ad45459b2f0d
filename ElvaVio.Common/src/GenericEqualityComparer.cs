using System;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides a generic equality comparer instance based on the <see cref="IEqualityComparer{T}"/>
    /// interface.
    /// </summary>
    /// <typeparam name="T">The type of instances to compare.</typeparam>
    public class GenericEqualityComparer<T>
        : IEqualityComparer<T>
    {
        /// <summary>
        /// This is always set by the constructors.
        /// </summary>
        private Func<T, object> getValue;
        /// <summary>
        /// This stays null with the one-argument constructor, in which case only the first value is
        /// compared.
        /// </summary>
        private Func<T, object> getValue2;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericEqualityComparer{T}"/> class.
        /// </summary>
        /// <param name="getValue">The method that retrieves the value to compare.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="getValue"/> is <see langword="null"/>.
        /// </exception>
        public GenericEqualityComparer(Func<T, object> getValue)
        {
            if (getValue == null)
                throw new ArgumentNullException("getValue");

            this.getValue = getValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericEqualityComparer{T}"/> class.
        /// </summary>
        /// <param name="getValue">The method that retrieves the first value to compare.</param>
        /// <param name="getValue2">The method that retrieves the second value to compare.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="getValue"/> is <see langword="null"/>.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="getValue2"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        public GenericEqualityComparer(Func<T, object> getValue, Func<T, object> getValue2)
            :this(getValue)
        {
            if (getValue2 == null)
                throw new ArgumentNullException("getValue2");

            this.getValue2 = getValue2;
        }

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first compared item.</param>
        /// <param name="y">The second compared item.</param>
        /// <returns><see langword="true"/> when the first item is equal to the other item; otherwise, <see langword="false"/>.</returns>
        public bool Equals(T x, T y)
        {
            var firstValuesEqual = Equals(x, y, getValue);
            // With no second selector this side is true, so equality depends on the first value
            // alone.
            var secondValuesEqual = getValue2 == null || Equals(x, y, getValue2);

            return firstValuesEqual && secondValuesEqual;
        }

        private static bool Equals(T x, T y, Func<T, object> getValue)
        {
            var valX = getValue(x);
            var valY = getValue(y);
            // Reference equality short-circuits, which covers both selectors returning null. Boxed
            // value types reach Equals because each boxing makes a new reference.
            if (valX == valY)
                return true;
            if (valX == null || valY == null)
                return false;
            // The virtual Equals of the selected value is used, so a value type compares by
            // content and a reference type uses its own override.
            return valX.Equals(valY);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The object for which a hash code is to be returned.</param>
        /// <returns>
        /// <para>A hash code for the specified object.</para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// 0 if the object or its compared value is <see langword="null" />.
        /// </para>
        /// </returns>
        public int GetHashCode(T obj)
        {
            // Both null and a null selected value hash to 0, which stays consistent with Equals.
            if (obj == null)
                return 0;

            // Only the first selector is hashed. That is enough, because objects that are equal
            // must match on it, and it keeps the hash consistent with Equals.
            var value = getValue(obj);
            return value == null ? 0 : value.GetHashCode();
        }
    }
}
