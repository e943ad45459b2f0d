/*
 * Adds currentVersion and obsolete attributes to a reply, each written only when present.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public abstract class MetadataResponse : Response
    {
        /// <summary>
        /// Stays null until set, so obsolete is written only after an explicit assignment, even of
        /// false, while the getter reports false when unset.
        /// </summary>
        private bool? obsolete;

        [XmlAttribute("currentVersion")]
        public string? CurrentVersion { get; set; }

        public bool ShouldSerializeCurrentVersion()
        {
            return !string.IsNullOrEmpty(CurrentVersion);
        }

        [XmlAttribute("obsolete")]
        public bool Obsolete
        {
            get { return obsolete.GetValueOrDefault(); }
            set { obsolete = value; }
        }

        public bool ShouldSerializeObsolete()
        {
            return obsolete.HasValue;
        }
    }
}
