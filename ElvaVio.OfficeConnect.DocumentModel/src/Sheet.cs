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
    /// Sheet class that has the definitions.
    /// </summary>
    /// <seealso cref="IXmlSerializable" />	
    /// <seealso cref="IDeepCloneable{T}" />
    /// <seealso cref="IShallowCloneable{T}" />
    [DebuggerDisplay("{Name}:{Id}")]
    public class Sheet : IXmlSerializable, IDeepCloneable<Sheet>, IShallowCloneable<Sheet>
    {
        #region Public Properties

        /// <summary>
        /// Gets the identifier of the sheet.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the name of the sheet.
        /// </summary>
        public string Name { get; set; }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet" /> class for XML deserialization.
        /// </summary>
        public Sheet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet" /> class.
        /// Only called from <see cref="Document.AddSheet(string)"/>
        /// </summary>
        /// <param name="name">Name of the sheet.</param>
        internal Sheet(string name) : this()
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            Name = name;
            // A fresh empty collection is set, so a sheet built by name never uses lazy loading.
            this.definitions = new Lazy<TypeKeyedCollection<ISheetDefinition>>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet" /> class.
        /// Only called from <see cref="Document.AddSheet(string)"/>
        /// </summary>
        /// <param name="name">Name of the sheet.</param>
        /// <param name="id">Guid id for the sheet</param>
        internal Sheet(string name, Guid id) : this(name)
        {
            // This replaces the random id given by the field initializer.
            Id = id;
        }
        #endregion Constructors

        #region Definitions Collection

        private Lazy<TypeKeyedCollection<ISheetDefinition>> definitions = new Lazy<TypeKeyedCollection<ISheetDefinition>>();

        /// <summary>
        /// Gets the definitions within this sheet.
        /// </summary>
        public IEnumerable<ISheetDefinition> Definitions
        {
            // With lazy loading set up, the first read here calls the provider.
            get { return this.definitions.Value; }
        }

        /// <summary>
        /// Adds the definition to the sheet.
        /// </summary>
        /// <typeparam name="TDefinition">definition to add</typeparam>
        /// <param name="definition">Definition to add.</param>
        /// <exception cref="ArgumentException"> Definition with the same type already exists. </exception>
        /// <exception cref="ArgumentNullException"> If definition is null</exception>
        public void AddDefinition<TDefinition>(TDefinition definition)
            where TDefinition : class, ISheetDefinition
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Definitions are keyed by type, so only one definition of each type can exist per
            // sheet.
            if (this.definitions.Value.Contains(typeof (TDefinition)))
            {
                throw new ArgumentException("Definition with the same type already exists", nameof(definition));
            }

            this.definitions.Value.Add(definition);
        }

        /// <summary>
        /// Removes the definition.
        /// </summary>
        /// <typeparam name="TDefinition">definition to remove</typeparam>
        public void RemoveDefinition<TDefinition>() where TDefinition : ISheetDefinition
        {
            this.definitions.Value.Remove(typeof (TDefinition));
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <typeparam name="TDefinition">Type of the definition.</typeparam>
        /// <returns>
        /// The definition of <typeparamref name="TDefinition"/> type.
        /// </returns>
        public TDefinition GetDefinition<TDefinition>() where TDefinition : ISheetDefinition
        {
            return (TDefinition) this.definitions.Value.GetValue(typeof (TDefinition));
        }
        #endregion // Definitions Collection

        #region Cloning

        /// <summary>
        /// Creates a new <see cref="Sheet" /> which is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public Sheet DeepClone()
        {
            // Start with a blank one, but same name
            var sheet = new Sheet(Name);

            // add in the definitions
            foreach (var definition in definitions.Value)
            {
                // The copy has a new Id, unlike Part.DeepClone, which keeps the source Id.
                sheet.AddDefinition(definition.DeepClone());
            }
            return sheet;
        }

        /// <summary>
        /// Creates a new <see cref="Sheet"/> which is a shallow copy of the current instance.
        /// </summary>
        /// <returns></returns>
        public Sheet ShallowClone()
        {
            var sheet = new Sheet(Name);
            // The Lazy is shared, so both sheets see, and change, the same definitions.
            sheet.definitions = definitions;
            return sheet;
        }
        #endregion // cloning

        #region Serialization

        /// <summary>
        /// This will always return null, as mentioned by <see cref="IXmlSerializable.GetSchema"/>
        /// </summary>
        /// <returns>Always returns null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads an XML to create a new <see cref="Sheet"/>
        /// </summary>
        /// <param name="reader">Reads the Xml.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            // The sheet keeps its saved identity; the Id attribute overwrites the one set at
            // construction.
            Id = reader.GetAttributeValue<Guid>("Id");
            Name = reader.GetAttribute("Name");

            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                switch (reader.LocalName)
                {
                    case "sheetDefinitions":
                        // AddDefinition forces the current Lazy, which can call the sheet provider
                        // if lazy loading has been set up.
                        foreach (var sheetDefinition in GetDefinitionsFromDefinitionsXml(reader))
                        {
                            this.AddDefinition(sheetDefinition);
                        }
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Sets up for lazy loading the sheet definitions
        /// </summary>
        /// <param name="sheetXmlProvider">The sheet XML provider used to lazy load the definitions.</param>
        public void SetupLazyLoading(ISheetProvider sheetXmlProvider)
        {
            // The provider must be set before the Lazy is replaced so that GetDefinitions can use
            // it.
            this.sheetProvider = sheetXmlProvider ?? throw new ArgumentNullException(nameof(sheetXmlProvider));
            // This replaces any definitions already loaded; they are fetched again from the
            // provider when first used.
            this.definitions = new Lazy<TypeKeyedCollection<ISheetDefinition>>(GetDefinitions);
        }

        private ISheetProvider sheetProvider;

        /// <summary>
        /// Serializes the sheet to XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Attributes are written before the sheetDefinitions child, as XmlWriter requires.
            WriteXmlIdentifiersOnly(writer);
            WriteDefinitionsXml(writer);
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

        private void WriteDefinitionsXml(XmlWriter writer)
        {
            writer.WriteStartElement("sheetDefinitions");
            foreach (var definition in this.definitions.Value)
            {
                writer.WriteStartElement(definition.ElementName);
                definition.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private static TypeKeyedCollection<ISheetDefinition> GetDefinitionsFromDefinitionsXml(XmlReader reader)
        {
            var definitionsCollection = new TypeKeyedCollection<ISheetDefinition>();

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return definitionsCollection;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var definitionFactory =
                        ExportFactoryRepository.Instance.SheetDefinitionFactories.SingleOrDefault(
                            f => f.Metadata.Name == reader.Name);
                    if (definitionFactory == null)
                    {
                        throw new SerializationException(
                            FormattableString.Invariant(
                            $"Can't deserialize sheet definition. Unknown sheet definition, {reader.Name}."));
                    }
                    var definition = definitionFactory.CreateExport().Value;
                    definition.ReadXml(reader);
                    definitionsCollection.Add(definition);
                }
                else
                {
                    reader.Skip();
                }

                // This skips whitespace after each definition so that the loop test sees the next
                // element or the end tag.
                reader.MoveToContent();
            }

            // The end tag is consumed only when present, so a truncated stream ends the read
            // without throwing here.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }

            return definitionsCollection;
        }

        private TypeKeyedCollection<ISheetDefinition> GetDefinitions()
        {
            if (this.sheetProvider == null)
            {
                throw new SheetLazyLoadException("Provider not set for lazy loading the sheet.");
            }

            var sheet = this.sheetProvider.GetSheet(this.Id);
            if (sheet != null)
            {
                // The provider's sheet is read through its own Lazy, so its definitions may load
                // in turn.
                return sheet.definitions.Value;
            }

            Logger.WriteError(
                    FormattableString.Invariant(
                            $"Sheet could not be lazy loaded. Sheet with id, {this.Id} not found."));
            // A missing sheet gives an empty set instead of an exception; the error is only
            // logged.
            return new TypeKeyedCollection<ISheetDefinition>();
        }
        #endregion Serialization
    }
}
