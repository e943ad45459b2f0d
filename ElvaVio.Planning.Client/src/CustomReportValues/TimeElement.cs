using System.Xml;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// A computed time member of a time <see cref="Tier"/>: a period-to-date element (as-of a
    /// period, accumulated over the periods of a stratum) or a timespan from a start to an end
    /// period. The complex-type attribute tells it apart from a plain element.
    /// </summary>
    public class TimeElement : Element
    {
        internal const string ComplexTypeAttributeName = "complex-type";
        private const string AsOfAttributeName = "as-of";
        private const string StratumIdAttributeName = "stratum-id";
        private const string StartAttributeName = "start";
        private const string EndAttributeName = "end";

        public ComplexType ComplexType { get; set; }

        /// <summary>
        /// The period up to which a period-to-date element accumulates.
        /// </summary>
        public string AsOf { get; set; }

        /// <summary>
        /// The stratum whose period a period-to-date element accumulates over (for example the year).
        /// </summary>
        public string StratumId { get; set; }

        public string Start { get; set; }

        public string End { get; set; }

        public override int ContentKey => GeneralUtility.CombineHashCodes(base.ContentKey, ComplexType, AsOf, StratumId, Start, End);

        public override void Validate()
        {
            switch (ComplexType)
            {
                case ComplexType.PeriodToDate:
                    if (string.IsNullOrEmpty(AsOf) || string.IsNullOrEmpty(StratumId))
                    {
                        throw new ValidationException("A period-to-date element must have an as-of period and a stratum.");
                    }
                    break;
                case ComplexType.Timespan:
                    if (string.IsNullOrEmpty(Start) || string.IsNullOrEmpty(End))
                    {
                        throw new ValidationException("A timespan element must have a start and an end.");
                    }
                    break;
                default:
                    throw new ValidationException("A time element must have a complex type.");
            }
        }

        protected override void ReadAttributes(XmlReader reader)
        {
            base.ReadAttributes(reader);
            ComplexType = ComplexType.FromStringValue(reader.GetAttribute(ComplexTypeAttributeName));
            AsOf = reader.GetAttribute(AsOfAttributeName);
            StratumId = reader.GetAttribute(StratumIdAttributeName);
            Start = reader.GetAttribute(StartAttributeName);
            End = reader.GetAttribute(EndAttributeName);
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttribute(writer, ComplexTypeAttributeName, ComplexType.ToStringValue());
            WriteAttribute(writer, AsOfAttributeName, AsOf);
            WriteAttribute(writer, StratumIdAttributeName, StratumId);
            WriteAttribute(writer, StartAttributeName, Start);
            WriteAttribute(writer, EndAttributeName, End);
        }
    }
}
