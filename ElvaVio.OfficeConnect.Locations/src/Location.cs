using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations.Comparers;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// A place in a document (a book, sheet, row, column, cell or a reference to one of them),
    /// described by its <see cref="LocationInfo"/>. Locations are created and found through
    /// <see cref="LocationManager.Instance"/> and written to the document XML by
    /// <see cref="LocationSerializer"/>.
    /// </summary>
    public abstract class Location : IComparable, IComparable<Location>, IEquatable<Location>, IXmlSerializable, IDeepCloneable<Location>
    {
        /// <summary>
        /// Gets the information that describes this location.
        /// </summary>
        public ILocationInfo LocationInfo { get; protected set; }

        /// <summary>
        /// Orders kinds of locations; a lower value sorts first.
        /// </summary>
        public abstract int SortOrder { get; }

        /// <summary>
        /// Tells whether <paramref name="location"/> is of the same kind as this location.
        /// </summary>
        public abstract bool IsTypeCompatible(Location location);

        public abstract bool Equals(Location other);

        public override bool Equals(object obj)
        {
            return Equals(obj as Location);
        }

        public override int GetHashCode()
        {
            return LocationInfo?.Identity?.GetHashCode() ?? 0;
        }

        public virtual int CompareTo(object obj)
        {
            return CompareTo(obj as Location);
        }

        /// <summary>
        /// Orders locations of different kinds by <see cref="SortOrder"/>; a null sorts first.
        /// </summary>
        public virtual int CompareTo(Location other)
        {
            return LocationSortOrderComparer.Instance.Compare(this, other);
        }

        public abstract Location DeepClone();

        public XmlSchema GetSchema()
        {
            return null;
        }

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(XmlWriter writer);
    }
}
