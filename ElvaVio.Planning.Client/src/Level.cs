/*
 * Describes one level as XML attributes plus nested "level" children and an "attributes" list, so
 * XmlSerializer reads or writes a whole level tree in one pass.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class Level : IEntity
    {
        #region Attributes
        [XmlAttribute("id")]
        public string? Id { get; set; }

        [XmlAttribute("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Not serialized; returns Name unchanged.
        /// </summary>
        [XmlIgnore]
        public string? UniqueName => this.Name;

        [XmlAttribute("currency")]
        public string? Currency { get; set; }

        [XmlAttribute("shortName")]
        public string? ShortName { get; set; }

        /// <summary>
        /// Null or empty short names are left out of the XML rather than written as empty
        /// attributes, and the two availability methods below follow the same rule.
        /// </summary>
        public bool ShouldSerializeShortName()
        {
            return !string.IsNullOrEmpty(ShortName);
        }

        [XmlAttribute("availableStart")]
        public string? AvailableStart { get; set; }

        public bool ShouldSerializeAvailableStart()
        {
            return !string.IsNullOrEmpty(AvailableStart);
        }

        [XmlAttribute("availableEnd")]
        public string? AvailableEnd { get; set; }

        public bool ShouldSerializeAvailableEnd()
        {
            return !string.IsNullOrEmpty(AvailableEnd);
        }

        /// <summary>
        /// The serializer omits this attribute while the value equals YesNo.None; the
        /// workflowStatus attribute works the same way with WorkflowStatus.None.
        /// </summary>
        [XmlAttribute("isImportable")]
        [DefaultValue(YesNo.None)]
        public YesNo IsImportable { get; set; }

        [XmlAttribute("workflowStatus")]
        [DefaultValue(WorkflowStatus.None)]
        public WorkflowStatus WorkflowStatus {get; set;}

        [XmlAttribute("hasChildren")]
        public bool HasChildren { get; set; } = false;

        [XmlIgnore()]
        public bool IsUncategorized { get; private set; } = false;

        /// <summary>
        /// Stands in for IsUncategorized. It writes "1" or "0", and it reads through
        /// XmlConvert.ToBoolean, so "1", "0", "true" and "false" are accepted and any other text
        /// throws.
        /// </summary>
        [XmlAttribute("isUncategorized")]
        public string IsUncategorizedValue {
            get { return IsUncategorized ? "1" : "0"; }
            set { IsUncategorized = XmlConvert.ToBoolean(value); }
        }
        #endregion

        #region Elements
        /// <summary>
        /// There is no wrapper element: each child level appears directly as a "level" element
        /// inside this one.
        /// </summary>
        [XmlElement("level")]
        public Collection<Level> Levels { get; private set; }

        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public Collection<ValueAttribute> Attributes { get; private set; }
        #endregion Elements

        public override string ToString()
        {
            // A level named "Sales" prints as "Level Sales"; without a name the default object
            // text is returned.
            return !string.IsNullOrEmpty(this.Name) ? "Level " + this.Name : base.ToString();
        }

        /// <summary>
        /// Both collections are created here, so a new Level never exposes null lists.
        /// </summary>
        public Level()
        {
            this.Levels = new Collection<Level>();
            this.Attributes = new Collection<ValueAttribute>();
        }
    }
}
