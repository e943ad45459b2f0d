using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Document Data models for reporting
    /// </summary>

    #region Data Models
    [SerializationName("reportPart", typeof(Part))]
    public class ReportPart : Part
    {
        /// <summary>
        /// Must match ReportDocumentXmlNames.ReportPartElementName, the name the SerializationName
        /// attribute registers for this type.
        /// </summary>
        public override string ElementName => "reportPart";

        public void UpdateLocation(Locations.Location location)
        {
            // A report part always has a location, so a null location is rejected instead of
            // stored.
            Location = location ?? throw new ArgumentNullException(nameof(location));
        }

        public IReportPartContent Content { get; set; }

        /// <summary>
        /// Null when the content is a label or there is no content, so callers must check before
        /// using it.
        /// </summary>
        public ReportCriteria Criteria => Content as ReportCriteria;

        public bool HasCriteria => Criteria?.HasElementSets ?? false;

        public bool IsCriteria => Content is ReportCriteria;

        public bool IsLabel => Content is ReportLabel;

        /// <summary>
        /// A part with no content but with suppressions is not empty, since suppression alone is a
        /// valid part.
        /// </summary>
        public bool IsEmpty => Content == null && !Suppressions.HasSuppressions;

        /// <summary>
        /// defines the report part suppression
        /// </summary>
        public PartSuppressions Suppressions { get; private set; } = new PartSuppressions();

        /// <summary>
        /// Used by XML loading, which fills the location, content and suppressions from ReadXml.
        /// </summary>
        internal ReportPart() { }

        /// <summary>
        /// Creates an empty report part with suppression.
        /// Suppression only does not inherently rely on the existence of a criteria.
        /// </summary>
        /// <param name="location"></param>
        public ReportPart(Locations.Location location) : base(location) { }

        /// <summary>
        /// Use the location-only constructor for a suppression-only part; this one rejects null
        /// content.
        /// </summary>
        public ReportPart(Locations.Location location, IReportPartContent content) : base(location)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }

        /// <summary>
        /// Copy constructor: location, content and suppressions are deep cloned, so edits to the
        /// copy never reach the source part.
        /// </summary>
        public ReportPart(ReportPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            Location = part.Location.DeepClone();
            Content = part.Content?.DeepClone();
            // A null source suppression stays null here, which later calls on Suppressions would
            // not expect.
            Suppressions = part.Suppressions?.DeepClone();
        }

        /// <summary>
        /// Precondition: the part must hold criteria and existingIdentities must be non-empty; the
        /// outcome of the swap comes back as a ReplaceResult instead of an exception.
        /// </summary>
        public ReplaceResult Replace(DataInstance dataInstance, IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities)
        {
            if (existingIdentities.IsNullOrEmpty())
            {
                throw new System.ArgumentException("The set can't be null or empty", nameof(existingIdentities));
            }

            if (Criteria == null)
            {
                throw new System.InvalidOperationException("Replace is only supported on parts with criteria.");
            }

            return Criteria.Replace(dataInstance, existingIdentities, newIdentities);
        }

        /// <summary>
        /// True only when every identity is found in the criteria after filtering; an empty
        /// identities set gives true for any criteria part, and a label or empty part gives false.
        /// </summary>
        public bool ContainsElements(DataInstance dataInstance, IEnumerable<ReportElementIdentity> identities,
            ReportElementFilterOptions elementFilterOptions)
        {
            var criteria = Content as ReportCriteria;
            return criteria != null && new HashSet<ReportElementIdentity>(identities).IsSubsetOf(criteria.GetElementIdentities(dataInstance, elementFilterOptions));
        }

        #region IXmlSerializable Implementation

        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new System.ArgumentNullException(nameof(reader));
            }

            // The base reads the shared part data first, so the loop below starts at the child
            // elements.
            base.ReadXml(reader);

            // Stops at the part's end tag, or at end of input so a truncated document cannot loop
            // forever.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case ReportDocumentXmlNames.CriteriaElementName:
                            // If both criteria and label appear, the last one read wins, because
                            // Content holds only one.
                            Content = new ReportCriteria();
                            Content.ReadXml(reader);
                            break;

                        case ReportDocumentXmlNames.LabelElementName:
                            Content = new ReportLabel();
                            Content.ReadXml(reader);
                            break;

                        case ReportDocumentXmlNames.SuppressionsElementName:
                            Suppressions.ReadXml(reader);
                            break;

                        default:
                            // Unknown child elements are skipped so documents with extra elements
                            // still load.
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }
                // Moves past whitespace and comments so the loop test sees the next element or end
                // tag.
                reader.MoveToContent();
            }
            // Consumes the part's end tag, leaving the reader on the next sibling part.
            reader.ReadEndElement();
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new System.ArgumentNullException(nameof(writer));
            }

            base.WriteXml(writer);

            if(Content != null)
            {
                // The wrapping element takes its name from the content, so ReadXml can pick the
                // matching type by that name.
                writer.WriteStartElement(Content.ElementName);
                Content.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Write out the suppressions only if there are any
            if (Suppressions.HasSuppressions)
            {
                writer.WriteStartElement(ReportDocumentXmlNames.SuppressionsElementName);
                Suppressions.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion

        #region DeepClone implementation

        /// <summary>
        /// The constructor is chosen by content because the content constructor rejects null.
        /// </summary>
        protected override Part DeepCloneInternal()
        {
            var cloned = Content == null ? new ReportPart(Location.DeepClone()) : new ReportPart(Location.DeepClone(), Content.DeepClone());
            cloned.Suppressions = Suppressions?.DeepClone();
            return cloned;
        }

        #endregion
    }


    #endregion

    #region Supporting Classes

    /// <summary>
    /// This class simply returns a new object containing ReplaceResult and Location separately.
    /// </summary>
    public class ReportPartReplaceResult
    {
        public ReplaceResult ReplaceResult { get; }
        public Locations.Location Location { get; }
        public ReportPartReplaceResult(ReplaceResult replaceResult, Locations.Location location)
        {
            ReplaceResult = replaceResult;
            Location = location;
        }
    }

    #endregion

    #region Upgrade Report Document

    /// <summary>
    /// Wraps a document so its report definition version can be checked and raised after an
    /// upgrade.
    /// </summary>
    public class UpgradeDocument : IUpgradeDocument
    {
        public Document Document { get; }

        private readonly ReportDocumentDefinition documentDefinition;

        public UpgradeDocument(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            Document = document;
            // The definition is fetched once; later changes to it through this object are written
            // straight to the document's definition.
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
        }

        /// <summary>
        /// Determines if the current report document is
        /// a created by the latest report model.
        /// </summary>
        /// <returns>
        /// Return true if the report document is up to date,  
        /// otherwise return false to signal that an upgrade 
        /// is required or a newer version of the report model
        /// needs to be used to load report documents.
        /// </returns>
        public bool IsLatestVersion => (documentDefinition.Version == ReportDocumentVersion.LatestVersion && documentDefinition.Revision >= ReportDocumentVersion.LatestRevision);

        /// <summary>
        /// Returns the report document definition version
        /// </summary>
        public int CurrentVersion => documentDefinition.Version;


        /// <summary>
        /// Returns the report document definition revision
        /// </summary>
        public int CurrentRevision => documentDefinition.Revision;

        /// <summary>
        /// Updates the document version to the latest major
        /// version. 
        /// </summary>
        /// <remarks>
        /// This method must be called after all upgrades 
        /// as been applied to the document.
        /// </remarks>
        public void UpdateVersion()
        {
            // Version and revision are set together so the document never pairs the new version
            // with an old revision.
            documentDefinition.Version = ReportDocumentVersion.LatestVersion;
            documentDefinition.Revision = ReportDocumentVersion.LatestRevision;
        }

    }
    #endregion
}
