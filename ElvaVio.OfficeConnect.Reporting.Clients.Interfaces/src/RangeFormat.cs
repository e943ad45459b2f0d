/*
 * Immutable cell colour format that holds either a colour value or a colour index and compares by
 * value. ColorFromInt treats anything up to 56 as an index and anything larger as a colour, and
 * leaves the other field zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    [DebuggerDisplay("{ColorIndex}:{Color}")]
    public class RangeFormat : IEquatable<RangeFormat>
    {
        const int ColorIndexMax = 56;

        public int Color { get; }
        public int ColorIndex { get; }

        public RangeFormat(int color, int colorIndex)
        {
            Color = color;
            ColorIndex = colorIndex;
        }

        public static RangeFormat ColorFromInt(int color)
        {
            // Example: 3 gives RangeFormat(0, 3) and 255 gives RangeFormat(255, 0); negative
            // inputs also count as an index.
            return (color <= ColorIndexMax) ? new RangeFormat(0, color) : new RangeFormat(color, 0);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RangeFormat);
        }

        public bool Equals(RangeFormat other)
        {
            return other != null &&
                   Color == other.Color &&
                   ColorIndex == other.ColorIndex;
        }

        public override int GetHashCode()
        {
            var hashCode = 501184268;
            // Multiply-and-add over both fields keeps equal formats hashing equally; overflow
            // wraps in the default unchecked context.
            hashCode = hashCode * -1521134295 + Color.GetHashCode();
            hashCode = hashCode * -1521134295 + ColorIndex.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(RangeFormat left, RangeFormat right)
        {
            // EqualityComparer handles null first: two nulls are equal and a single null is not.
            return EqualityComparer<RangeFormat>.Default.Equals(left, right);
        }

        public static bool operator !=(RangeFormat left, RangeFormat right)
        {
            return !(left == right);
        }
    }
}
