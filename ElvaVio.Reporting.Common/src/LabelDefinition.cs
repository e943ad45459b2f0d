/*
 * Defines the base for label definitions that read and write themselves as XML and compare by
 * value. Subclasses supply the label kind, the XML handling, typed equality and the hash, and the
 * object overrides below route to those.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Reporting.Common
{
    public abstract class LabelDefinition : IXmlSerializable, IEquatable<LabelDefinition>
    {
        public const string ElementName = "labelDefinition";

        public int Id { get; protected set; }

        public abstract LabelType LabelType { get; }

        public abstract XmlSchema GetSchema();

        public abstract void ReadXml(XmlReader reader);
        
        public abstract void WriteXml(XmlWriter writer);

        public abstract bool Equals(LabelDefinition other);

        protected abstract int GetHashCodeInternal();

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // An object of another type becomes null through the cast, so each subclass Equals
            // must return false for null.
            return Equals(obj as LabelDefinition);
        }

        public override int GetHashCode()
        {
            return GetHashCodeInternal();
        }
    }
}
