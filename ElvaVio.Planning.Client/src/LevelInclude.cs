/*
 * Options for a level export, each written only when the caller has set it.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public sealed class LevelInclude
    {
        /// <summary>
        /// Nullable backing fields tell "never set" apart from false. The getters report false in
        /// both cases, but only an explicit value, even false, is written.
        /// </summary>
        private bool? uncategorized = null;
        private bool? inaccessibleValues = null;

        [XmlAttribute("inaccessibleValues")]
        public bool InaccessibleValues
        {
            get { return this.inaccessibleValues.GetValueOrDefault(); }
            set { this.inaccessibleValues = value; }
        }

        public bool ShouldSerializeInaccessibleValues()
        {
            return this.inaccessibleValues.HasValue;
        }

        [XmlAttribute("uncategorized")]
        public bool Uncategorized
        {
            get { return uncategorized.GetValueOrDefault(); }
            set { uncategorized = value; }
        }

        public bool ShouldSerializeUncategorized()
        {
            return uncategorized.HasValue;
        }

        [XmlAttribute("versionName")]
        public string? VersionName { get; set; }

        public bool ShouldSerializeVersionName()
        {
            return !string.IsNullOrEmpty(VersionName);
        }

        [XmlAttribute("versionID")]
        public string? VersionId { get; set; }

        /// <summary>
        /// VersionId starts as Constants.InvalidId, so the attribute appears only after a caller
        /// assigns another id.
        /// </summary>
        public bool ShouldSerializeVersionId()
        {
            return VersionId != Constants.InvalidId;
        }

        /// <summary>
        /// The serializer omits the attribute only while the value is true; the property starts as
        /// false, so a new instance writes attributes="false" unless it is set to true.
        /// </summary>
        [XmlAttribute("attributes")]
        [DefaultValue(true)]
        public bool IncludeAttributes { get; set; }

        public LevelInclude() => VersionId = Constants.InvalidId;
    }
}
