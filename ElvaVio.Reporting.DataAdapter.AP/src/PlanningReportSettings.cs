/*
 * Report settings for the planning adapter that hold one flag, UseLevelCurrency, which defaults to
 * true and is stored as an XML attribute by ReadXml and WriteXml.
 */
using System;
using System.Xml;

using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter.AP;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Planning.Client;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Planning specific report settings.
    /// </summary>
    public class PlanningReportSettings : IReportSettings
    {
        public IReportSettings DeepClone()
        {
            // The flag is the only state, so copying it produces a full clone.
            return new PlanningReportSettings { UseLevelCurrency = this.UseLevelCurrency };
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // If the attribute is absent, the current value is kept, which for a new instance is
            // true.
            if (reader.GetAttribute(UseLevelCurrencyAttributeName) != null)
            {
                this.UseLevelCurrency = reader.GetAttributeValue<bool>(UseLevelCurrencyAttributeName);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // XmlConvert writes the culture-independent "true" or "false".
            writer.WriteAttributeString(UseLevelCurrencyAttributeName, XmlConvert.ToString(this.UseLevelCurrency));
        }

        /// <summary>
        /// Get or set whether to use level currency over reporting currency if different
        /// </summary>
        public bool UseLevelCurrency { get; set; } = true;

        private const string UseLevelCurrencyAttributeName = "UseLevelCurrency";
	}
}
