using System;
using System.Xml;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// A single model element of a <see cref="Tier"/>, given by its id, written as
    /// &lt;el id="…" rollup-mode="…" show-account-splits="…"/&gt;.
    /// </summary>
    public class Element : RequestElement
    {
        private const string RollupModeAttributeName = "rollup-mode";
        private const string ShowAccountSplitsAttributeName = "show-account-splits";

        public Element()
        {
        }

        public Element(string id)
        {
            Id = id;
        }

        public string Id { get; set; }

        /// <summary>
        /// How the element's value is made up from its children; None leaves it to the server.
        /// </summary>
        public RollupMode RollupMode { get; set; }

        public YesNo ShowAccountSplits { get; set; }

        public override int ContentKey => GeneralUtility.CombineHashCodes(Id, RollupMode, ShowAccountSplits);

        public override void Validate()
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ValidationException("An element must have an id.");
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            ReadAttributes(reader);
            // Elements have no content: Skip steps past the empty element or the element with
            // its end tag.
            reader.Skip();
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            WriteAttributes(writer);
        }

        protected virtual void ReadAttributes(XmlReader reader)
        {
            Id = reader.GetAttribute(XmlNames.Id);
            RollupMode = RollupMode.FromStringValue(reader.GetAttribute(RollupModeAttributeName));
            ShowAccountSplits = ShowAccountSplits.FromStringValue(reader.GetAttribute(ShowAccountSplitsAttributeName));
        }

        protected virtual void WriteAttributes(XmlWriter writer)
        {
            WriteAttribute(writer, XmlNames.Id, Id);
            WriteAttribute(writer, RollupModeAttributeName, RollupMode.ToStringValue());
            WriteAttribute(writer, ShowAccountSplitsAttributeName, ShowAccountSplits.ToStringValue());
        }

        protected static void WriteAttribute(XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(name, value);
            }
        }
    }
}
