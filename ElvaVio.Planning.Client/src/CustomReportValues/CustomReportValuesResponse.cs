using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Represents the raw response XML from the web services API customReportValues call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class CustomReportValuesResponse : Response
    {
        [XmlElement("output")]
        public ReportResponse Output { get; set; }
    }

    /// <summary>
    /// The output of a <see cref="CustomReportValuesResponse"/>: the report's data sheet.
    /// </summary>
    public class ReportResponse
    {
        [XmlElement("report")]
        public ResponseReport Report { get; set; }
    }
}
