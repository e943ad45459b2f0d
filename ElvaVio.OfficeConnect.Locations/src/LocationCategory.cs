using System;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Groups locations that are kept apart from the others (for example suppressions or
    /// highlights). The default value, with a null <see cref="Id"/>, is the default category.
    /// </summary>
    [DebuggerDisplay("Category:{Id}")]
    public struct LocationCategory : IEquatable<LocationCategory>
    {
        public LocationCategory(string id)
        {
            Id = id;
        }

        /// <summary>
        /// The name of the category; null for the default category.
        /// </summary>
        public string Id { get; }

        public bool Equals(LocationCategory other)
        {
            return string.Equals(Id, other.Id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is LocationCategory other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : StringComparer.Ordinal.GetHashCode(Id);
        }

        public override string ToString()
        {
            return Id ?? string.Empty;
        }

        public static bool operator ==(LocationCategory left, LocationCategory right) => left.Equals(right);

        public static bool operator !=(LocationCategory left, LocationCategory right) => !left.Equals(right);
    }
}
