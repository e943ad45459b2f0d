using System;
using System.Xml;
using System.Xml.Schema;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Sample <see cref="IReportSettings"/> implementation, for unit testing.
    /// </summary>
    public class MockReportSettings : IReportSettings
    {
        /// <summary>
        /// The name of the XML attribute containing the UseLevelCurrency settings.
        /// </summary>
        private const string UseLevelCurrencyAttributeName = "UseLevelCurrency";

        /// <summary>
        /// Gets the identifier of the data adapter these settings belong to.
        /// </summary>
        /// <value>The <see cref="DataAdapter"/>-specific Id of the <see cref="IReportSettings"/> instance.</value>
        public int DataAdapterId { get;  }

        /// <summary>
        /// Gets or sets value indicating whether level currency functionality is used.
        /// </summary>
        /// <value>
        /// <c>true</c> if [use level currency]; otherwise, <c>false</c>.
        /// </value>
        public bool UseLevelCurrency { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MockReportSettings"/> class.
        /// </summary>
        /// <param name="adapterId">The adapter identifier.</param>
        public MockReportSettings(int adapterId)
        {
            this.DataAdapterId = adapterId;
        }

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null
        /// from this method, and instead, if specifying a custom schema is required, apply the <see cref="XmlSchemaProviderAttribute"/>
        /// to the class.  When using that attribute, use "null" to indicate that an object has no schema.
        /// </summary>
        /// <returns><c>null</c></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader" /> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Only a present attribute changes the value; if it is absent, the current value, true
            // by default, is kept.
            if (reader.GetAttribute(UseLevelCurrencyAttributeName) != null)
            {
                this.UseLevelCurrency = reader.GetAttributeValue<bool>(UseLevelCurrencyAttributeName);
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter" /> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // XmlConvert writes lowercase "true" or "false", which the read side must parse back.
            writer.WriteAttributeString(UseLevelCurrencyAttributeName, XmlConvert.ToString(this.UseLevelCurrency));
        }

        /// <summary>
        /// Performs a "deep clone" of the object.
        /// </summary>
        /// <returns>
        /// A new instance of the object.
        /// </returns>
        public IReportSettings DeepClone()
        {
            // The adapter id and the only setting are copied, so a clone is independent of the
            // original.
            return new MockReportSettings(this.DataAdapterId)
            {
                UseLevelCurrency = UseLevelCurrency
            };
        }
    }
}
