/*
 * Builds the "exportLevels" call with optional include and sheet elements; XmlSerializer leaves
 * out either one while it is null.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("call")]
    public class LevelRequest : Request<LevelResponse>
    {
        internal const string ApiName = "exportLevels";

        protected override string InternalMethodName => ApiName;

        [XmlElement("include")]
        public LevelInclude? Include { get; set; }

        [XmlElement("sheet")]
        public LevelSheet? Sheet { get; set; }
    }
}
