using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Serialized as the "call" root with method "exportVersions".
    /// </summary>
    [XmlRoot("call")]
    public class VersionRequest : Request<VersionResponse>
    {
        /// <summary>
        /// Internal so other types can refer to the exportVersions method name.
        /// </summary>
        internal const string ApiName = "exportVersions";

        protected override string InternalMethodName => ApiName;
    }
}
