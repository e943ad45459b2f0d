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
    Account,

    /// <summary>
    /// The same as <see cref="Dimension"/>.
    /// </summary>
    [XmlIgnore]
    DimensionAttributeType = Dimension,

    /// <summary>
    /// The same as <see cref="Level"/>.
    /// </summary>
    [XmlIgnore]
    LevelAttributeType = Level,

    /// <summary>
    /// The same as <see cref="Account"/>.
    /// </summary>
    [XmlIgnore]
    AccountAttributeType = Account,

    [XmlEnum("flow")]
    Flow,

    [XmlEnum("balance")]
    Balance,

    [XmlEnum("nonadditive")]
    Nonadditive
  }
}
