/*
 * Groups elements into a rollup that a Tier holds as one request element, and gives it a content
 * key that does not depend on element order and is cached until the list changes. The public
 * AddElement overloads build an Element and reset the cached key. ReadXml and WriteXml handle only
 * the children; Tier.WriteXml writes the enclosing rollup tag, and Tier.ReadXml calls ReadXml
 * while the reader is on it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Represents a set of <see cref="Element"/>s.
    /// </summary>
    /// <remarks>
    /// An instance of this class is typically added to a <see cref="Tier"/> by calling
    /// <see cref="Tier.AddRollup()"/> or
    /// <see cref="Tier.AddRollup(System.Collections.Generic.IEnumerable{string})"/>.
    /// After the rollup has been added to the <see cref="Tier"/>, individual elements
    /// can be added to the <see cref="Rollup"/> by calling <see cref="AddElement(string)"/>.
    /// </remarks>
    public sealed class Rollup : RequestElement
    {
        public const string XmlElementName = "rollup";

        #region Fields

        /// <summary>
        /// Null means the key is recomputed on the next ContentKey read.
        /// </summary>
        private int? contentKey;

        #endregion Fields

        #region Properties

        public Collection<Element> Elements { get; } =
            new Collection<Element>();

        public override int ContentKey
        {
            get
            {
                if (contentKey == null)
                {
                    // Sorting the element keys first makes the result independent of insertion
                    // order: adding A then B gives the same key as adding B then A.
                    contentKey = GeneralUtility.CombineHashCodes(Elements.Select(e => e.ContentKey).OrderBy(k => k));
                }
                return contentKey.Value;
            }
        }
        #endregion Properties

        private void AddElement(Element el)
        {
            Elements.Add(el);
            contentKey = null;
        }

        public override void Validate()
        {
            // An empty rollup fails, and Tier.AddRollup() creates one with no elements, so
            // elements must be added before validating.
            if (Elements.Count == 0)
            {
                throw new ValidationException("A rollup should include at least one element.");
            }
            foreach (var element in Elements)
            {
                element.Validate();
            }
        }

        /// <summary>
        /// Adds an element with the specified ID.
        /// </summary>
        public Element AddElement(string id)
        {
            Element element = new Element { Id = id };
            AddElement(element);
            return element;
        }

        public Element AddElement(string id, RollupMode rollupMode)
        {
            Element element = new Element { Id = id, RollupMode = rollupMode };
            AddElement(element);
            return element;
        }

        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // A self-closing rollup has no children and no end tag, so only the final Read is
            // needed to move past it.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                // Reading stops at the first node that is not an element named by
                // XmlNames.Element.
                while ((reader.MoveToContent() == XmlNodeType.Element) && (reader.LocalName == XmlNames.Element))
                {
                    var el = new Element();
                    el.ReadXml(reader);
                    Elements.Add(el);
                }
            }
            // Consumes the end tag, or the empty element itself, which leaves the reader on the
            // next sibling for the caller's loop.
            reader.Read();
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            foreach (var el in Elements)
            {
                writer.WriteStartElement(XmlNames.Element);
                el.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
