using System;

namespace ElvaVio.Connection
{
    /// <summary>
    /// Entry in a menu or quick drop list.
    /// </summary>
    /// <typeparam name="TValue">Type of underlying value used as key.</typeparam>
    /// <typeparam name="TDisplay">Type of display object, must have a meaningful ToString method.</typeparam>
    public class ListItem<TValue, TDisplay> : IEquatable<ListItem<TValue, TDisplay>>
        // IEquatable instead of plain Equals for simplified code
        where TValue : IEquatable<TValue>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        public TValue Value { get; }

        /// <summary>
        /// Gets the display object.
        /// </summary>
        public TDisplay Display { get; }

        /// <summary>
        /// Initializes an instance of the ListItem class with specified value and display.
        /// </summary>
        public ListItem(TValue value, TDisplay display)
        {
            Value = value;
            Display = display;
        }

        /// <inheritdoc />
        public bool Equals(ListItem<TValue, TDisplay> other)
        {
            // Casting to object skips the overloaded == operator, which calls Equals and would
            // recurse back here.
            if ((object)other == null)
            {
                return false;
            }

            // Only the values are compared; the display objects play no part in equality.
            return other.Value.Equals(Value);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Objects of any other type become null here and so compare unequal.
            return Equals(obj as ListItem<TValue, TDisplay>);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash comes from Value alone, so items that are equal by Equals always share a
            // hash code.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Determines whether two items have equal values.
        /// </summary>
        public static bool operator ==(ListItem<TValue, TDisplay> left, ListItem<TValue, TDisplay> right)
        {
            // Check for null on left side.
            if ((object)left == null)
            {
                // If null == null, true, else false
                return (object)right == null;
            }

            // A null right side reaches Equals, which returns false.
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two items have different values.
        /// </summary>
        public static bool operator !=(ListItem<TValue, TDisplay> left, ListItem<TValue, TDisplay> right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }
    }
}
