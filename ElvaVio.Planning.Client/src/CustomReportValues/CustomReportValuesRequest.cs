using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Asks for the values of a report: serialized as the "call" root with method
    /// "customReportValues" and the report's axes.
    /// </summary>
    [XmlRoot("call")]
    public class CustomReportValuesRequest : Request<CustomReportValuesResponse>
    {
        internal const string ApiName = "customReportValues";

        protected override string InternalMethodName => ApiName;

        /// <summary>
        /// Value queries may run long.
        /// </summary>
        [XmlIgnore]
        public override bool IsPotentiallyLongRunning => true;

        [XmlElement("report")]
        public Report Report { get; set; } = new Report();

        public override void Validate()
        {
            base.Validate();
            if (Report == null)
            {
                throw new ValidationException("A report is required.");
            }
            Report.Validate();
        }
    }
}
