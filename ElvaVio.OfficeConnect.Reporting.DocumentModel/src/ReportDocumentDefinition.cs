/*
 * Holds the report-level state of a document and turns it into XML and back: version and revision,
 * criteria, dates, suppression flags, options, per-adapter report settings, and a map from group
 * entities to the sheet and group pairs that use them. OnSheetAdded and OnSheetRemoved keep that
 * map up to date from each sheet's ReportSheetDefinition. WriteGroups writes the map and
 * ReadGroups rebuilds it. ReadXml hands each child element to ReadElements by name, so child order
 * does not matter when reading, while WriteXml always writes one fixed order. DeepClone copies
 * everything, with or without the group map.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Report specific properties.
    /// </summary>
    [SerializationName("reportDocumentDefinition", typeof(IDocumentDefinition))]
    public class ReportDocumentDefinition : IDocumentDefinition, ICriteriaDefinition
    {
        /// <summary>
        /// These element and attribute names are shared by WriteXml and ReadElements. Renaming one
        /// changes the stored format, and documents that still use the old name no longer fill that
        /// member, because ReadElements skips names it does not know.
        /// </summary>
        private const string PropertiesElementName = "properties";
        private const string VersionAttributeName = "version";
        private const string RevisionAttributeName = "revision";
        private const string CriteriaElementName = "criteria";
        private const string IsCriteriaEnabledAttributeName = "isCriteriaEnabled";
        private const string ReportDateElementName = "reportDate";
        private const string LastRefreshTimeElementName = "lastRefreshTime";
        private const string ReportSettingsElementName = "adapterReportOptions";
        private const string ReportSettingElementName = "option";
        private const string SuppressionsAttributeName = "suppressions";
        private const string OptionsElementName = "options";
        private const string IsHiddenLocationsActiveElementName = "areLocationsHidden";
        /// <summary>
        /// Maps each group entity to the set of (sheet id, group id) correlations that refer to it.
        /// Entries are added when a sheet is added or when XML is read, and RemoveGroupInfo drops
        /// an entry once its last correlation is gone.
        /// </summary>
        private Dictionary<GroupEntity, HashSet<ReportGroupSheetCorrelation>> groups =
            new Dictionary<GroupEntity, HashSet<ReportGroupSheetCorrelation>>();

        /// <summary>
        /// Gets or sets the document model version of the report.
        /// </summary>
        public int Version { get; set; } = ReportDocumentVersion.LatestVersion;

        /// <summary>
        /// Gets or sets the report revision. We incrememt on every refresh.
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// Gets or sets the report date.
        /// </summary>
        public DateTime ReportDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Gets or sets the report criteria.
        /// </summary>
        public ReportCriteria Criteria { get; set; }

        /// <summary>
        /// Gets the cached report settings.
        /// </summary>
        public ReportSettingsCollection ReportSettings { get; private set; } = new ReportSettingsCollection();

        /// <summary>
        /// Gets or sets how to supress data.
        /// </summary>
        public ReportSuppressions Suppressions { get; set; } = ReportSuppressions.ZeroRows | ReportSuppressions.BlankRows;

        /// <summary>
        /// Gets a value indicating whether the criteria are actively being used for filtering.
        /// </summary>
        public bool IsCriteriaEnabled { get; set; }

        /// <summary>
        /// Gets or sets the last time that the report's data was refreshed.
        /// </summary>
        public DateTime LastRefreshTime { get; set; }

        /// <summary>
        /// Gets the options for this Excel Report
        /// </summary>
        public ReportOptions Options { get; private set; }

        /// <summary>
        /// Gets or sets whether the report is to hide hidden locations.
        /// </summary>
        public bool AreLocationsHidden { get; set; }

        /// <summary>
        /// Gets the group entities.
        /// </summary>
        internal IEnumerable<GroupEntity> GroupEntities => this.groups.Keys;

        /// <summary>
        /// Gets a value indicating whether we have any groups defined.
        /// </summary>
        public bool HasGroups => this.groups.Count > 0;

        /// <summary>
        /// Creates an empty instance of the <see cref="ReportDocumentDefinition"/> class.
        /// </summary>
        public ReportDocumentDefinition()
        {
            // ReadXml fills Options in place and DeepClone copies it, so Options must not be null.
            // This constructor therefore starts it as an empty ReportOptions.
            this.Options = new ReportOptions();
        }

        /// <summary>
        /// Creates an instance of the <see cref="ReportDocumentDefinition"/> with the ReportDate initializaed to the 
        /// report date specified.
        /// </summary>
        /// <param name="reportDate">The report date.</param>
        /// <param name="adapterId">The id of the primary adapter.</param>
        /// <param name="reportOptions">The report options.</param>
        public ReportDocumentDefinition(DateTime reportDate, int adapterId, ReportOptions reportOptions)
        {
            this.ReportDate = reportDate;

            // Query available settings. This seeds the model with empty options that as such not need null checks.
            var settings = new AdapterReportSettings(adapterId, DataAdapter.GetReportSettings(adapterId));
            // Seeds the collection with the primary adapter's settings, so that a later
            // GetOrAddReportSettings call for this adapter finds an entry without asking the
            // adapter again.
            this.ReportSettings.Add(settings);
            // A null reportOptions is rejected here, while the default constructor supplies an
            // empty ReportOptions. Options has a private setter, so only the constructors and
            // DeepClone replace it.
            this.Options = reportOptions ?? throw new ArgumentNullException(nameof(reportOptions));
        }

        /// <summary>
        /// Gets or adds report settings for the adapter.
        /// </summary>
        public IReportSettings GetOrAddReportSettings(int adapterId)
        {
            // SingleOrDefault returns null when no entry has this adapter id, and throws
            // InvalidOperationException if the collection holds more than one entry for it.
            var settings = this.ReportSettings.SingleOrDefault(s => s.AdapterId == adapterId)?.ReportSettings;
            if (settings == null)
            {
                // When nothing is found, the adapter is asked for its settings. The new entry is
                // kept only if it carries settings, so a null result goes back to the caller
                // without being stored, and the next call asks the adapter again.
                var add = new AdapterReportSettings(adapterId, DataAdapter.GetReportSettings(adapterId));
                settings = add.ReportSettings;
                if (settings != null)
                {
                    this.ReportSettings.Add(add);
                }
            }

            return settings;
        }

        internal void UpdateGroupKey((GroupEntity oldKey, GroupEntity newKey) keys)
        {
            // Both halves of the tuple must be non-null; a null in either one is reported as the
            // whole keys argument.
            if (keys.oldKey == null || keys.newKey == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // Equal keys point to the same entry, so there is nothing to move.
            if (keys.oldKey.Equals(keys.newKey))
            {
                return;
            }

            // If oldKey is not in the map, nothing changes. newKey must not already be a key,
            // because Dictionary.Add throws ArgumentException for a duplicate key.
            if (this.groups.TryGetValue(keys.oldKey, out var hashSet))
            {
                this.groups.Remove(keys.oldKey);
                this.groups.Add(keys.newKey, hashSet);
            }
        }

        #region IDocumentDefinition implementation

        /// <inheritdoc />
        public string ElementName => "reportDocumentDefinition";

        /// <inheritdoc />
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // No schema is returned; the format is defined only by WriteXml and ReadXml.
            return null;
        }

        /// <inheritdoc />
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Position the object to be processed.
            reader.MoveToElement();
            // An empty element has no children, so it is skipped and every property keeps its
            // current value.
            if (reader.IsEmptyElement)
            {
                reader.Skip();

                return;
            }

            // Start reading the object.
            reader.ReadStartElement();
            reader.MoveToContent(); // Move to the next element

            // Read the elements while we are inside the element
            while (!(reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None))
            {
                // ReadElements is expected to move the reader past the whole element; if it did
                // not, the reader would stay on the same node and this loop would never move on.
                // Text, whitespace and comments between children are skipped.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    this.ReadElements(reader);
                    continue;
                }

                reader.Skip();
            }

            // Reads the closing tag, so the caller's reader ends up just after this element.
            reader.ReadEndElement();
        }

        /// <inheritdoc />
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The scalar properties are written as attributes of a single properties element.
            // Suppressions is stored as the integer value of its combined flags; for example, the
            // default ZeroRows | BlankRows is written as one number.
            writer.WriteStartElement(PropertiesElementName);
            writer.WriteAttributeString(VersionAttributeName, XmlConvert.ToString(this.Version));
            writer.WriteAttributeString(RevisionAttributeName, XmlConvert.ToString(this.Revision));
            writer.WriteAttributeString(IsCriteriaEnabledAttributeName, XmlConvert.ToString(this.IsCriteriaEnabled));
            writer.WriteAttributeString(SuppressionsAttributeName, XmlConvert.ToString((int)this.Suppressions));
            writer.WriteEndElement();

            // Criteria is optional. When it is null, no criteria element is written, and reading
            // the document leaves Criteria as it was, which is null for a new instance.
            if (this.Criteria != null)
            {
                writer.WriteStartElement(CriteriaElementName);
                this.Criteria.WriteXml(writer);
                writer.WriteEndElement();
            }

            // ReportDate is written without any time-zone conversion. LastRefreshTime is converted
            // to UTC here and back to local time in ReadElements, so the refresh time comes back
            // as the same instant on a machine in another time zone.
            writer.WriteElementString(
                ReportDateElementName,
                XmlConvert.ToString(this.ReportDate, XmlDateTimeSerializationMode.Unspecified));
            writer.WriteElementString(
                LastRefreshTimeElementName,
                XmlConvert.ToString(this.LastRefreshTime.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));

            // Options writes its own content inside an options element, and ReadElements passes
            // that element back to Options.ReadXml.
            writer.WriteStartElement(OptionsElementName);
            this.Options.WriteXml(writer);
            writer.WriteEndElement();

            // Groups, the hidden-locations flag and the adapter settings come last. This order
            // matters only when writing, because ReadElements matches children by name.
            this.WriteGroups(writer);
            writer.WriteElementString(IsHiddenLocationsActiveElementName, XmlConvert.ToString(this.AreLocationsHidden));
            this.WriteReportSettingsXml(writer);
        }
        #endregion

        #region IDeepCloneable<IDocumentDefinition> implementation
        /// <summary>
        /// A full copy that includes the map of group-to-sheet correlations.
        /// </summary>
        public IDocumentDefinition DeepClone()
        {
            return DeepClone(true);
        }

        /// <summary>
        /// The clone starts with an empty group map, so HasGroups is false until sheets are added
        /// or groups are read.
        /// </summary>
        public IDocumentDefinition DeepCloneWithoutGroups()
        {
            return DeepClone(false);
        }

        private IDocumentDefinition DeepClone(bool includeGroups)
        {
            // The clone is built with the default constructor, and the fresh Options it creates is
            // then replaced by a deep copy. With includeGroups, a new dictionary and new sets are
            // filled with DeepClone results, so adding to or removing from the clone's map or sets
            // does not affect this instance.
            ReportDocumentDefinition clone = new ReportDocumentDefinition()
            {
                ReportDate = this.ReportDate,
                AreLocationsHidden = this.AreLocationsHidden,
                Criteria = this.Criteria?.DeepClone() as ReportCriteria,
                IsCriteriaEnabled = this.IsCriteriaEnabled,
                LastRefreshTime = this.LastRefreshTime,
                ReportSettings = this.ReportSettings.DeepClone(),
                Version = this.Version,
                Revision = this.Revision,
                Suppressions = this.Suppressions,
                Options = this.Options.DeepClone(),
                groups = includeGroups ?
                    this.groups.ToDictionary(
                        e => e.Key.DeepClone(),
                        e => new HashSet<ReportGroupSheetCorrelation>(e.Value.Select((v) => v.DeepClone())))
                    : new Dictionary<GroupEntity, HashSet<ReportGroupSheetCorrelation>>()
            };

            return clone;
        }
        #endregion

        #region IDocumentDefinition implementation
        /// <inheritdoc />
        public void OnSheetAdded(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // A sheet without a ReportSheetDefinition has no groups and is ignored.
            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return;
            }

            // Registers one correlation for each sheet group under every primary entity of that
            // group. Example: sheet S with group G over entities A and B puts (S, G) in groups[A]
            // and in groups[B].
            foreach (var group in sheetDefinition.Groups)
            {
                var info = new ReportGroupSheetCorrelation(sheet.Id, group.Id);
                foreach (var entityIdentity in group.PrimaryEntities)
                {
                    this.AddGroupInfo(entityIdentity, info);
                }
            }
        }

        /// <inheritdoc />
        public void OnSheetRemoved(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return;
            }

            // Builds the same correlations from the sheet's current definition and removes them;
            // new instances are created here, so removal depends on how
            // ReportGroupSheetCorrelation compares for equality. In the example above, removing S
            // empties the sets for A and B, and both keys are dropped.
            foreach (var group in sheetDefinition.Groups)
            {
                var info = new ReportGroupSheetCorrelation(sheet.Id, group.Id);
                foreach (var entityIdentity in group.PrimaryEntities)
                {
                    this.RemoveGroupInfo(entityIdentity, info);
                }
            }
        }
        #endregion

        #region Groups
        /// <summary>
        /// Returns null, not an empty sequence, when the entity has no entry, so callers must check
        /// for null.
        /// </summary>
        internal IEnumerable<ReportGroupSheetCorrelation> GetGroupInfo(GroupEntity entityIdentity)
        {
            this.groups.TryGetValue(entityIdentity, out var infos);

            return infos;
        }

        internal void AddGroupInfo(GroupEntity entityIdentity, ReportGroupSheetCorrelation info)
        {
            // The set for an entity is created the first time a correlation is added for it.
            if (!this.groups.TryGetValue(entityIdentity, out var infos))
            {
                infos = new HashSet<ReportGroupSheetCorrelation>();
                this.groups[entityIdentity] = infos;
            }

            infos.Add(info);
        }

        internal void RemoveGroupInfo(GroupEntity entityIdentity, ReportGroupSheetCorrelation info)
        {
            if (!this.groups.TryGetValue(entityIdentity, out var infos))
            {
                return;
            }

            // The entry is removed only when this call actually removed a correlation and left the
            // set empty. A set that was already empty, such as one read from a group element with
            // no correlations, stays in the map.
            if (infos.Remove(info) && infos.Count == 0)
            {
                this.groups.Remove(entityIdentity);
            }
        }
        #endregion
        #region Private Methods

        #region Serialization

        /// <summary>
        /// Each AdapterReportSettings is written inside its own option element under
        /// adapterReportOptions, and ReadReportSettingsXml reads these back as a collection.
        /// </summary>
        private void WriteReportSettingsXml(XmlWriter writer)
        {
            writer.WriteStartElement(ReportSettingsElementName);
            foreach (var settings in this.ReportSettings)
            {
                writer.WriteStartElement(ReportSettingElementName);
                settings.WriteXml(writer);
                writer.WriteEndElement();           
            }

            writer.WriteEndElement();
        }

        private void ReadReportSettingsXml(XmlReader reader)
        {
            // The settings read here are added to whatever the collection already holds, including
            // any entry seeded by the constructor that takes an adapterId.
            var settings = reader.GetCollection<AdapterReportSettings>(ReportSettingElementName);
            foreach (var s in settings)
            {
                this.ReportSettings.Add(s);
            }
        }

        private void ReadElements(XmlReader reader)
        {
            // Chooses a branch by the local name of the current child. Unknown names are skipped
            // as a whole, so extra elements in a document do not stop the read.
            string elementName = reader.LocalName;
            switch (elementName)
            {
                case PropertiesElementName:
                    // The properties values are attributes, so they are read while the reader is
                    // still on the start tag. The Read that follows moves past that tag, which
                    // assumes the element has no content, as WriteXml writes it.
                    this.Version = reader.GetAttributeValue<int>(VersionAttributeName);
                    this.Revision = reader.GetAttributeValue<int>(RevisionAttributeName);
                    this.IsCriteriaEnabled = reader.GetAttributeValue<bool>(IsCriteriaEnabledAttributeName);
                    this.Suppressions = reader.GetAttributeValue<ReportSuppressions>(SuppressionsAttributeName);

                    // Advance to the next element.
                    reader.Read();
                    break;
                case CriteriaElementName:
                    // A new ReportCriteria replaces any existing one before it is read.
                    this.Criteria = new ReportCriteria();
                    this.Criteria.ReadXml(reader);
                    break;
                case ReportDateElementName:
                    this.ReportDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Unspecified);
                    break;
                case LastRefreshTimeElementName:
                    // WriteXml stores this value in UTC; it is converted to local time here.
                    this.LastRefreshTime = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc).ToLocalTime();
                    break;
                case ReportSettingsElementName:
                    this.ReadReportSettingsXml(reader);
                    break;
                case OptionsElementName:
                    // Options is filled in place, which relies on the constructor having created
                    // it.
                    this.Options.ReadXml(reader);
                    break;
                case IsHiddenLocationsActiveElementName:
                    this.AreLocationsHidden = reader.GetElementValue<bool>();
                    break;
                // This literal must match the name that WriteGroups passes to WriteEnumerable.
                case "groups":
                    this.ReadGroups(reader);
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        private void WriteGroups(XmlWriter writer)
        {
            // When there are no groups, nothing is written, and reading such a document leaves the
            // map empty.
            if (this.groups.Count == 0)
            {
                return;
            }

            writer.WriteEnumerable(
                this.groups,
                "groups",
                (w, p) =>
                {
                    // Each entry becomes a group element: its first child is the entity's XML,
                    // followed by one child for each correlation. ReadGroup depends on the entity
                    // coming first.
                    w.WriteStartElement("group");
                    p.Key.ToXml().WriteTo(w);
                    if (p.Value != null)
                    {
                        foreach (var value in p.Value)
                        {
                            value.ToXml().WriteTo(w);
                        }

                        w.WriteEndElement();
                    }
                });
        }

        private void ReadGroups(XmlReader reader)
        {
            // Position the object to be processed.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();

                return;
            }

            // Start reading the object.
            reader.ReadStartElement();
            reader.MoveToContent(); // Move to the first group

            while (!(reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None))
            {
                // Only group children are parsed. Any other child element, and any non-element
                // node, is skipped so that the loop keeps moving forward.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName.Equals("group", StringComparison.Ordinal))
                    {
                        this.ReadGroup(reader);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    continue;
                }

                reader.Skip();
            }

            reader.ReadEndElement(); // Close "groups"
        }

        private void ReadGroup(XmlReader reader)
        {
            // Position the object to be processed.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();

                return;
            }

            // Start reading the object.
            reader.ReadStartElement();
            reader.MoveToContent(); // Move to the first element

            // The group entity always comes first.
            if (!(XNode.ReadFrom(reader) is XElement element))
            {
                // Thrown when the first content node is not an element, such as a comment or text,
                // so a group without an entity element is rejected.
                throw new XmlFormatException("Expected element wasn't found.");
            }

            // Read out the locations for the group and create the correlations.
            var entityIdentity = GroupEntity.FromXml(element);
            var infos = new HashSet<ReportGroupSheetCorrelation>();
            // XNode.ReadFrom reads each remaining child element whole and moves the reader on, and
            // each one becomes a correlation; non-element nodes are skipped.
            while (!(reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var positionE = XNode.ReadFrom(reader) as XElement;
                    if (positionE != null)
                    {
                        var info = ReportGroupSheetCorrelation.FromXml(positionE);
                        infos.Add(info);
                    }

                    continue;
                }

                reader.Skip();
            }

            reader.ReadEndElement(); // Done reading the group.
            // Dictionary.Add throws ArgumentException if the same entity appears in two group
            // elements. The entry is added even when infos is empty.
            this.groups.Add(entityIdentity, infos);
        }

        #endregion
        #endregion
    }
}
