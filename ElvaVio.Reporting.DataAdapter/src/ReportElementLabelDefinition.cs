using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Defines a label of the elements of one element type, such as the name of an account (see
    /// <see cref="ReportElementType.SupportedLabels"/> and <see cref="ReportElement.GetLabelValue"/>).
    /// </summary>
    public class ReportElementLabelDefinition : LabelDefinition
    {
        private const string IdAttributeName = "id";
        private const string DataAdapterIdAttributeName = "dataAdapterId";

        /// <summary>
        /// Creates an empty definition to be read with <see cref="ReadXml"/>.
        /// </summary>
        public ReportElementLabelDefinition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementLabelDefinition"/> class.
        /// </summary>
        /// <param name="id">The label id.</param>
        /// <param name="dataAdapterId">The id of the data adapter that reads the element type identity back.</param>
        /// <param name="elementTypeId">The identity of the element type.</param>
        public ReportElementLabelDefinition(int id, int dataAdapterId, EntityIdentity elementTypeId)
        {
            this.Id = id;
            this.DataAdapterId = dataAdapterId;
            this.ElementTypeId = elementTypeId ?? throw new ArgumentNullException(nameof(elementTypeId));
        }

        public override LabelType LabelType => LabelType.ReportElement;

        /// <summary>
        /// Gets the id of the data adapter the element type belongs to.
        /// </summary>
        public int DataAdapterId { get; private set; }

        /// <summary>
        /// Gets the identity of the element type.
        /// </summary>
        public EntityIdentity ElementTypeId { get; private set; }

        public override XmlSchema GetSchema() => null;

        /// <summary>
        /// Reads the element the reader is on, as <see cref="WriteXml"/> writes its content; the element type identity
        /// is created by the data adapter named in it.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var element = (XElement)XNode.ReadFrom(reader);
            this.Id = element.GetAttributeValue<int>(IdAttributeName);
            this.DataAdapterId = element.GetAttributeValue<int>(DataAdapterIdAttributeName);
            this.ElementTypeId = (EntityIdentity)DataAdapter.CreateIdentity(this.DataAdapterId, element.Elements().First());
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(this.Id));
            writer.WriteAttributeString(DataAdapterIdAttributeName, XmlConvert.ToString(this.DataAdapterId));
            this.ElementTypeId.ToXml().WriteTo(writer);
        }

        public override bool Equals(LabelDefinition other)
        {
            return other is ReportElementLabelDefinition definition
                && this.Id == definition.Id
                && Equals(this.ElementTypeId, definition.ElementTypeId);
        }

        protected override int GetHashCodeInternal()
        {
            return GeneralUtility.CombineHashCodes(this.Id, this.ElementTypeId?.GetHashCode() ?? 0);
        }
    }
}
