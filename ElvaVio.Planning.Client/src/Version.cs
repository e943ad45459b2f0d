namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// A version of the model (actuals, plans and the folders that group them), as exported by
    /// exportVersions, and the version selection of a time export.
    /// </summary>
    [DebuggerDisplay("Name: {Name}")]
    public class Version : IEntity, IXmlSerializable
    {
        /// <summary>
        /// Name of the element wrapping each nested version, used both for reading and for writing.
        /// </summary>
        public const string XmlElementName = "version";

        private const string OptionAttributeName = "option";
        private const string DescriptionAttributeName = "description";
        private const string IsDefaultVersionAttributeName = "isDefaultVersion";
        private const string StartVersionAttributeName = "startVersion";
        private const string EndVersionAttributeName = "endVersion";
        private const string StartPlanAttributeName = "startPlan";
        private const string EndPlanAttributeName = "endPlan";
        private const string LeftScrollAttributeName = "leftScroll";
        private const string StartScrollAttributeName = "startScroll";

        #region Properties

        /// <summary>
        /// The version id; "-1" when no version is selected.
        /// </summary>
        public string Id { get; set; } = Constants.DefaultId;

        public string Name { get; set; }

        public string ShortName { get; set; }

        /// <summary>
        /// The name also serves as the unique name, so two versions with the same name are not told
        /// apart by it.
        /// </summary>
        public string UniqueName => this.Name;

        public string Description { get; set; }

        public VersionType VersionType { get; set; }

        /// <summary>
        /// How a version is selected in a time export; Default leaves the choice to the server.
        /// </summary>
        public VersionOption Option { get; set; }

        public bool IsDefaultVersion { get; set; }

        public bool IsActualsVersion => VersionType == VersionType.Actuals;

        public string StartVersion { get; set; }

        public string EndVersion { get; set; }

        public string StartPlan { get; set; }

        public string EndPlan { get; set; }

        public string LeftScroll { get; set; }

        public string StartScroll { get; set; }

        /// <summary>
        /// The versions nested in this one (the versions of a folder).
        /// </summary>
        public Collection<Version> Versions { get; } = new Collection<Version>();

        #endregion Properties

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            // A missing id falls back to the same default as a new instance, "-1".
            Id = reader.GetAttribute(XmlNames.Id) ?? Constants.DefaultId;
            Name = reader.GetAttribute(XmlNames.Name);
            ShortName = reader.GetAttribute(XmlNames.ShortName);
            Description = reader.GetAttribute(DescriptionAttributeName);
            VersionType = VersionType.FromStringValue(reader.GetAttribute(XmlNames.Type));
            Option = Option.FromStringValue(reader.GetAttribute(OptionAttributeName));
            // A missing flag reads as false, which is why WriteXml only writes it when true.
            IsDefaultVersion = reader.GetAttributeValue<bool>(IsDefaultVersionAttributeName, false);
            StartVersion = reader.GetAttribute(StartVersionAttributeName);
            EndVersion = reader.GetAttribute(EndVersionAttributeName);
            StartPlan = reader.GetAttribute(StartPlanAttributeName);
            EndPlan = reader.GetAttribute(EndPlanAttributeName);
            LeftScroll = reader.GetAttribute(LeftScrollAttributeName);
            StartScroll = reader.GetAttribute(StartScrollAttributeName);

            // An empty element has no children to read. The final Read steps past it.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                // MoveToContent skips whitespace and comments. The loop stops at this element's
                // end tag.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.LocalName == XmlElementName)
                    {
                        var version = new Version();
                        // The child's ReadXml consumes the child's own end tag, so the loop moves
                        // straight on to the next sibling.
                        version.ReadXml(reader);
                        Versions.Add(version);
                        continue;
                    }

                    // Child elements other than versions are skipped along with their content.
                    reader.Skip();
                }
            }

            // Consumes the end tag or the empty element.
            reader.Read();
        }

        /// <summary>
        /// Writes only attributes and children. The caller writes this version's own element, which
        /// is why each nested version is wrapped here.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            WriteAttribute(writer, XmlNames.Id, Id);
            WriteAttribute(writer, XmlNames.Name, Name);
            WriteAttribute(writer, XmlNames.ShortName, ShortName);
            WriteAttribute(writer, DescriptionAttributeName, Description);
            WriteAttribute(writer, XmlNames.Type, VersionType.ToStringValue());
            WriteAttribute(writer, OptionAttributeName, Option.ToStringValue());
            if (IsDefaultVersion)
            {
                writer.WriteAttributeString(IsDefaultVersionAttributeName, XmlConvert.ToString(true));
            }
            WriteAttribute(writer, StartVersionAttributeName, StartVersion);
            WriteAttribute(writer, EndVersionAttributeName, EndVersion);
            WriteAttribute(writer, StartPlanAttributeName, StartPlan);
            WriteAttribute(writer, EndPlanAttributeName, EndPlan);
            WriteAttribute(writer, LeftScrollAttributeName, LeftScroll);
            WriteAttribute(writer, StartScrollAttributeName, StartScroll);

            foreach (var version in Versions)
            {
                writer.WriteStartElement(XmlElementName);
                version.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Null and empty values are both left out, so an empty string reads back as null.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(name, value);
            }
        }

        public override string ToString()
        {
            // Unnamed versions fall back to the type name.
            return !string.IsNullOrEmpty(this.Name) ? "Version " + this.Name : base.ToString();
        }
    }
}
