using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Base Part that is implemented by all parts.
    /// </summary>
    /// <seealso cref="IXmlSerializable" />
    /// <seealso cref="IDeepCloneable{Part}" />
    public abstract class Part : IXmlSerializable, IDeepCloneable<Part>
    {

        /// <summary>
        /// Gets the element name of the part.
        /// </summary>
        public abstract string ElementName { get; }

        /// <summary>
        /// When overridden in a derived class, provides a sub-class implementation for <see cref="DeepClone()"/>.
        /// </summary>
        /// <returns>The new <see cref="Part"/> instance.</returns>
        protected abstract Part DeepCloneInternal();

        /// <summary>
        /// Gets the Id of the part.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the location of the part.
        /// </summary>
        public Location Location
        {
            get
            {
                return this.location;
            }

            set
            {
                // A null value is rejected, so once set the location stays non-null.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                var oldLocation = this.location;
                this.location = value;
                // The change event fires only when replacing an existing location, not when the
                // first one is set.
                if (oldLocation != null)
                {
                    OnPartLocationChanged(new PartLocationChangedEventArgs(oldLocation, this));
                }
            }
        }

        private Location location;

        /// <summary>
        /// An empty delegate is attached so that raising the event needs no null check.
        /// </summary>
        internal event EventHandler<PartLocationChangedEventArgs> PartLocationChanged = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="Part"/> class.
        /// </summary>
        protected Part()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Part"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <exception cref="System.ArgumentNullException">location</exception>
        protected Part(Location location) : this()
        {
            // The field is set directly, so building a part raises no location-changed event.
            this.location = location ?? throw new ArgumentNullException(nameof(location));
        }

        /// <summary>
        /// When overridden in a derived class, raises the <see cref="PartLocationChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="PartLocationChangedEventArgs" /> that contains the event data.</param>
        protected virtual void OnPartLocationChanged(PartLocationChangedEventArgs e)
        {
            this.PartLocationChanged(this, e);
        }
        #region XML Serialization

        /// <summary>
        /// This will always return null, as mentioned by <see cref="IXmlSerializable.GetSchema"/>
        /// </summary>
        /// <returns>Always returns null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        /// <exception cref="System.ArgumentNullException">reader</exception>
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // If the reader sits on an attribute, this moves it back to the part element before
            // reading Id.
            reader.MoveToElement();
            Id = reader.GetAttributeValue<Guid>("Id");
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement(); // Read past the part element.
            reader.MoveToContent(); // skip whitespace.

            switch (reader.NodeType)
            {
                // Only a Location child directly after the start tag is read; any other first node
                // is skipped.
                case XmlNodeType.Element when reader.LocalName == "Location":
                    ReadLocationXml(reader);
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        /// <summary>
        /// Writes the attribute of the part to XML.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(
                "Id",
                XmlConvert.ToString(Id));

            WriteLocationXml(writer);
        }
        #endregion // XML Serialization

        /// <summary>
        /// Creates a new <see cref="Part" /> which is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public Part DeepClone()
        {
            var part = DeepCloneInternal();
            // The clone keeps the same Id as the source, unlike a new part, which gets a fresh
            // Guid.
            part.Id = this.Id;
            return part;
        }

        #region Location Deserialization

        private void WriteLocationXml(XmlWriter writer)
        {
            // The cast relies on an explicit conversion from Location to LocationSerializer; a
            // null result means no location is written.
            var locationSerializer = (LocationSerializer)this.Location;
            locationSerializer?.WriteXml(writer);
        }

        private void ReadLocationXml(XmlReader reader)
        {
            var locationSerializer = new LocationSerializer();
            locationSerializer.ReadXml(reader);

            // The setter is used, so a part that already had a location raises PartLocationChanged
            // while being read.
            this.Location = locationSerializer.ToLocation();
        }
        #endregion // Location Deserialization
    }
}
