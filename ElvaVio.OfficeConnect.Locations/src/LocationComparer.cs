using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Orders locations by <see cref="Location.CompareTo(Location)"/>; a null sorts first.
    /// </summary>
    public sealed class LocationComparer : IComparer<Location>
    {
        public static LocationComparer Instance { get; } = new LocationComparer();

        private LocationComparer()
        {
        }

        public int Compare(Location x, Location y)
        {
            // Covers two nulls as well, which must compare equal rather than return -1.
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            // Both are non-null here, so CompareTo never receives null from this comparer.
            return x.CompareTo(y);
        }
    }
}
