/*
 * Base class for sheet definitions that hold typed parts placed at locations and serialize them to
 * XML. Parts are stored in a two-level dictionary: first by the location's target identity, then
 * by the exact Location, so all parts for one target can be fetched together. Every stored part
 * has this class's handler attached to its PartLocationChanged event, which moves the part to its
 * new key when the part reports a move. Adding, replacing and removing parts keep that
 * subscription in step. XML is written as one parts wrapper with an element per part, and read
 * back by creating each part through a factory matched on the element name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using Attribute = System.Attribute;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    public abstract class SheetDefinition<TPart> : ISheetDefinition where TPart : Part
    {
        public abstract string ElementName { get; }

        public abstract ISheetDefinition DeepClone();

        /// <summary>
        /// This relies on empty inner dictionaries always being pruned by RemovePart and the move
        /// handler, so a non-empty outer dictionary means at least one part exists.
        /// </summary>
        public bool HasParts {
            get
            {
                return parts.Count > 0;
            }
        }

        /// <summary>
        /// Replaces any part already at the location. The replaced part's change handler is detached
        /// and the new part's change handler is attached.
        /// </summary>
        protected void AddOrUpdatePart(Location location, TPart part)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            Dictionary<Location, TPart> partsForLocationInfo;
            // The outer key is the target identity of the location's info. When no group exists
            // yet, one is created holding only this part.
            if (parts.TryGetValue(location.LocationInfo.TargetIdentity, out partsForLocationInfo))
            {
                TPart existing;
                if (partsForLocationInfo.TryGetValue(location, out existing))
                {
                    // Detaching before overwriting stops the replaced part from later re-inserting
                    // itself, and displacing the new part, when it reports a location change.
                    existing.PartLocationChanged -= PartLocationChanged;
                }
                partsForLocationInfo[location] = part;
            }
            else
            {
                parts[location.LocationInfo.TargetIdentity] = new Dictionary<Location, TPart> { { location, part } };
            }

            // If the part being stored was already the one at this location, it was detached
            // above, so it does not end up subscribed twice.
            part.PartLocationChanged += PartLocationChanged;
        }

        /// <summary>
        /// Unlike AddOrUpdatePart, this refuses to replace. An occupied location throws
        /// InvalidOperationException and leaves the existing part and its handler untouched.
        /// </summary>
        protected void AddPart(Location location, TPart part)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            Dictionary<Location, TPart> partsForLocationInfo;
            if (parts.TryGetValue(location.LocationInfo.TargetIdentity, out partsForLocationInfo))
            {
                if (partsForLocationInfo.ContainsKey(location))
                {
                    throw new InvalidOperationException("A part already exists in the specified location");
                }
                partsForLocationInfo[location] = part;
            }
            else
            {
                parts[location.LocationInfo.TargetIdentity] = new Dictionary<Location, TPart> { { location, part } };
            }

            part.PartLocationChanged += PartLocationChanged;
        }

        protected int PartCount
        {
            get
            {
                // Counts parts across all groups; for example, two identities holding 3 and 1
                // parts give 4.
                return parts.Sum(d => d.Value.Count);
            }
        }

        /// <summary>
        /// Detaches the handler, removes the part and drops its group once the group is empty.
        /// Returns false when nothing is stored at the location.
        /// </summary>
        public virtual bool RemovePart(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            Dictionary<Location, TPart> partsForLocationInfo;
            TPart part;
            if (parts.TryGetValue(location.LocationInfo.TargetIdentity, out partsForLocationInfo) && partsForLocationInfo.TryGetValue(location, out part))
            {
                part.PartLocationChanged -= PartLocationChanged;
                if (partsForLocationInfo.Remove(location))
                {
                    if (partsForLocationInfo.Count == 0)
                    {
                        parts.Remove(location.LocationInfo.TargetIdentity);
                    }
                    return true;
                }
            }

            return false;
        }

        public void RemoveAllParts()
        {
            // Handlers are detached before clearing so that discarded parts no longer call back
            // into this definition.
            foreach (var part in GetParts())
            {
                part.PartLocationChanged -= PartLocationChanged;
            }

            parts.Clear();
        }

        public TPart GetPart(Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            Dictionary<Location, TPart> partsForLocationInfo;
            TPart part;
            if (parts.TryGetValue(location.LocationInfo.TargetIdentity, out partsForLocationInfo) && partsForLocationInfo.TryGetValue(location, out part))
            {
                return part;
            }

            return null;
        }

        /// <summary>
        /// Returns the group's live value collection rather than a copy, so later adds or removes
        /// in that group show through. An unknown identity yields an empty sequence.
        /// </summary>
        public IEnumerable<TPart> GetParts(LocationInfoIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            Dictionary<Location, TPart> partsForLocationInfo;
            if (parts.TryGetValue(identity, out partsForLocationInfo))
            {
                return partsForLocationInfo.Values;
            }

            return Enumerable.Empty<TPart>();
        }

        public IEnumerable<TPart> GetParts()
        {
            return parts.SelectMany(p => p.Value.Values);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// An empty element is skipped. Otherwise the reader enters the element and looks only at
        /// its first child: a parts element goes to ReadPartsXml, and anything else is skipped. The
        /// reader is left after that first child, and the definition's own end tag is not consumed
        /// here.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == DocumentElementNames.PartCollectionElementName)
            {
                ReadPartsXml(reader);
            }
            else
            {
                reader.Skip();
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Writes the parts wrapper even when there are no parts, which produces an empty parts
            // element.
            WritePartsXml(writer);
        }

        private void WritePartsXml(XmlWriter writer)
        {
            writer.WriteStartElement(DocumentElementNames.PartCollectionElementName);
            foreach (var part in GetParts())
            {
                // ReadPartsXml matches this element name against a factory's Metadata.Name, so a
                // part round-trips only if some factory's name equals the part's ElementName.
                writer.WriteStartElement(part.ElementName);
                part.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void ReadPartsXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            // Loops over child nodes until the parts end tag or the end of input. Non-element
            // nodes are skipped, and MoveToContent after each step passes over whitespace and
            // comments.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // SingleOrDefault throws InvalidOperationException if two factories share the
                    // name. No match gives null, which leads to the SerializationException below.
                    var partFactory = ExportFactoryRepository.Instance.PartFactories.SingleOrDefault(f => f.Metadata.Name == reader.Name);

                    if (partFactory == null)
                    {
                        throw new SerializationException(FormattableString.Invariant($"Can't deserialize part. Unknown part type, {reader.Name}."));
                    }

                    var part = partFactory.CreateExport().Value;
                    // Called while positioned on the part's start element. The part has to consume
                    // the whole element so that the loop resumes at the next sibling.
                    part.ReadXml(reader);
                    // The part is stored at the location it read from XML. A repeated location
                    // replaces the earlier part, and a part that is not a TPart throws
                    // InvalidCastException.
                    AddOrUpdatePart(part.Location, (TPart)part);
                }
                else
                {
                    reader.Skip();
                }

                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Whatever is stored at the original location is unsubscribed and removed, and its group
        /// is pruned if empty. The moved part is then stored at its new location through
        /// AddOrUpdatePart, which re-subscribes it and replaces any part already there. If nothing
        /// was found at the original location, the part is still added at the new one.
        /// </summary>
        private void PartLocationChanged(object sender, PartLocationChangedEventArgs e)
        {
            Dictionary<Location, TPart> partsForLocationInfo;
            TPart part;
            if (parts.TryGetValue(e.OriginalLocation.LocationInfo.TargetIdentity, out partsForLocationInfo) && partsForLocationInfo.TryGetValue(e.OriginalLocation, out part))
            {
                part.PartLocationChanged -= PartLocationChanged;
                partsForLocationInfo.Remove(e.OriginalLocation);
                if (partsForLocationInfo.Count == 0)
                {
                    parts.Remove(e.OriginalLocation.LocationInfo.TargetIdentity);
                }
            }

            AddOrUpdatePart(e.Part.Location, (TPart)e.Part);
        }

        private readonly Dictionary<LocationInfoIdentity, Dictionary<Location, TPart>> parts = new Dictionary<LocationInfoIdentity, Dictionary<Location, TPart>>();
    }
}
