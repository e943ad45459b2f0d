namespace ElvaVio.Planning.Client
{
    using Common;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.ObjectModel;
    using System;

    /// <summary>
    /// Allows the Sequence Number attribute to be fetched from a Versions response block.
    /// </summary>
    public class VersionsContainer
    {
        /// <summary>
        /// Gets/Sets the Sequence Number attribute
        /// </summary>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the Child objects nested within the response
        /// </summary>
        [XmlElement("version")]
        public Collection<Version> Versions { get; } = new Collection<Version>();
    }
}
