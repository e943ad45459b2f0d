using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations.Comparers
{
    /// <summary>
    /// Orders locations by their kind (<see cref="Location.SortOrder"/>) only; a null sorts first.
    /// </summary>
    public sealed class LocationSortOrderComparer : IComparer<Location>
    {
        public static LocationSortOrderComparer Instance { get; } = new LocationSortOrderComparer();

        private LocationSortOrderComparer()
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

            // Locations of the same kind compare equal, so their relative order is left to the
            // sort used.
            return x.SortOrder.CompareTo(y.SortOrder);
        }
    }
}
