using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Specifies the kind of entity an attribute belongs to.
  /// </summary>
  public enum AttributeType
  {
    /// <summary>
    /// No type has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// Each attribute kind is written in lower case in the XML.
    /// </summary>
    [XmlEnum("dimension")]
    Dimension,

    [XmlEnum("level")]
    Level,

    [XmlEnum("account")]
    Account
  }
}
