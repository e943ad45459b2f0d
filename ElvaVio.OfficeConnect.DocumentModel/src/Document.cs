using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Document that contains the definitions.
    /// </summary>
    /// <seealso cref="IXmlSerializable" />
    [DebuggerDisplay("{Name}:{Id}")]
    [XmlRoot("document")]
    public class Document : IXmlSerializable
    {
        // WARNING: Use this only for first time serialization. After first serialization, another document object may be
        // a later version. Use that version instead.
        private const int LatestDocumentVersion = 1;

        #region Public Properties

        /// <summary>
        /// Gets the identifier of the document.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets/sets the name of the document.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets the version of the document.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets/sets the name of the user who created the document.
        /// </summary>
        public string CreatedBy { get; set; } = Environment.UserName;

        /// <summary>
        ///  Gets/sets the name of user who modified the document.
        /// </summary>
        public string ModifiedBy { get; set; } = Environment.UserName;

        /// <summary>
        /// Gets the created date of the document.
        /// </summary>
        public DateTime CreatedDate { get; private set; } = DateTime.Now;

        /// <summary>
        /// Gets or sets the modified date of the document.
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Gets the definitions of the document.
        /// </summary>
        public IEnumerable<IDocumentDefinition> Definitions
        {
            get { return this.definitions; }
        }

        /// <summary>
        /// Gets the sheets of the document.
        /// </summary>
        public IReadOnlyCollection<Sheet> Sheets
        {
            get { return this.sheets; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Document" /> class.
        /// </summary>
        public Document()
        {
            Id = Guid.NewGuid();
            // A new document is stamped with the latest format version; ReadXml overwrites it with
            // whatever version the file carries.
            this.Version = LatestDocumentVersion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Document" /> class.
        /// </summary>
        public Document(DateTime createdDate) : this()
        {
            // CreatedDate is replaced after the parameterless constructor has already set it to
            // now.
            this.CreatedDate = createdDate;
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
        /// Reads the XML and sets the document properties
        /// </summary>
        /// <param name="reader">The XML reader</param> 
        public void ReadXml(XmlReader reader)
        {
            // Null is rejected before any reading, so the reader is never advanced on bad input.
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // MoveToContent skips the declaration and whitespace so the Id attribute is read from
            // the document element itself.
            reader.MoveToContent();
            Id = reader.GetAttributeValue<Guid>("Id");
            // An empty document element has no children; skipping it consumes the element so the
            // reader ends up past it.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            // Stopping on None as well keeps a truncated stream from looping forever.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                // Text, comments and whitespace between child elements are skipped so that only
                // elements reach the switch.
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                switch (reader.LocalName)
                {
                    case "name":
                        Name = reader.ReadElementContentAsString();
                        break;
                    case "version":
                        Version = reader.GetElementValue<int>();
                        break;
                    case "createdBy":
                        CreatedBy = reader.ReadElementContentAsString();
                        break;
                    case "modifiedBy":
                        ModifiedBy = reader.ReadElementContentAsString();
                        break;
                    case "createdDate":
                        // Dates are stored in UTC and turned back to local time here, matching the
                        // ToUniversalTime calls in WriteXml.
                        CreatedDate = XmlConvert.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc).ToLocalTime();
                        break;
                    case "modifiedDate":
                        ModifiedDate = XmlConvert
                            .ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc)
                            .ToLocalTime();
                        break;
                    case "sheets":
                        ReadSheetsXml(reader);
                        break;
                    case "documentDefinitions":
                        ReadDefinitionsXml(reader);
                        break;
                    // Unknown elements are skipped, so a file with extra elements still loads.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // This consumes the closing document element so that a caller's reader is left just
            // after it.
            reader.ReadEndElement();
        }
        #endregion XML Serialization

        #region Public Methods

        /// <summary>
        /// Adds a new <see cref="Sheet"/> to the document.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <returns> Newly added <see cref="Sheet" /></returns>
        /// <exception cref="ArgumentException"> Value can't be null or empty.</exception>
        /// <exception cref="InvalidOperationException"> If a sheet with same name already exists in the document.</exception>
        /// <exception cref="ArgumentNullException"> If sheet is null</exception>
        public Sheet AddSheet(string sheetName)
        {
            // Guid.Empty is passed only to fill the argument; with useThisGuid false the sheet
            // gets a fresh id.
            return AddSheet(sheetName, Guid.Empty, false);
        }

        /// <summary>
        /// Adds a new <see cref="Sheet" /> to the document.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="sheetId">A Guid that must not clash with any other sheet ids in this workbook.</param>
        /// <returns> Newly added <see cref="Sheet" /></returns>
        /// <exception cref="ArgumentException"> Value can't be null or empty.</exception>
        /// <exception cref="InvalidOperationException"> If a sheet with same name already exists in the document.</exception>
        /// <exception cref="ArgumentNullException"> If sheet is null</exception>
        public Sheet AddSheet(string sheetName, Guid sheetId)
        {
            return AddSheet(sheetName, sheetId, true);
        }

        /// <summary>
        /// Adds a new <see cref="Sheet" /> to the document
        /// </summary>
        /// <param name="sheet">sheet to insert</param>
        public void AddSheet(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // Sheets are keyed by Id, so a duplicate Id would make the keyed collection throw; it
            // is checked here first so that a clearer message is given.
            if (this.sheets.Contains(sheet.Id))
            {
                throw new InvalidOperationException(
                    "A sheet with the same Id already exists in the document.");
            }

            this.sheets.Add(sheet);
            // Each document definition is told about the new sheet only after it has been stored,
            // so handlers can already find it.
            OnSheetAdded(sheet);
        }

        private Sheet AddSheet(string sheetName, Guid sheetId, bool useThisGuid)
        {
            if (string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("Value can't be null empty or empty.", nameof(sheetName));
            }
            // With useThisGuid false, sheetId is Guid.Empty; this check then fails only if some
            // sheet already has the empty id.
            if (this.sheets.Contains(sheetId))
            {
                throw new ArgumentException("Sheet with the same ID already exists.", nameof(sheetId));
            }

            // The two-argument constructor chains to the one-argument one and then replaces the
            // random Id with sheetId.
            var sheet = useThisGuid ? new Sheet(sheetName, sheetId) : new Sheet(sheetName);
            this.AddSheet(sheet);
            return sheet;
        }

        /// <summary>
        /// Removes the specified sheet from the document.
        /// </summary>
        /// <param name="sheet">Specified sheet.</param>
        public void RemoveSheet(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // Definitions are told of the removal even when the sheet was not in the collection.
            this.sheets.Remove(sheet);
            OnSheetRemoved(sheet);
        }

        /// <summary>
        /// Gets the sheet.
        /// </summary>
        /// <param name="id">The identifier of the sheet.</param>
        /// <returns></returns>
        public Sheet GetSheet(Guid id)
        {
            // This returns null when no sheet has the id.
            return this.sheets.GetSheet(id);
        }

        /// <summary>
        /// Adds a definition.
        /// </summary>
        /// <typeparam name="TDefinition">The type of the definition.</typeparam>
        /// <param name="definition">The definition.</param>
        /// <exception cref="System.ArgumentNullException">definition</exception>
        /// <exception cref="System.ArgumentException">Definition with the same type already exists;definition</exception>
        public void AddDefinition<TDefinition>(TDefinition definition) where TDefinition : class, IDocumentDefinition
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Definitions are keyed by type, so at most one definition of each type can exist.
            if (this.definitions.Contains(typeof(TDefinition)))
            {
                throw new ArgumentException("Definition with the same type already exists", nameof(definition));
            }

            this.definitions.Add(definition);
        }

        /// <summary>
        /// Removes a definition.
        /// </summary>
        /// <typeparam name="TDefinition">The type of definition to be removed.</typeparam>
        public void RemoveDefinition<TDefinition>() where TDefinition : IDocumentDefinition
        {
            // The key is the generic type argument, so the call must name the same type that was
            // used to add the definition.
            this.definitions.Remove(typeof(TDefinition));
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <typeparam name="TDefinition">The type of the definition.</typeparam>
        /// <returns>The definition.</returns>
        public TDefinition GetDefinition<TDefinition>() where TDefinition : IDocumentDefinition
        {
            // The cast throws if the stored item is not a TDefinition.
            return (TDefinition) this.definitions.GetValue(typeof(TDefinition));
        }

        /// <summary>
        /// Resets the document identifier and dates to the current created/modified date or new document id.
        /// </summary>
        public void ResetDocumentIdAndDates()
        {
            this.Id = Guid.NewGuid();
            // DateTime.Now is read twice, so the created and modified dates can differ by a few
            // ticks.
            this.CreatedDate = DateTime.Now;
            this.ModifiedDate = DateTime.Now;
        }
        #endregion // Public Methods

        #region Serialization

        private readonly TypeKeyedCollection<IDocumentDefinition> definitions = new TypeKeyedCollection<IDocumentDefinition>();

        private readonly SheetCollection sheets = new SheetCollection();

        /// <summary>
        /// Gets the unique XPath.
        /// </summary>
        public static string UniqueXPath { get; } = "/document/documentDefinitions";

        /// <summary>
        /// Writes to XML.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The IXmlSerializable path writes only each sheet's Id and Name, with no sheet
            // definitions; sheet definitions are then loaded lazily.
            WriteXml(writer, false);
        }

        /// <summary>
        /// Serializes to XML, with sheet definitions included.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        /// <exception cref="ArgumentNullException">writer</exception>
        public void SerializeToXmlWithSheetDefinitions(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Unlike WriteXml, this writes the whole document, including the root element, with
            // every sheet's definitions.
            writer.WriteStartDocument();
            writer.WriteStartElement("document");
            WriteXml(writer, true);
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Writes only the identifiers to XML.  Used for debugging Document data structure.
        /// This function is only needed for logging and debugging, so it's declared internal to hide it.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal void WriteXmlIdentifiersOnly(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString("Id", XmlConvert.ToString(this.Id));
            writer.WriteAttributeString("Name", Name);
        }

        private void WriteXml(XmlWriter writer, bool includeSheetDefinitions)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Id is written as an attribute, so it must come before any child element.
            writer.WriteAttributeString(
                "Id",
                XmlConvert.ToString(this.Id));

            // Null strings are left out; on reading, the missing element leaves the property at
            // its constructor default.
            if (Name != null)
            {
                writer.WriteElementString("name", this.Name);
            }

            writer.WriteElementString(
                "version",
                XmlConvert.ToString(this.Version));

            if (CreatedBy != null)
            {
                writer.WriteElementString("createdBy", CreatedBy);
            }

            if (ModifiedBy != null)
            {
                writer.WriteElementString("modifiedBy", ModifiedBy);
            }

            // Dates are stored as UTC to match the UTC parse in ReadXml.
            writer.WriteElementString(
                "createdDate",
                XmlConvert.ToString(this.CreatedDate.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));

            writer.WriteElementString(
                "modifiedDate",
                XmlConvert.ToString(this.ModifiedDate.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));

            WriteSheetsXml(writer, includeSheetDefinitions);
            // Sheets are written before document definitions; ReadXml accepts either order.
            WriteDefinitionsXml(writer);
        }

        private void WriteSheetsXml(XmlWriter writer, bool includeSheetDefinitions)
        {
            writer.WriteStartElement("sheets");
            foreach (var sheet in this.sheets)
            {
                writer.WriteStartElement("sheet");
                if (includeSheetDefinitions)
                {
                    sheet.WriteXml(writer);
                }
                else
                {
                    sheet.WriteXmlIdentifiersOnly(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void ReadSheetsXml(XmlReader reader)
        {
            // Sheets are added without any definitions being told, unlike AddSheet.
            foreach (var sheet in reader.GetCollection<Sheet>("sheet"))
            {
                this.sheets.Add(sheet);
            }
        }

        private void WriteDefinitionsXml(XmlWriter writer)
        {
            writer.WriteStartElement("documentDefinitions");
            foreach (var definition in this.definitions)
            {
                writer.WriteStartElement(definition.ElementName);
                definition.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void ReadDefinitionsXml(XmlReader reader)
        {
            // This returns from an attribute to the documentDefinitions element so that
            // IsEmptyElement is correct.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                // The element name picks the factory by its exported serialization name.
                // SingleOrDefault throws if two factories share a name.
                var documentDefinitionFactory =
                    ExportFactoryRepository.Instance.DocumentDefinitionFactories.SingleOrDefault(
                        f => f.Metadata.Name == reader.Name);
                if (documentDefinitionFactory == null)
                {
                    throw new SerializationException(
                        FormattableString.Invariant(
                        $"Can't deserialize document definition. Unknown document definition, {reader.Name}."));
                }

                // Each definition element gets a new export instance, which reads its own element.
                var documentDefinition = documentDefinitionFactory.CreateExport().Value;
                documentDefinition.ReadXml(reader);
                // A second definition of the same type is not checked for here, unlike
                // AddDefinition.
                this.definitions.Add(documentDefinition);
            }

            reader.ReadEndElement();
        }
        #endregion // Serialization

        private void OnSheetAdded(Sheet sheet)
        {
            foreach (var definition in this.definitions)
            {
                definition.OnSheetAdded(sheet);
            }
        }

        private void OnSheetRemoved(Sheet sheet)
        {
            foreach (var definition in this.definitions)
            {
                definition.OnSheetRemoved(sheet);
            }
        }
    }
}
